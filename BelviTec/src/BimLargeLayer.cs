/*
 * Selects tall building nodes from a scene and copies them into a new scene.
 * LargeBimLod.FilterLarge drops nodes without bounds and wraps the rest in BimNodeInfo. Each info
 * records the node's vertical bounds extent and the share of its mesh vertices at or above the
 * height limit. The infos are sorted tallest first, those passing both tests are kept, and the
 * survivors are imported under a fresh root. The same heightLimit value serves both as a minimum
 * extent and as an absolute Y threshold for vertices.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
    class BimNodeInfo
    {
        public readonly BimSceneNode Node;
        public float Weight;   // 高度点数比例
        /// <summary>
        /// Y extent of the node's bounds; it stays 0 when the node has no bounds.
        /// </summary>
        public float Height;

        public BimNodeInfo(BimSceneNode node)
        {
            this.Node = node;
        }

        public static List<BimNodeInfo> ToInfos(List<BimSceneNode> nodes, float heighLimit)
        {
            List<BimNodeInfo> infos = new List<BimNodeInfo>();
            foreach (BimSceneNode node in nodes)
            {
                BimNodeInfo info = new BimNodeInfo(node);
                info.CalcWeight(heighLimit);
                infos.Add(info);
            }
            return infos;
        }

        public static List<BimSceneNode> ToNodes(List<BimNodeInfo> infos)
        {
            List<BimSceneNode> nodes = new List<BimSceneNode>();
            foreach (BimNodeInfo info in infos)
            {
                nodes.Add(info.Node);
            }
            return nodes;
        }

        public void CalcWeight(float heighLimit)
        {
            if (this.Node.Bounds != null)
            {
                Box box = this.Node.Bounds;
                this.Height = (float)(box.Max.Y - box.Min.Y);
                // Weight is a fraction from 0 to 1; for example, 30 of 120 vertices with Y >=
                // heightLimit gives 0.25.
                this.Weight = CalcHighPointsRatio(heighLimit);
            }
            else
            {
                this.Weight = 0;
            }
        }

        // 都在竖直方向上
        private float CalcHighPointsRatio(float heighLimit)
        {
            // Counts vertices across every mesh in the node's mesh group; a node whose meshes hold
            // no positions gets weight 0 instead of dividing by zero.
            int totalCount = 0;
            int heightCount = 0;
            foreach (BimMesh mesh in Node.GetMeshGroup().Meshes)
            {
                totalCount += mesh.Positions.Length;
                heightCount += FindHighCount(mesh, heighLimit);
            }

            if (totalCount > 0)
            {
                return ((float)heightCount) / totalCount;
            }
            else
            {
                return 0;
            }
        }

        private int FindHighCount(BimMesh mesh, float heightLimit)
        {
            int highCount = 0;
            Vector3[] positions = mesh.Positions;
            for (int i = 0; i < positions.Length; i++) {
                // Compares absolute Y against the limit, so the count depends on where the model
                // sits vertically, not on the node's own base.
                if (positions[i].Y >= heightLimit) {
                    highCount += 1;
                }
            }

            return highCount;
        }
    }

    // 筛选宽大的建筑及其高度点的比例
    class LargeBimLod
    {
        public static BimScene FilterLarge(BimScene srcScene, float heightLimit)
        {
            // 找到建筑
            List<BimSceneNode> nodes = SortAndFindLargeNodes(srcScene.EnumNodes(), heightLimit);

            BimScene scene = new BimScene("RootNode");
            BimSceneNode rootNode = scene.RootNode;
            foreach (BimSceneNode node in nodes)  // 拷贝结果
            {
                scene.ImportNode(rootNode, srcScene, node);
            }

            return scene;
        }


        public static List<BimSceneNode> SortAndFindLargeNodes(List<BimSceneNode> nodes, float heightLimit)
        {
            List<BimSceneNode> srcNodes = new List<BimSceneNode>();
            // 筛选出 bounds != null 的建筑Node
            foreach (BimSceneNode node in nodes)
            {
                if (node.Bounds != null)
                {
                    srcNodes.Add(node);
                }
            }

            if (srcNodes.Count <= 0)
            {
                return new List<BimSceneNode>();
            }


            List<BimNodeInfo> infos = BimNodeInfo.ToInfos(srcNodes, heightLimit);
            // The negated comparison sorts by Height in descending order, so the returned list
            // runs tallest first.
            infos.Sort((BimNodeInfo a, BimNodeInfo b) =>
            {
                return -a.Height.CompareTo(b.Height);
            }
            );


            List<BimNodeInfo> targets = new List<BimNodeInfo>();
            for (int i = 0; i < infos.Count; i++)
            {
                var info = infos[i];
                // Both tests must pass: with a limit of 50, a node 80 tall with 0.25 of its
                // vertices at Y >= 50 is kept, while one 80 tall with 0.1 is dropped.
                if (info.Height > heightLimit && info.Weight >= 0.2)
                {
                    targets.Add(info);
                }
            }

            return BimNodeInfo.ToNodes(targets);
        }
    }
}
