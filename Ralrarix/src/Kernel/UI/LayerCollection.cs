/*
 * Base class for named lists of layers, adding a visibility flag and an animation check that runs
 * across the layers.
 */
namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 层集合
    /// </summary>
    public abstract class LayerCollection<TObject> : NameObjectList<TObject> where TObject : Layer
    {
        #region 共有变量

        /// <summary>
        /// 层集是否可见
        /// </summary>
        public bool IsVisible = true;
        #endregion

        #region 构造/析构方法

        protected LayerCollection()
        {

        }
        #endregion

        #region 公共方法

        public virtual bool HasAnimation()
        {
            for (var i = 0; i < Count; i++)
            {
                var layer = (Layer)this[i];
                // Only non-null, visible layers are asked, and the first one reporting animation
                // ends the scan. The collection's own IsVisible flag is not consulted here.
                if (layer != null && layer.IsVisible && layer.HasAnimation())
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
