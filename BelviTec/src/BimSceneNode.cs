/*
 * A scene tree node with a fixed number, name and type, child nodes, and an optional mesh group.
 * Its bounding box is first taken from its mesh group when that group is attached. PrepareBounds
 * later recomputes the box bottom-up over the whole subtree, and BimSceneWriter runs it on the
 * root before anything is written.
 */
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
    class BimSceneNode
    {
        public readonly int No;
        public readonly string Name;
        /// <summary>
        /// BimScene uses 1 for the root node, while ImportNode copies the source node's value.
        /// </summary>
        public readonly int Type; //1为Node，2为mesh

        public List<BimSceneNode> Subs = new List<BimSceneNode>();
        internal Box Bounds; //节点的包围盒

        private BimMeshGroup _meshGroup; //如果该节点对应mesh组，则该指针不为null

        public BimSceneNode(int no, string name, int type)
        {
            No = no;
            Name = name;
            Type = type;
        } // End of BimSceneNode;

        /// <summary>
        /// Duplicate nodes, or nodes sharing a number, collapse into one entry.
        /// </summary>
        public static HashSet<int> ToNos(IEnumerable<BimSceneNode> nodes)
        {
            HashSet<int> result = new HashSet<int>();
            foreach (var a in nodes) result.Add(a.No);
            return result;
        }

        /// <summary>
        /// Bounds come from the group's meshes at this moment; meshes changed later are not
        /// reflected until the next SetMeshGroup.
        /// </summary>
        public void SetMeshGroup(BimMeshGroup meshGroup)
        {
            _meshGroup = meshGroup;
            Bounds = BoundsHelper.CalcMeshesBounds(meshGroup.Meshes);
        }

        public BimMeshGroup GetMeshGroup()
        {
            return _meshGroup;
        }

        public void PrepareBounds()
        {
            CalcBoundsRecursive();
        }

        //计算结点的包围盒
        private void CalcBoundsRecursive()
        {
            if (Subs.Count > 0)
            {
                //不是叶子，则把各个子结点Box合并
                Box retBox = null;
                for (int a = 0; a < Subs.Count; a++)
                {
                    BimSceneNode sub = Subs[a];
                    sub.CalcBoundsRecursive();
                    if (retBox == null)
                    {
                        retBox = sub.Bounds;
                    }
                    else
                    {
                        retBox = Box.Union(retBox, sub.Bounds);
                    }
                }
                this.Bounds = retBox;
            }
            else
            {
                //是个叶子，如果没有包围盒，则创建一个
                if (this.Bounds == null) this.Bounds = new Box();
            }
        }
    }
}
