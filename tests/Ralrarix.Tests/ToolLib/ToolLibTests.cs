/*
 * Tests for the tool library that each build their own small input and check one output: whether a
 * PNG's alpha marks it as transparent, how a mesh is split at a vertex limit, how flat terrain is
 * tessellated, and how a vertex transform treats positions and normals. No state is shared between
 * tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using FreeImageAPI;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Mesh;
using Ralrarix.ToolLib.Terrain.Roam;
using Ralrarix.ToolLib.Texture;
using Xunit;

namespace Ralrarix.Tests.ToolLib
{
    /// <summary>
    /// 003 ToolLib: the PNG alpha test of the texture steps, splitting a mesh by vertex count.
    /// </summary>
    public class ToolLibTests
    {
        [Fact]
        public void PngAlphaDecidesTransparency()
        {
            // Semi-transparent 128 should report true and fully opaque 255 should report false, so
            // both sides of the alpha < 255 rule are checked.
            foreach (int alpha in new[] { 128, 255 })
            {
                using (Bitmap bmp = new Bitmap(8, 8, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // Clear gives every pixel the same alpha, so the whole image is uniformly
                        // semi-transparent or uniformly opaque.
                        g.Clear(Color.FromArgb(alpha, Color.Red));
                    }
                    // The GDI bitmap is wrapped as a FreeImageBitmap because that is the type
                    // IsTruePng takes.
                    using (FreeImageBitmap fib = new FreeImageBitmap(bmp))
                    {
                        Assert.Equal(alpha < 255, PngHelper.IsTruePng(fib));
                    }
                }
            }
        }

        /// <summary>
        /// PackType 1: the triangle that crosses the limit starts the next piece.
        /// </summary>
        [Fact]
        public void SplitByVertexCountKeepsEveryTriangle()
        {
            MeshDataCommon mesh = new MeshDataCommon("m") { PackType = 1 };
            for (int i = 0; i < 9; i++)
            {
                // Nine vertices, three per triangle, so a limit of 6 cannot hold the whole mesh in
                // one piece.
                mesh.Vertexes.Add(new Vector3(i, i % 3, 0));
            }
            mesh.Triangles.AddRange(new[] { new Triangle3(0, 1, 2), new Triangle3(3, 4, 5), new Triangle3(6, 7, 8) });
            mesh.SubMeshes.Add(new SubMeshDefine(mesh, "", 0, 3));
            // The helper is found by its full type name and invoked with a null target, as a
            // static method.
            var pack = typeof(MeshDataCommon).Assembly.GetType("Ralrarix.ToolLib.Mesh.LodExportHelper").GetMethod("PackMeshIfExceedThreshold");
            var pieces = (List<MeshDataCommon>)pack.Invoke(null, new object[] { new List<MeshDataCommon> { mesh }, 6 });
            Assert.Equal(new[] { 3, 6 }, pieces.ConvertAll(p => p.Vertexes.Count).ToArray());
        }

        /// <summary>
        /// RTIN terrain: a plane rising along X has no error anywhere, so its two base triangles cover it.
        /// </summary>
        [Fact]
        public void RoamTessellationKeepsPlaneAsTwoTriangles()
        {
            // 17 samples per side give 16 cells per side, matching the 16 passed to
            // RoamGridToTriangle.
            float[,] heights = new float[17, 17];
            for (int x = 0; x <= 16; x++)
            {
                for (int z = 0; z <= 16; z++)
                {
                    // Height equals x, so linear interpolation between the corners reproduces
                    // every sample exactly.
                    heights[x, z] = x;
                }
            }
            Triangle3[] triangles;
            Vector3[] vertexes;
            new RoamGridToTriangle(16, 1).CreateTriangles(heights, out triangles, out vertexes);
            Assert.Equal(2, triangles.Length);
        }

        [Fact]
        public void VertexTransformMovesPositionsButNotNormals()
        {
            var data = new VertexData();
            data.Positions.Add(new Vector3(1, 2, 3));
            data.Normals.Add(new Vector3(0, 0, 2));
            data.Transform(Matrix.CreateTranslation(5, 5, 5));
            Assert.Equal(new[] { 6f, 7f, 8f }, new[] { data.Positions[0].X, data.Positions[0].Y, data.Positions[0].Z });
            // Translation leaves the direction unchanged, and the expected (0,0,1) from (0,0,2)
            // shows normals come back unit length.
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { data.Normals[0].X, data.Normals[0].Y, data.Normals[0].Z });
        }
    }
}
