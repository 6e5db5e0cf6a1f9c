/*
 * Builds a managed copy of one native material when constructed. The name and texture file come
 * through FbxStringHelper.ReadString. The colors and scalar factors come from one native call that
 * fills a buffer of doubles and returns a flag choosing which layout to read. Every value is
 * copied once here into readonly fields.
 */
namespace FbxReadNet
{
    public class FbxMaterial
    {
        public readonly string Name;
        public readonly FbxVector3 Ambient;
        public readonly FbxVector3 Diffuse;
        public readonly FbxVector3 Specular;
        public readonly FbxVector3 Emissive;
        public readonly float Opacity;
        public readonly float Shininess;
        public readonly float Reflectivity;
        public readonly string TextureFile;

        unsafe private void* _pMaterial;

        unsafe public FbxMaterial(void* pMaterial)
        {
            _pMaterial = pMaterial;
            Name = FbxStringHelper.ReadString(FbxReadApi.Material_ReadName, _pMaterial);
            TextureFile = FbxStringHelper.ReadString(FbxReadApi.Material_ReadTextureFile, _pMaterial);

            // 颜色
            {
                int partFlag = 0;
                // 24 doubles is the room given to the native call, which is passed no length. The
                // branches below read at most 15 of them.
                double[] buffer = new double[3 * 8];
                fixed (double* pBuffer = buffer)
                {
                    partFlag = FbxReadApi.Material_ReadColors(_pMaterial, pBuffer);
                }

                int bufferIndex = 0;
                // Flag 15 reads four colors of three doubles plus three scalars, 15 values in
                // order.
                if (partFlag == 15)
                {
                    Ambient = ReadOneColor(ref bufferIndex, buffer);
                    Diffuse = ReadOneColor(ref bufferIndex, buffer);
                    Specular = ReadOneColor(ref bufferIndex, buffer);
                    Emissive = ReadOneColor(ref bufferIndex, buffer);
                    Opacity = (float)buffer[bufferIndex++];
                    Shininess = (float)buffer[bufferIndex++];
                    Reflectivity = (float)buffer[bufferIndex++];
                }
                else if (partFlag == 10)
                {
                    // Flag 10 reads three colors plus opacity, 10 values, so Specular stays the
                    // zero vector.
                    Ambient = ReadOneColor(ref bufferIndex, buffer);
                    Diffuse = ReadOneColor(ref bufferIndex, buffer);
                    Emissive = ReadOneColor(ref bufferIndex, buffer);
                    Opacity = (float)buffer[bufferIndex++];
                }
                else
                {
                    // Any other flag leaves Ambient, Specular and Emissive as zero vectors and
                    // uses mid grey with full opacity.
                    Diffuse = new FbxVector3(0.5f, 0.5f, 0.5f);
                    Opacity = 1.0f;
                }
            }
        }

        /// <summary>
        /// Reads three consecutive doubles as X, Y, Z and advances the shared index by 3, so
        /// successive calls walk the buffer in order.
        /// </summary>
        private FbxVector3 ReadOneColor(ref int bufferIndex, double[] buffer)
        {
            FbxVector3 tmp = new FbxVector3();
            tmp.X = (float)buffer[bufferIndex++];
            tmp.Y = (float)buffer[bufferIndex++];
            tmp.Z = (float)buffer[bufferIndex++];
            return tmp;
        }
    }
}
