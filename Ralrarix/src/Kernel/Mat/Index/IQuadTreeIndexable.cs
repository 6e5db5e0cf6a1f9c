/*
 * Gives the plane bounding rectangle used to place an object in a quadtree index.
 */
using System.Windows;

namespace Ralrarix.Kernel.Mat.Index
{
    /// <summary>
    /// 可放入四叉树索引的对象
    /// </summary>
    public interface IQuadTreeIndexable
    {
        Rect Bounds { get; }
    }
}
