/*
 * Merges vertices that share a position into one final vertex. Each vertex is grouped by its X and
 * Z, scaled by precisionScale and truncated to int, and within a group it is matched on exact Y.
 * The result maps every vertex to a final index, and maps each final index back to the first
 * vertex that created it.
 */
using System;
using System.Collections.Generic;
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

	public class VertexMapping
	{
		public int[] NoMapping;             // 顶点 -> 最终顶点
		public List<int> VertexNos;         // 最终顶点 <- 顶点
		public VertexMapping(int[] noMapping, List<int> vertexNos)
		{
			NoMapping = noMapping;
			VertexNos = vertexNos;
		}
	}

	class MeshLodHelper
	{
		public static VertexMapping PrepareDupVertexMapping(Vector3[] verts, int precisionScale)
		{
			Dictionary<string, List<DupItem>> dupVerts = new Dictionary<string, List<DupItem>>(10007);
			List<int> dupedVertexNos = new List<int>();
			int vertexCount = verts.Length;
			int[] noMapping = new int[vertexCount];
			for (int i = 0; i < vertexCount; i++)
			{
				Vector3 vert = verts[i];

				int scaleX = (int)(vert.X * precisionScale);
				int scaleZ = (int)(vert.Z * precisionScale);
				// With precisionScale 100, X 1.234 and Z 5.678 give the key "123_567"; the int
				// cast truncates toward zero, so small values of either sign both land on 0.
				string key = scaleX.ToString() + "_" + scaleZ.ToString();
				List<DupItem> dupItems = null;
				if (!dupVerts.ContainsKey(key))
				{
					dupItems = new List<DupItem>();
					dupVerts[key] = dupItems;
				}
				else
				{
					dupItems = dupVerts[key];
				}

				DupItem dupItem = null;
				bool newDupItem = true;
				if (dupItems.Count > 0)
				{
					for (int j = 0; j < dupItems.Count; j++)
					{
						dupItem = dupItems[j];
						if (dupItem.Y == vert.Y)
						{
							newDupItem = false;
							break;
						}
					}
				}

				if (newDupItem)
				{
					// Final ids are dense and in first-seen order, because each new id equals the
					// number of final vertices created so far.
					dupItem = new DupItem(dupedVertexNos.Count, vert.Y);
					dupItems.Add(dupItem);
					dupedVertexNos.Add(i);
				}

				if (dupItem != null) noMapping[i] = dupItem.Id;
			}

			return new VertexMapping(noMapping, dupedVertexNos);
		}

	}
}
