/*
 * Splits a list of meshes into a "big" list and a "small" list for level-of-detail output, keeping
 * the big list under a triangle budget and under caps on distinct mesh and material numbers.
 * GroupByLod chooses a path from the bounds size. It may divide the budget or split off tall nodes
 * first, then calls GroupCommon. GroupCommon searches for a minimum distance, cuts meshes and
 * their triangles against it with GroupByMinSize, and if the caps are still broken keeps only the
 * mesh or material numbers picked by PickNosToIncludeByTotalTriSize. The static CustomBaseRatio is
 * shared state: GroupByLod must set it before GroupCommon reads it through
 * GetBaseMinDisFromRadius.
 */
using Ralrarix.Kernel;
using System;
using System.Collections.Generic;

namespace BelviTec
{
	/// <summary>
	/// Triangle statistics summed over every mesh sharing one key number; CalcInfos decides whether
	/// that key is a mesh number or a material number.
	/// </summary>
	class MaterialLodInfo
	{
		public readonly int No;

		/// <summary>
		/// 在层级群组中,可能会出现合并,合并后最大和当前值
		/// </summary>
		public int TriCount;
		/// <summary>
		/// When CalcInfos meets a key again, TotalTriSize is summed like TriCount, while MaxTriSize
		/// keeps the larger of the two values.
		/// </summary>
		public float MaxTriSize;
		public float TotalTriSize;

		public MaterialLodInfo(int no, int triCount, float maxTriSize, float totalTriSize)
		{
			No = no;
			TriCount = triCount;
			MaxTriSize = maxTriSize;
			TotalTriSize = totalTriSize;
		}
		/// <summary>
		/// isMeshNo true keys by mesh.No, false by MaterialNo. Example: two meshes with material 5,
		/// 10 and 20 triangles and max sizes 1.5 and 3, give one info with TriCount 30 and
		/// MaxTriSize 3. Empty input gives an empty list.
		/// </summary>
		public static List<MaterialLodInfo> CalcInfos(List<RefBimMesh> meshes, bool isMeshNo)
		{
			Dictionary<int, MaterialLodInfo> dictResult = new Dictionary<int, MaterialLodInfo>();
			foreach (RefBimMesh mesh in meshes)
			{
				MaterialLodInfo info;
				int no = isMeshNo ? mesh.No : mesh.MaterialNo;
				if (!dictResult.ContainsKey(no))
				{
					info = new MaterialLodInfo(no, mesh.TriCount, mesh.MaxTriSize, mesh.TotalTriSize);
					dictResult[no] = info;
				}
				else
				{
					info = dictResult[no];
					info.TriCount += mesh.TriCount;
					info.TotalTriSize += mesh.TotalTriSize;
					info.MaxTriSize = Math.Max(info.MaxTriSize, mesh.MaxTriSize);
				}
			}
			return new List<MaterialLodInfo>(dictResult.Values);
		}
		public static int TotalTriCount(List<MaterialLodInfo> src)
		{
			int total = 0;
			for (int i = 0; i < src.Count; i++)
			{
				total += src[i].TriCount;
			}
			return total;
		}
		/// <summary>
		/// Duplicate numbers collapse in the set, so the count can be below the number of infos.
		/// </summary>
		public static HashSet<int> ToNos(IEnumerable<MaterialLodInfo> srcInfos)
		{
			HashSet<int> result = new HashSet<int>();
			foreach (MaterialLodInfo info in srcInfos)
			{
				result.Add(info.No);
			}
			return result;
		}
	}
	class BimLod
	{
		/// <summary>
		/// Read only by GroupByLod; when true, bounds between 400 and 800 take the tall-node path
		/// instead of sending every mesh to the small list.
		/// </summary>
		public static bool IsOptimizeHighBuilding = false;

		const float MustSplitRadius = 400f;
		const float BaseSplitRadius = 100f;
		/// <summary>
		/// A big list passes the checks only with at most 128 distinct mesh numbers and at most 128
		/// distinct material numbers.
		/// </summary>
		const int MaxSplitMeshCount = 128;
		const int MaxSplitMaterialCount = 128;

		/// <summary>
		/// Starting split distance that GetBaseMinDisFromRadius doubles until it reaches the bounds
		/// radius scaled by BaseMinDisRatio.
		/// </summary>
		const float BaseMinDis = 0.1f;
		const float BaseMinDisRatio = 1f / 100f;

		//自定义半径系数,和半径相乘
		static float CustomBaseRatio = 1;

		/// <summary>
		/// The result is chosen from defineBounds.MaxSize. Above 800, every mesh is small. Above
		/// 400, every mesh is small unless IsOptimizeHighBuilding is set. From 100 up to 400, the
		/// budget is divided before GroupCommon runs, and at 100 or less the full budget goes to
		/// GroupCommon.
		/// </summary>
		public static void GroupByLod(BimScene scene, Box defineBounds, List<RefBimMesh> srcMeshes, out List<RefBimMesh> bigResult, out List<RefBimMesh> smallResult, int maxTriCount)
		{
			float splitRaidus = (float)defineBounds.MaxSize;
			if (splitRaidus > 800)
			{
				bigResult = new List<RefBimMesh>();
				smallResult = new List<RefBimMesh>(srcMeshes);
				return;
			}
			if (IsOptimizeHighBuilding && splitRaidus > MustSplitRadius)
			{
				List<RefBimMesh> high, other;
				// At most 32 nodes found with height threshold 30 form the high set; ratio 0.25
				// shrinks their starting distance, so more of their triangles count as big.
				GroupHighBuildingMesh(scene, srcMeshes, 30, out high, out other, 32);

				CustomBaseRatio = 0.25f;
				List<RefBimMesh> bigResult2, smallResult2;
				GroupCommon(scene, defineBounds, high, out bigResult2, out smallResult2, maxTriCount);

				// The other meshes get only the budget left after the high set's big triangles,
				// e.g. 50000 minus 12000 leaves 38000.
				maxTriCount -= RefBimMesh.CalcTotalTriCount(bigResult2);
				// CustomBaseRatio is static; it is set back to 1 once this branch is done.
				CustomBaseRatio = GetReduceRatioForLowBuilding(splitRaidus);

				List<RefBimMesh> bigResult3, smallResult3;
				GroupCommon(scene, defineBounds, other, out bigResult3, out smallResult3, maxTriCount);
				CustomBaseRatio = 1;

				bigResult = bigResult2;
				bigResult.AddRange(bigResult3);

				smallResult = smallResult2;
				smallResult.AddRange(smallResult3);
				return;
			}

			if (splitRaidus > MustSplitRadius)
			{
				bigResult = new List<RefBimMesh>();
				smallResult = new List<RefBimMesh>(srcMeshes);
				return;
			}

			if (splitRaidus > BaseSplitRadius)
			{
				// Example: size 300 gives 3^1.5 ≈ 5.196, truncated to 5, so the budget is divided
				// by 5; size 150 gives 1.837, truncated to 1, leaving the budget unchanged.
				int srcCount = (int)Math.Pow(splitRaidus / BaseSplitRadius, 1.5f);
				srcCount = Math.Max(1, srcCount);
				maxTriCount /= srcCount;
			}
			GroupCommon(scene, defineBounds, srcMeshes, out bigResult, out smallResult, maxTriCount);
		}
		/// <summary>
		/// A ratio of 2 doubles the scaled radius in GetBaseMinDisFromRadius, which exactly doubles
		/// the starting distance, so more triangles fall into the small list.
		/// </summary>
		static float GetReduceRatioForLowBuilding(float splitRadius)
		{
			if (splitRadius > 800)
			{
				return 4;
			}
			return 2;
		}
		/// <summary>
		/// Looks up the scene node for each distinct mesh number, lets LargeBimLod sort and filter
		/// them by height, then keeps only the first maxCount in that order; maxCount 0 or less
		/// means no cap.
		/// </summary>
		static HashSet<int> GetHighBuildingNodeNos(BimScene scene, float largeHeight, List<RefBimMesh> srcMeshes, int maxCount)
		{
			HashSet<int> curMeshNos = RefBimMesh.ToMeshNos(srcMeshes);
			List<BimSceneNode> subNodes = new List<BimSceneNode>();
			foreach (int no in curMeshNos)
			{
				subNodes.Add(scene.GetNode(no));
			}

			List<BimSceneNode> sortedNodes = LargeBimLod.SortAndFindLargeNodes(subNodes, largeHeight);
			if (sortedNodes.Count > 0)
			{
				if (maxCount > 0 && sortedNodes.Count > maxCount)
				{
					sortedNodes.RemoveRange(maxCount, sortedNodes.Count - maxCount);
				}
				return BimSceneNode.ToNos(sortedNodes);
			}
			return new HashSet<int>();
		}

		/// <summary>
		/// Meshes keep their input order in both lists; membership depends only on mesh.No, so
		/// every piece of one node lands on the same side.
		/// </summary>
		static void GroupHighBuildingMesh(BimScene scene, List<RefBimMesh> srcMeshes, float largeHeight, out List<RefBimMesh> high, out List<RefBimMesh> other, int maxCount = -1)
		{
			high = new List<RefBimMesh>();
			other = new List<RefBimMesh>();

			HashSet<int> highBuildingNos = GetHighBuildingNodeNos(scene, largeHeight, srcMeshes, maxCount);
			foreach (RefBimMesh mesh in srcMeshes)
			{
				if (highBuildingNos.Contains(mesh.No))
				{
					high.Add(mesh);
					continue;
				}
				other.Add(mesh);
			}
		}
		/// <summary>
		/// Stricter than the split checks: at most 16 distinct materials and at most a sixteenth of
		/// the budget, e.g. 4000 triangles for a budget of 64000.
		/// </summary>
		public static bool IsSmallDataNode(List<RefBimMesh> srcMeshes, int maxTriCount)
		{
			if (RefBimMesh.ToMaterialNos(srcMeshes).Count > MaxSplitMaterialCount / 8)
			{
				return false;
			}
			int totalTriCount = RefBimMesh.CalcTotalTriCount(srcMeshes);
			if (totalTriCount > maxTriCount / 16)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// GroupCommon uses this first on the whole input and again on the big result after
		/// splitting.
		/// </summary>
		static bool IsNoNeedToSplitCommon(List<RefBimMesh> srcMeshes, int maxTriCount)
		{
			if (RefBimMesh.ToMeshNos(srcMeshes).Count > MaxSplitMeshCount)
			{
				return false;
			}
			if (RefBimMesh.ToMaterialNos(srcMeshes).Count > MaxSplitMaterialCount)
			{
				return false;
			}

			int totalTriCount = RefBimMesh.CalcTotalTriCount(srcMeshes);
			if (totalTriCount > maxTriCount)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The small remainder passes with at most 128 materials and at most an eighth of the
		/// budget in triangles.
		/// </summary>
		static bool IsNoNeedToSplitByCheckSmall(List<RefBimMesh> smallMeshes, int maxTriCount)
		{
			if (RefBimMesh.ToMaterialNos(smallMeshes).Count > MaxSplitMaterialCount)
			{
				return false;
			}
			int totalTriCount = RefBimMesh.CalcTotalTriCount(smallMeshes);

			if (totalTriCount > maxTriCount / 8)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// If the input already passes the caps, it goes whole to big. Otherwise the split is done,
		/// mesh count is enforced, and then the material count is enforced. Meshes removed by
		/// either filter go whole to small.
		/// </summary>
		static void GroupCommon(BimScene scene, Box defineBounds, List<RefBimMesh> srcMeshes, out List<RefBimMesh> bigResult, out List<RefBimMesh> smallResult, int maxTriCount)
		{
			if (IsNoNeedToSplitCommon(srcMeshes, maxTriCount))
			{
				bigResult = new List<RefBimMesh>(srcMeshes);
				smallResult = new List<RefBimMesh>();
				return;
			}
			float minDis = FindGroupMinDis(defineBounds, srcMeshes, maxTriCount);

			GroupByMinSize(minDis, srcMeshes, out bigResult, out smallResult, maxTriCount);

			//检查是否已经超出大数据,出的部分真正尺寸比放进去的小,这个需要标记成小数据
			List<RefBimMesh> smallMeshes = new List<RefBimMesh>();
			// Split pieces keep their source mesh's No, so this counts source meshes, not pieces.
			int bigMeshCount = RefBimMesh.ToMeshNos(bigResult).Count;
			if (bigMeshCount > MaxSplitMeshCount)
			{

				//在设定背景下,无法排除时填充到背景的调整
				HashSet<int> mustIncludeMeshNos = FindMeshNosToInclude(srcMeshes);
				// Keeps the 128 mesh numbers with the largest total triangle size; other meshes go
				// whole into smallMeshes, and the split is redone on the kept meshes only.
				srcMeshes = FilterMeshByMeshNo(srcMeshes, mustIncludeMeshNos, out smallMeshes);
				GroupByMinSize(minDis, srcMeshes, out bigResult, out smallResult, maxTriCount);
			}

			//只有大块满足,小面也合格的情况下,才这样处理.
			if (IsNoNeedToSplitCommon(bigResult, maxTriCount))
			{
				if (IsNoNeedToSplitByCheckSmall(smallResult, maxTriCount))
				{
					// The split is undone here: every kept mesh goes whole to big, while meshes
					// already dropped by the mesh-count filter stay small.
					bigResult = new List<RefBimMesh>(srcMeshes);
					smallResult = new List<RefBimMesh>();
				}
				smallResult.AddRange(smallMeshes);
				return;
			}

			//材质也检查数量,设定最小球为背景
			HashSet<int> mustIncludeMaterialNos = FindMaterialNosToInclude(srcMeshes, minDis * 4);
			List<RefBimMesh> smallMaterials;
			srcMeshes = FilterMeshByMaterialNo(srcMeshes, mustIncludeMaterialNos, out smallMaterials);
			GroupByMinSize(minDis, srcMeshes, out bigResult, out smallResult, maxTriCount);
			smallResult.AddRange(smallMeshes);
			smallResult.AddRange(smallMaterials);
		}
		static List<RefBimMesh> FilterMeshByMeshNo(List<RefBimMesh> meshes, HashSet<int> includedMeshNos, out List<RefBimMesh> excludedMeshes)
		{
			excludedMeshes = new List<RefBimMesh>();
			List<RefBimMesh> bigMeshes = new List<RefBimMesh>();
			foreach (RefBimMesh mesh in meshes)
			{
				if (includedMeshNos.Contains(mesh.No))
				{
					bigMeshes.Add(mesh);
				}
				else
				{
					excludedMeshes.Add(mesh);
				}
			}
			return bigMeshes;
		}
		static List<RefBimMesh> FilterMeshByMaterialNo(List<RefBimMesh> meshes, HashSet<int> includedMaterialNos, out List<RefBimMesh> excludedMeshes)
		{
			excludedMeshes = new List<RefBimMesh>();
			List<RefBimMesh> bigMeshes = new List<RefBimMesh>();
			foreach (RefBimMesh mesh in meshes)
			{
				if (includedMaterialNos.Contains(mesh.MaterialNo))
				{
					bigMeshes.Add(mesh);
				}
				else
				{
					excludedMeshes.Add(mesh);
				}
			}
			return bigMeshes;
		}
		/// <summary>
		/// Example: radius 150 with ratio 1 targets 1.5, so 0.1 doubles to 0.2, 0.4, 0.8, 1.6 and
		/// returns 1.6; with ratio 0.25 the target is 0.375 and the result is 0.4.
		/// </summary>
		static float GetBaseMinDisFromRadius(float radius)
		{
			float result = BaseMinDis;
			radius = (radius * BaseMinDisRatio) * CustomBaseRatio;

			while (result < radius)
			{
				result *= 2f;
			}

			return result;
		}

		/// <summary>
		/// Meshes with radius below baseDis go whole to small; larger ones are cut by
		/// GroupTriangles into new big and small meshes, and an empty side adds nothing.
		/// </summary>
		static void GroupByMinSize(float baseDis, List<RefBimMesh> meshes, out List<RefBimMesh> bigResult, out List<RefBimMesh> smallResult, int maxTriCount)
		{
			bigResult = new List<RefBimMesh>();
			smallResult = new List<RefBimMesh>();
			for (int i = 0; i < meshes.Count; i++)
			{
				RefBimMesh mesh = meshes[i];
				if (mesh.Radius < baseDis)
				{
					smallResult.Add(meshes[i]);
				}
				else
				{
					List<int> bigTNos, smallTNos;
					mesh.GroupTriangles(baseDis, out bigTNos, out smallTNos);
					if (bigTNos.Count > 0)
					{
						bigResult.Add(RefBimMesh.CreateFromSubTriNos(mesh, bigTNos));
					}
					if (smallTNos.Count > 0)
					{
						RefBimMesh smallMesh = RefBimMesh.CreateFromSubTriNos(mesh, smallTNos);
						smallResult.Add(smallMesh);
					}
				}
			}
		}

		/// <summary>
		/// Raises the distance by 1.25 until the big triangle count fits, at most ten times (about
		/// 9.31 times the start); the last value is returned even if the budget is still exceeded.
		/// </summary>
		static float FindGroupMinDis(Box defineBounds, List<RefBimMesh> meshes, int maxTriCount)
		{
			float baseDis = GetBaseMinDisFromRadius((float)defineBounds.Radius);

			for (int times = 0; times < 10; times++)
			{
				int totalTriCount = GetBigTriCount(meshes, baseDis);
				if (totalTriCount <= maxTriCount)
				{
					break;
				}
				baseDis *= 1.25f;
			}
			return baseDis;
		}
		/// <summary>
		/// Each call reruns GroupTriangles on every mesh larger than baseDis, so each step of
		/// FindGroupMinDis costs a full pass.
		/// </summary>
		static int GetBigTriCount(List<RefBimMesh> meshes, float baseDis)
		{
			int total = 0;
			for (int i = 0; i < meshes.Count; i++)
			{
				RefBimMesh mesh = meshes[i];
				if (mesh.Radius > baseDis)
				{
					List<int> bigTNos, smallTNos;
					mesh.GroupTriangles(baseDis, out bigTNos, out smallTNos);
					total += bigTNos.Count;
				}
			}
			return total;
		}
		//mesh分组作为最基本数据而不是材质分组
		static HashSet<int> FindMeshNosToInclude(List<RefBimMesh> meshes)
		{
			return PickNosToIncludeByTotalTriSize(MaterialLodInfo.CalcInfos(meshes, true), MaxSplitMeshCount);
		}

		static HashSet<int> FindMaterialNosToInclude(List<RefBimMesh> meshes, float mustIncludeTriSize)
		{
			return PickNosToIncludeByTotalTriSize(MaterialLodInfo.CalcInfos(meshes, false), MaxSplitMaterialCount, mustIncludeTriSize);
		}
		/// <summary>
		/// With a threshold, infos whose MaxTriSize exceeds it are all kept, even past maxNoCount.
		/// The rest are then added largest TotalTriSize first until the count reaches maxNoCount.
		/// Example: 20 forced and a cap of 128 add the 108 largest.
		/// </summary>
		static HashSet<int> PickNosToIncludeByTotalTriSize(List<MaterialLodInfo> srcInfos, int maxNoCount, float mustIncludeTriSize = -1)
		{
			List<MaterialLodInfo> finalNos = new List<MaterialLodInfo>();
			if (mustIncludeTriSize > 0)
			{
				List<MaterialLodInfo> otherInfos = new List<MaterialLodInfo>();
				for (int i = 0; i < srcInfos.Count; i++)
				{
					MaterialLodInfo info = srcInfos[i];
					if (info.MaxTriSize > mustIncludeTriSize)
					{
						finalNos.Add(info);
					}
					else
					{
						otherInfos.Add(info);
					}
				}
				//如果本身已经超出最大个数了.再过滤
				if (finalNos.Count >= maxNoCount)
				{
					return MaterialLodInfo.ToNos(finalNos);
				}
				srcInfos = otherInfos;
			}
			// Sort descending by TotalTriSize; this reorders the list passed in.
			srcInfos.Sort(delegate (MaterialLodInfo a, MaterialLodInfo b1)
			{
				return -a.TotalTriSize.CompareTo(b1.TotalTriSize);
			});
			for (int i = 0; i < srcInfos.Count; i++)
			{
				MaterialLodInfo info = srcInfos[i];
				finalNos.Add(info);
				if (finalNos.Count >= maxNoCount)
				{
					return MaterialLodInfo.ToNos(finalNos);
				}
			}
			return MaterialLodInfo.ToNos(finalNos);
		}
	}
}
