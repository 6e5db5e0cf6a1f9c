using System.Windows;

namespace Ralrarix.GeoData.Storage.RTree
{
    /// <summary>
    /// A branch of an node. Represents a Child that can be contained with Rect.
    /// </summary>
    public struct Branch
    {
        /// <summary>
        /// The bounds of this branch.
        /// </summary>
        public Rect Rect;
        /// <summary>
        /// The child this branch points to.
        /// </summary>
        public int Child;
    }
}
