using System;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 单精度轴对齐包围盒(AABB)；双精度版本见 Ralrarix.Kernel.Box。
    /// Min and Max are public mutable fields, so callers may widen a copy in place.
    /// </summary>
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// 检测是否相交；touching faces count as intersecting.
        /// </summary>
        public bool Intersects(BoundingBox box)
        {
            return (Max.X >= box.Min.X && Min.X <= box.Max.X)
                && (Max.Y >= box.Min.Y && Min.Y <= box.Max.Y)
                && (Max.Z >= box.Min.Z && Min.Z <= box.Max.Z);
        }

        /// <summary>
        /// 合并两个包围盒，结果同时包含两者
        /// </summary>
        public static BoundingBox CreateMerged(BoundingBox box1, BoundingBox box2)
        {
            return new BoundingBox(
                new Vector3(Math.Min(box1.Min.X, box2.Min.X), Math.Min(box1.Min.Y, box2.Min.Y), Math.Min(box1.Min.Z, box2.Min.Z)),
                new Vector3(Math.Max(box1.Max.X, box2.Max.X), Math.Max(box1.Max.Y, box2.Max.Y), Math.Max(box1.Max.Z, box2.Max.Z)));
        }
    }
}
