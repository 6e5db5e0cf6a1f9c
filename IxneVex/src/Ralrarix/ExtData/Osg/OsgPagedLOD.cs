/*
 * Reads a paged LOD node: its centre, radius, range mode, range pairs, optional database path,
 * range data strings, priority pairs and child nodes. ReadAttributes reads these fields in stream
 * order after first skipping any leading user-data objects through OsgFactory. OsgMeshReader later
 * copies the centre, radius and range lists onto a mesh.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// 页面lod节点：对应osg::PagedLOD
    /// </summary>
    internal class OsgPagedLOD : OsgLOD
    {
        #region 属性

        /// <summary>
        /// 用户中心
        /// </summary>
        public Point3 UserCenter;

        /// <summary>
        /// 半径
        /// </summary>
        public double Radius;

        /// <summary>
        /// 范围模式
        /// </summary>
        public int RangeMode;

        /// <summary>
        /// 范围列表
        /// </summary>
        public List<float> RangeList;

        /// <summary>
        /// 数据库路径名
        /// </summary>
        public string DatabasePath;

        /// <summary>
        /// 范围数据列表
        /// </summary>
        public List<string> RangeDataList;

        /// <summary>
        /// 优先级列表
        /// </summary>
        public List<float> PriorityList;

        #endregion

        #region 方法

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            // Leading objects are read while a true flag precedes a known class name; each one is
            // loaded only to advance the stream and is then dropped. A false flag, or a class name
            // the factory does not know, ends the loop.
            while (true)
            {
                var hasName = reader.ReadBoolean();
                if (!hasName)
                {
                    break;
                }

                var className = reader.ReadString();

                var udc = OsgFactory.FromClassName(className);
                if (udc == null)
                {
                    break;
                }

                udc.Load(reader);
            }

            reader.ReadBytes(16);

            // The centre is three doubles in x, y, z order, followed by the radius as a double.
            UserCenter = new Point3(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            Radius = reader.ReadDouble();
            RangeMode = reader.ReadInt32();
            RangeList = ReadRangeList(reader);

            var hasDatabasePath = reader.ReadBoolean();
            if (hasDatabasePath)
            {
                DatabasePath = reader.ReadString();
            }

            reader.ReadBytes(2);

            RangeDataList = reader.ReadStringArray();

            PriorityList = ReadRangeListDirect(reader);

            var hasChildren = reader.ReadBoolean();
            if (hasChildren)
            {
                Children = reader.ReadTypedObjectList<OsgNode>(0);
            }
        }

        /// <summary>
        /// A presence flag comes before the range list, which is null when the flag is false. The
        /// priority list has no flag and is always a list.
        /// </summary>
        private List<float> ReadRangeList(OsgBinaryReader reader)
        {
            var hasRange = reader.ReadBoolean();
            if (hasRange)
            {
                return ReadRangeListDirect(reader);
            }

            return null;
        }

        /// <summary>
        /// Count is the number of pairs, with two floats read per count, so a count of 3 yields a
        /// six-element list.
        /// </summary>
        private List<float> ReadRangeListDirect(OsgBinaryReader reader)
        {
            var list = new List<float>();

            var count = reader.ReadInt32();
            for (var n = 0; n < count; n++)
            {
                list.Add(reader.ReadFloat());
                list.Add(reader.ReadFloat());
            }

            return list;
        }

        #endregion
    }
}
