/*
 * Reads a geometry drawable's triangle index sets, vertex positions and texture coordinates from
 * the stream. ReadAttributes first lets OsgDrawable read the state set, then reads the primitive
 * sets. Only when there is at least one set does it read the vertex and UV arrays; otherwise
 * Vertexes and TextureCoords stay null. The order of reads follows the stream layout, so moving
 * any read shifts every field after it.
 */
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    ///  osg几何绘制节点: 对应osg::Geometry
    /// </summary>
    internal class OsgGeometry : OsgDrawable
    {
        #region 属性

        /// <summary>
        /// 图元集合
        /// </summary>
        public List<List<int>> PrimitiveSetList;

        /// <summary>
        /// 顶点集合
        /// </summary>
        public List<Vector3> Vertexes;

        /// <summary>
        /// 纹理集合
        /// </summary>
        public List<Vector2> TextureCoords;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            base.ReadAttributes(reader);

            reader.ReadBytes(10);

            PrimitiveSetList = ReadPrimitiveSetList(reader);

            // With no primitive sets, 22 bytes are skipped in place of the two arrays and the
            // trailing 11 bytes.
            if (PrimitiveSetList.Count > 0)
            {
                Vertexes = ReadVertexes(reader);
                TextureCoords = ReadTextureCoords(reader);

                reader.ReadBytes(11);
            }
            else
            {
                reader.ReadBytes(22);
            }
        }

        private List<List<int>> ReadPrimitiveSetList(OsgBinaryReader reader)
        {
            var list = new List<List<int>>();
            var count = reader.ReadInt32();
            for (var n = 0; n < count; n++)
            {
                list.Add(ReadPrimitiveSet(reader));
            }
            return list;
        }

        /// <summary>
        /// Each set is two skipped Int32 values, a count, and that many Int32 indices; for example
        /// a count of 6 yields a six-element list.
        /// </summary>
        private List<int> ReadPrimitiveSet(OsgBinaryReader reader)
        {
            var list = new List<int>();

            reader.ReadInt32();
            reader.ReadInt32();

            var count = reader.ReadInt32();
            for (var n = 0; n < count; n++)
            {
                list.Add(reader.ReadInt32());
            }

            return list;
        }

        /// <summary>
        /// A count of vertices is followed by three floats per vertex here, and in
        /// ReadTextureCoords by two floats per coordinate. Each array is preceded by skipped bytes
        /// and two skipped Int32 values; the count of 2 vertices reads 6 floats.
        /// </summary>
        private List<Vector3> ReadVertexes(OsgBinaryReader reader)
        {
            reader.ReadBytes(2);
            reader.ReadInt32();
            reader.ReadInt32();

            var list = new List<Vector3>();
            var count = reader.ReadInt32();
            for (var n = 0; n < count; n++)
            {
                list.Add(new Vector3(reader.ReadFloat(), reader.ReadFloat(), reader.ReadFloat()));
            }

            return list;
        }

        private List<Vector2> ReadTextureCoords(OsgBinaryReader reader)
        {
            reader.ReadBytes(19);
            reader.ReadInt32();
            reader.ReadInt32();

            var list = new List<Vector2>();
            var count = reader.ReadInt32();
            for (var n = 0; n < count; n++)
            {
                list.Add(new Vector2(reader.ReadFloat(), reader.ReadFloat()));
            }

            return list;
        }

        #endregion
    }
}
