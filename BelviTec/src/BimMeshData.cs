/*
 * Raw geometry arrays for one mesh, plus the optional material it should use, as passed to
 * BimScene.AddNode.
 */
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
    class BimMeshData
    {
        public Triangle3[] Triangles;
        public Vector3[] Positions;
        public Vector3[] Normals;
        public Vector2[] Uvs;
        /// <summary>
        /// When null, the resulting mesh gets material number -1.
        /// </summary>
        public BimMaterialData MaterialData;
    }
}
