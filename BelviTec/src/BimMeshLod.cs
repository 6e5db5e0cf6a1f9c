/*
 * Merges vertices that share quantized X and Z and an exactly equal Y. It produces two mappings:
 * one from each source vertex to a compacted index, and one listing the source index that
 * represents each compacted vertex. Positions are bucketed by a string key built from scaled,
 * truncated X and Z, and Y values within a bucket are compared exactly.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
    public class DupItem
    {
        public int Id;
        public float Y;

        public DupItem(int id, float y)
        {
            this.Id = id;
            this.Y = y;
        }
    }

    // 每个原顶点对应新序号的映射，与每个新顶点对应原始顶点序号的映射
    public class VertexMapping
    {
        public int[] NoMapping;
        public List<int> VertexNos;

        public VertexMapping(int[] noMapping, List<int> vertexNos)
        {
            this.NoMapping = noMapping;
            this.VertexNos = vertexNos;
        }
    }

    class MeshLodHelper
    {
        public static VertexMapping PrepareDupVertexMapping(Vector3[] verts, int precisionScale)
        {
            // The constructor argument is only an initial capacity; the map grows as needed.
            Dictionary<string, List<DupItem>> dupMap = new Dictionary<string, List<DupItem>>(10007);

            // 每个最终的顶点对应一个原始顶点序号
            List<int> totalVertexNos = new List<int>();
            int srcVertCount = verts.Length;
            int[] vertNoMapping = new int[srcVertCount];
            for (int i = 0; i < srcVertCount; i++)
            {
                Vector3 vert = verts[i];

                // The int cast truncates toward zero. With precisionScale 100, X values 0.123 and
                // 0.129 both give 12, and -0.005 and 0.005 both give 0, so each pair lands in the
                // same bucket.
                int x = (int)(vert.X * precisionScale);
                int z = (int)(vert.Z * precisionScale);
                string positionKey = x.ToString() + "_" + z.ToString();

                List<DupItem> dupItems = null;
                if (!dupMap.ContainsKey(positionKey))
                {
                    dupItems = new List<DupItem>();
                    dupMap[positionKey] = dupItems;
                }
                else
                {
                    dupItems = dupMap[positionKey];
                }

                DupItem dupItem = null;
                bool isNew = true;
                if (dupItems.Count > 0)
                {
                    for (int j = 0; j < dupItems.Count; j++)
                    {
                        dupItem = dupItems[j];
                        if (dupItem.Y == vert.Y)
                        {
                            isNew = false;
                            break;
                        }
                    }
                }


                // A new compacted vertex takes the next index, equal to the number of unique
                // vertices so far. It records i as its representative, so the first occurrence of
                // a position wins.
                if (isNew)
                {
                    dupItem = new DupItem(totalVertexNos.Count, vert.Y);
                    dupItems.Add(dupItem);
                    totalVertexNos.Add(i);
                }

                if (dupItem != null)
                {
                    vertNoMapping[i] = dupItem.Id;
                }
            }

            return new VertexMapping(vertNoMapping, totalVertexNos);
        }
    }
}
