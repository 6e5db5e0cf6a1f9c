/*
 * Plain mutable float vectors; being structs, array elements must be copied out, changed and
 * written back, as FbxMesh does.
 */
namespace FbxReadNet
{
    public struct FbxVector3
    {
        public float X;
        public float Y;
        public float Z;
        public FbxVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }



    public struct FbxVector2
    {
        public float X;
        public float Y;
        public FbxVector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
