/*
 * Helpers for copying and allocating one- and two-level arrays, and for disposing an object while
 * clearing the caller's variable. CloneArray2 relies on CreateArray2 to allocate a rectangular
 * jagged array before copying the source rows into it.
 */
using System;

namespace Ralrarix.Kernel.Helper
{
    public class MemoryHelper
    {
        #region 方法

        /// <summary>
        /// 克隆1维数组
        /// </summary>
        /// <typeparam name="ElemType">数组元素类型</typeparam>
        /// <param name="srcArray">源数组</param>
        /// <returns>克隆后数组</returns>
        public static ElemType[] CloneArray<ElemType>(ElemType[] srcArray)
        {
            // Both null and empty input return null rather than an empty array, so callers must
            // check the result for null.
            if (srcArray == null || 0 == srcArray.Length)
            {
                return null;
            }

            var tmpArray = new ElemType[srcArray.Length];
            Array.Copy(srcArray, tmpArray, srcArray.Length); // 浅拷贝
            return tmpArray;
        }

        /// <summary>
        /// 克隆2维数组
        /// </summary>
        /// <typeparam name="ElemType">数组元素类型</typeparam>
        /// <param name="srcArray">源数组</param>
        /// <returns>克隆后数组</returns>
        public static ElemType[][] CloneArray2<ElemType>(ElemType[][] srcArray)
        {
            if (srcArray == null)
            {
                return null;
            }

            // Every row is allocated with the length of the longest non-null source row.
            var tmpDim2Count = 0;
            // For example, rows of length 2, null and 5 give a 3×5 result. The null row becomes
            // five default values, and the short row is padded with defaults after its two copied
            // elements.
            for (var iii = 0; iii < srcArray.Length; iii++)
            {
                if (srcArray[iii] != null)
                {
                    tmpDim2Count = Math.Max(tmpDim2Count, srcArray[iii].Length);
                }
            }

            // If no row is non-null, or every row is empty, the result is null, matching how
            // CloneArray treats empty input.
            if (tmpDim2Count <= 0)
            {
                return null;
            }


            var resArray = CreateArray2<ElemType>(srcArray.Length, tmpDim2Count);
            for (var iii = 0; iii < srcArray.Length; iii++)
            {
                if (srcArray[iii] != null)
                {
                    Array.Copy(srcArray[iii], resArray[iii], srcArray[iii].Length);
                }
            }

            return resArray;
        }

        /// <summary>
        /// 新建2层数组
        /// </summary>
        /// <typeparam name="ElemType">数组元素类型</typeparam>
        /// <param name="dim1">1层数组大小</param>
        /// <param name="dim2">2层数组大小</param>
        /// <returns>2层数组</returns>
        public static ElemType[][] CreateArray2<ElemType>(int dim1, int dim2)
        {
            // Every inner array is allocated with default elements; a dim1 of zero gives an empty
            // outer array.
            var arrayRes = new ElemType[dim1][];
            for (var iii = 0; iii < dim1; iii++)
            {
                arrayRes[iii] = new ElemType[dim2];
            }
            return arrayRes;
        }

        /// <summary>
        /// 新建定长数组, 数组元素为类对象
        /// </summary>
        /// <typeparam name="ElemType">数组元素类型</typeparam>
        /// <param name="size">数组大小</param>
        /// <returns>新建的数组</returns>
        public static ElemType[] CreateArray<ElemType>(int size)
        {
            var elemType = typeof(ElemType);
            var arrayRes = new ElemType[size];
            try
            {
                // Only reference types get instances, made through their parameterless
                // constructor; value-type arrays keep their default elements. If a constructor
                // throws, the exception is swallowed and the loop stops, so that slot and every
                // later slot stay null.
                if (elemType.IsClass)
                {
                    for (var iii = 0; iii < size; iii++)
                    {
                        arrayRes[iii] = (ElemType)Activator.CreateInstance(elemType);
                    }
                }
            }
            catch (Exception)
            {
            }

            return arrayRes;
        }

        public static void FreeDispose<T>(ref T toFreeObject)
        {
            // A non-null value is cast straight to IDisposable, so T must implement it. Assigning
            // default afterwards clears the caller's variable through ref, so a repeated call on
            // the same variable does nothing.
            if (toFreeObject != null)
            {
                ((IDisposable) toFreeObject).Dispose();
            }

            toFreeObject = default(T);
        }
        #endregion
    }
}
