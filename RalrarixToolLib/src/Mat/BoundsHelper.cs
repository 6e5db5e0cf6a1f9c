using System;
using System.Collections.Generic;
using System.Windows;
using Ralrarix.Kernel;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 一组对象(网格/网格引用)的范围计算
    /// </summary>
    public static class BoundsHelper
    {
        /// <summary>
        /// 所有对象包围盒的并集. The first item's bounds seed the result; an empty list returns
        /// a default Box.
        /// </summary>
        public static Box CalcMeshesBounds<T>(List<T> meshes) where T : IBounds
        {
            Box box = new Box();
            for (int i = 0; i < meshes.Count; i++)
            {
                if (i == 0)
                {
                    box = meshes[i].Bounds;
                }
                else
                {
                    box = Box.Union(box, meshes[i].Bounds);
                }
            }
            return box;
        }

        /// <summary>
        /// 包含所有对象的立方体：anchored at the union's Min, edge = the largest of the union's X,
        /// Y and Z sizes, so octree children can all be split with Size.X.
        /// </summary>
        public static Box CalcSquareBounds<T>(List<T> meshes) where T : IBounds
        {
            Box box = CalcMeshesBounds(meshes);
            double size = box.MaxSize;
            return Box.CreateFromDouble(box.Min.X, box.Min.Y, box.Min.Z,
                box.Min.X + size, box.Min.Y + size, box.Min.Z + size);
        }

        /// <summary>
        /// 所有对象在 X-Z 平面的范围
        /// </summary>
        public static Rect CalcMeshesRange<T>(List<T> meshes) where T : IBounds
        {
            return CalcMeshesBounds(meshes).ToRect();
        }

        /// <summary>
        /// 计算范围,根据宽度与高度取正方形: anchored at the X-Z range's Left/Top with side
        /// max(width, height), e.g. a 100 x 40 range becomes 100 x 100.
        /// </summary>
        public static Rect CalcSquareRange<T>(List<T> meshes) where T : IBounds
        {
            Rect meshRange = CalcMeshesRange(meshes);
            double size = Math.Max(meshRange.Width, meshRange.Height);
            return new Rect(meshRange.Left, meshRange.Top, size, size);
        }

        /// <summary>
        /// 包围盒中心
        /// </summary>
        public static Vector3 CalcCenter(BoundingBox bounds)
        {
            return Vector3.Lerp(bounds.Min, bounds.Max, 0.5f);
        }
    }
}
