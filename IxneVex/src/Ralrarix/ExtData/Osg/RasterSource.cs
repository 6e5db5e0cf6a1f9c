/*
 * Turns a textured triangle mesh into integer grid data. It flattens the triangle indices, snaps
 * each vertex's X and Z to cells of xStep by zStep measured from origin, and keeps each vertex's Y
 * as a height. It then scales the texture coordinates to the grid size and decodes the texture
 * bytes into a pixel grid of that size. The constructor has to run these steps in order, because
 * InitTextures uses the Width and Height that InitVertexes produces.
 */
using System.Windows;
using Ralrarix.Kernel.Mat;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Tile;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class RasterSource
    {
        public readonly uint XOrigin;
        public readonly uint ZOrigin;
        public readonly uint Width;
        public readonly uint Height;
        public readonly Rect WorldRange;

        public int[] Indices;
        public uint[] Xs ;
        public uint[] Zs;
        public uint[] Us;
        public uint[] Vs;
        
        public float[] Heights;
        public uint[,] TextureGrid;

        

        public RasterSource(Triangle3[] triangles,
             Vector3[] vertexes,
             Vector2[] textureCoords,
            byte[] textureBytes
            , Point origin, /*原始全局坐标的左下角原点*/
            
            double xStep,
            double zStep)
        {
            // 1.获取索引
            InitIndices(triangles);

            // 2.顶点处理
            InitVertexes(vertexes,origin,xStep,zStep,out XOrigin, out ZOrigin,out Width,out Height);

            // 3.处理纹理
            InitTextures(textureCoords,textureBytes, Width, Height);

            // 4. 设置世界坐标，注意Z轴顺序
            double worldX = origin.X + xStep * XOrigin;
            // origin.Y holds the Z origin. With origin.X 100, xStep 0.5 and XOrigin 20, worldX is
            // 110.
            double worldZ = origin.Y + zStep * ZOrigin;
            double worldW =xStep * Width;
            double worldH = zStep * Height;
            WorldRange = new Rect(worldX, worldZ, worldW, worldH);

        }

        private void InitIndices(Triangle3[] triangles)
        {
            int cnt = triangles.Length;
            // Each triangle takes three consecutive slots, V0, V1, V2, so triangle k starts at
            // index 3k.
            Indices = new int[cnt * 3];
            int k = 0;
            int l = 0;
            while (k < cnt)
            {
                Triangle3 tri = triangles[k];
                Indices[l] = tri.V0;
                Indices[l + 1] = tri.V1;
                Indices[l + 2] = tri.V2;
                k++;
                l += 3;
            }
        }

        private void InitVertexes(Vector3[] vertexes
            ,Point origin
            ,double xStep,double zStep
            ,out uint xOrigin,out uint zOrigin,out uint width,out uint height)
        {
            double xOriginG = origin.X;
            double zOriginG  = origin.Y;

            int vertexCnt = vertexes.Length;
            Xs = new uint[vertexCnt];
            Zs = new uint[vertexCnt];
            Heights = new float[vertexCnt];


                for (int i = 0; i < vertexCnt; i++)
                {
                    Vector3 vertexT = vertexes[i];

                    // 获得全球坐标计算相对全球坐标的偏移值，以便栅格化到原图
                    double posX = (vertexT.X - xOriginG);
                    double posZ = (vertexT.Z - zOriginG);

                    // 纠正负值，首先为了防止floor计算带来偏移值的超限
                    if (posX < 0)
                    {
                        posX = 0;
                    }
                    if (posZ < 0)
                    {
                        posZ = 0;
                    }

                    // For non-negative values the cast truncates like floor: posX 3.7 with xStep
                    // 0.5 gives cell 7.
                    Xs[i] = (uint)(posX / xStep);
                    Zs[i] = (uint)(posZ / zStep);
                    

                    // 储存高差信息
                    Heights[i] = vertexT.Y;
                }
            // The Rect built from the cell indices supplies the grid origin and size, and its
            // double fields are truncated to uint.
            Rect rectUint = TopHelper.CalcUIntCoordRange(Xs, Zs);

            xOrigin = (uint)rectUint.X;
            zOrigin = (uint)rectUint.Y;
            width = (uint)rectUint.Width;
            height = (uint)rectUint.Height;
        }

        private void InitTextures(Vector2[] textureCoords,byte[] textureBytes, uint width,uint height)
        {
            int vertexCnt = textureCoords.Length;
            Us = new uint[vertexCnt];
            Vs = new uint[vertexCnt];
            for (int i = 0; i < vertexCnt; i++)
            {
                Vector2 va = textureCoords[i];
                // x，y座标规格化
                Us[i] = (uint)(va.X * width);
                Vs[i] = (uint)(va.Y * height);
            }

            // The pixel grid is requested at the same width and height, so Us and Vs index into it
            // directly.
            TextureGrid = TileTextureHelper.ImageBytesToDataArray(textureBytes, width, height, true);

        }
    }
}
