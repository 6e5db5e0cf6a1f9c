/*
 * Splits a mesh's triangles into four LOD index sets ranked by a per-triangle weight.
 * PrepareLodTriInfos scores each triangle with GetTriangleWeight and sorts them heaviest first.
 * GroupLodTriNos keeps a shrinking prefix of that ranking for each coarser level, and GetLodMesh
 * turns each set into a mesh. Set 0 is the finest level and set 3 the coarsest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ToolLib.Mesh
{
  //自动分派Lod三角形编号组
  public class MeshLodGrouppingHelper
  {
    /// <summary>
    /// Returns four sets, all of them empty when the mesh has no vertices.
    /// </summary>
    public static IntHashSet[] GroupLodTriNos(MeshDataCommon srcMeshData, int minLod3 = 128)
    {
      IntHashSet[] ret = new IntHashSet[4];
      for (int i = 0; i < 4; i++)
      {
        ret[i] = new IntHashSet();
      }

      if (srcMeshData.Vertexes.Count <= 0) return ret; ;
      int lodLevel = 0;
      int srcTriCount = srcMeshData.Triangles.Count;
      // The thresholds scale with the triangle count. With minLod3 = 128 and 1000 triangles,
      // minLod2 = max(128, min(512, 250)) = 250 and minLod1 = max(250, min(1024, 500)) = 500, so
      // 1000 picks level 0. With 100 triangles the count is below 128, so level 3 is picked.
      int minLod2 = Math.Max(minLod3, Math.Min(minLod3 * 4, srcTriCount / 4));
      int minLod1 = Math.Max(minLod2, Math.Min(minLod3 * 8, srcTriCount / 2));
      if (srcTriCount < minLod3)
      {
        lodLevel = 3;
      }
      else if (srcTriCount < minLod2)
      {
        lodLevel = 2;
      }
      else if (srcTriCount < minLod1)
      {
        lodLevel = 1;
      }
      else
      {
        lodLevel = 0;
      }

      //生成已经加权排序的三角形集合
      TriangleInfoArray triInfos = PrepareLodTriInfos(srcMeshData);
      int totalCount = triInfos.Count;

      // Levels below lodLevel stay empty here. Level 0 holds every index. Level i keeps the first
      // total / GetLodScale(i - lodLevel) heaviest triangles, so with lodLevel 0 and 1000
      // triangles, levels 1, 2 and 3 hold the top 500, 250 and 100.
      for (int i = lodLevel; i < 4; i++)
      {
        if (i == 0)//LOD0保存全数据
        {
          for (int k = 0; k < totalCount; k++)
          {
            ret[i].Add(k);
          }
        }
        else
        {
          int upperBound = GetLodIndexUpperBound(totalCount, i - lodLevel);
          for (int k = 0; k < upperBound; k++)
          {
            ret[i].Add(triInfos[k].Id);
          }
        }
      }

      // Fills each empty finer level from the next coarser one. Walking down from 3 lets a copy
      // cascade: with lodLevel 3, set 3 is copied into set 2, then set 1, then set 0.
      for (int i = 3; i > 0; i--)
      {
        if (ret[i - 1].Count <= 0)
        {
          ret[i - 1].UnionWith(ret[i]);
        }
      }
      return ret;
    }

    /// <summary>
    /// Returns the indices of the count heaviest triangles, heaviest first. A count above the
    /// triangle total is clamped, and a count of zero or less gives an empty list.
    /// </summary>
    public static List<int> CalcLodTriNos(MeshDataCommon srcMeshData, int count)
    {
      List<int> ret = new List<int>();
      TriangleInfoArray triInfos = PrepareLodTriInfos(srcMeshData);

      for (int k = 0; k < Math.Min(count, triInfos.Count); k++)
      {
        ret.Add(triInfos[k].Id);
      }
      return ret;
    }

    public static List<MeshDataCommon> GetLodMesh(MeshDataCommon srcMesh)
    {
      IntHashSet[] ret = GroupLodTriNos(srcMesh);
      List<MeshDataCommon> values = new List<MeshDataCommon>();
      foreach (var item in ret)
      {
        values.Add(MeshCreateHelper.CreateMeshFromSubSetNos(srcMesh, item, true));
      }
      return values;
    }

    /// <summary>
    /// lodLevel must be between 0 and 3. The list follows the set's enumeration order, not weight
    /// order.
    /// </summary>
    public static List<int> GetLodMeshTriNos(MeshDataCommon srcMesh, int lodLevel)
    {
      IntHashSet[] ret = GroupLodTriNos(srcMesh);
      return new List<int>(ret[lodLevel]);
    }

    private static int GetLodIndexUpperBound(int totalCount, int lod)
    {
      return Math.Min(21845, totalCount / GetLodScale(lod));
    }

    /// <summary>
    /// Any level outside 0 to 3 uses a scale of 1.
    /// </summary>
    private static int GetLodScale(int lod)
    {
      switch (lod)
      {
        case 0: return 1;
        case 1: return 2;
        case 2: return 4;
        case 3: return 10;
      }
      return 1;
    }

    //面积权重法，含较平滑(带)权重数据法
    private static double GetTriangleWeight(MeshDataCommon srcMeshData, Triangle3 tri)
    {
      // The area comes from Heron's formula on the three side lengths. It is multiplied by the
      // larger of a tenth of the longest side and twice the Y extent. For (0,0,0), (1,0,0),
      // (0,1,0), the sides are 1, 1 and √2, the area is 0.5 and the Y extent is 1, so the weight
      // is 0.5 × max(0.14, 2) = 1.
      Vector3 v0 = srcMeshData.Vertexes[tri.V0];
      Vector3 v1 = srcMeshData.Vertexes[tri.V1];
      Vector3 v2 = srcMeshData.Vertexes[tri.V2];
      double a = Point3.DistanceFloat(v0.X, v0.Y, v0.Z, v1.X, v1.Y, v1.Z);
      double b = Point3.DistanceFloat(v0.X, v0.Y, v0.Z, v2.X, v2.Y, v2.Z);
      double c = Point3.DistanceFloat(v1.X, v1.Y, v1.Z, v2.X, v2.Y, v2.Z);
      double s = 0.5 * (a + b + c);
      double area = Math.Sqrt(s * (s - a) * (s - b) * (s - c));
      double maxSide = Math.Max(Math.Max(a, b), c);
      double height = Math.Max(Math.Max(v0.Y, v1.Y), v2.Y) - Math.Min(Math.Min(v0.Y, v1.Y), v2.Y);
      return area * Math.Max(maxSide * 0.1, height * 2);
    }

    /// <summary>
    /// Id is the triangle's index in srcMeshData.Triangles. List.Sort is unstable, so triangles
    /// with equal weight can come out in any order.
    /// </summary>
    private static TriangleInfoArray PrepareLodTriInfos(MeshDataCommon srcMeshData)
    {
      TriangleInfoArray triInfos = new TriangleInfoArray();
      int triCount = srcMeshData.Triangles.Count;
      for (int i = 0; i < triCount; i++)
      {
        TriangleInfo info = new TriangleInfo();
        info.Id = i;
        Triangle3 tri = srcMeshData.Triangles[i];
        info.Weight = GetTriangleWeight(srcMeshData, tri);
        triInfos.Add(info);
      }
      triInfos.ReverseSort();
      return triInfos;
    }
  }


  //三角形信息
  struct TriangleInfo
  {
    public int Id;
    public double Weight;
  }

  //三角形信息数组
  class TriangleInfoArray : List<TriangleInfo>
  {
    public void SortCommon()
    {
      Sort(new ComparerCommon());
    }

    public void SortId()
    {
      Sort(new ComparerId());
    }

    public void ReverseSort()
    {
      Sort(new ComparerReverse());
    }

    public void ReverseSortId()
    {
      Sort(new ComparerIdReverse());
    }

    #region 比较器

    /// <summary>
    /// Sorts by ascending weight. ComparerReverse is the same order inverted, and
    /// PrepareLodTriInfos uses that one.
    /// </summary>
    class ComparerCommon : IComparer<TriangleInfo>
    {
      public int Compare(TriangleInfo pInfo1, TriangleInfo pInfo2)
      {
        if (pInfo1.Weight > pInfo2.Weight) return 1;
        else if (pInfo1.Weight < pInfo2.Weight) return -1;
        return 0;
      }
    }

    /// <summary>
    /// Sorts by Id and breaks ties by weight in the same direction. ComparerIdReverse inverts both
    /// keys.
    /// </summary>
    class ComparerId : IComparer<TriangleInfo>
    {
      public int Compare(TriangleInfo pInfo1, TriangleInfo pInfo2)
      {
        if (pInfo1.Id > pInfo2.Id) return 1;
        else if (pInfo1.Id < pInfo2.Id) return -1;
        if (pInfo1.Weight > pInfo2.Weight) return 1;
        else if (pInfo1.Weight < pInfo2.Weight) return -1;
        return 0;
      }
    }

    class ComparerReverse : IComparer<TriangleInfo>
    {
      public int Compare(TriangleInfo pInfo1, TriangleInfo pInfo2)
      {
        if (pInfo1.Weight > pInfo2.Weight) return -1;
        else if (pInfo1.Weight < pInfo2.Weight) return 1;
        return 0;
      }
    }

    class ComparerIdReverse : IComparer<TriangleInfo>
    {
      public int Compare(TriangleInfo pInfo1, TriangleInfo pInfo2)
      {
        if (pInfo1.Id > pInfo2.Id) return -1;
        else if (pInfo1.Id < pInfo2.Id) return 1;
        if (pInfo1.Weight > pInfo2.Weight) return -1;
        else if (pInfo1.Weight < pInfo2.Weight) return 1;
        return 0;
      }
    }

    #endregion
  }
}
