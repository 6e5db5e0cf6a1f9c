using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 一个地图层对象, 用于集成保存各种地图虚拟对象
    /// </summary>
    public abstract class Layer : NameObject
    {
        #region 公共变量

        /// <summary>
        /// 层是否可选
        /// </summary>
        public bool IsSelectable;

        /// <summary>
        /// 层是否可编辑
        /// </summary>
        public bool IsEditable;

		public bool IsForceObjectVisible;

        /// <summary>
        /// 是否不向Ori序列化存储
        /// </summary>
        public bool IsCacheDrawingMode;

        public bool IsAnnoCacheDrawingMode;

        public bool IsBackground;

        /// <summary>
        /// 是否可持久化
        /// </summary>
        public bool IsPersistable;

        /// <summary>
        /// 层是否可见
        /// </summary>
        public bool IsVisible = true;        // 标识图层是否可见
        /// <summary>
        /// Layer and annotation visibility are separate flags, and both default to on.
        /// </summary>
        public bool IsAnnoVisible = true;

        /// <summary>
        /// 层的透明度
        /// </summary>
        public float Alpha = 1;

        /// <summary>
        /// 层中图形的默认颜色
        /// </summary>
        public Color FontColor = Colors.White;
        #endregion

        #region 构造/析构方法

        /// <summary>
        /// Protected, so only subclasses construct layers.
        /// </summary>
        protected Layer()
        {
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// Base layers report no animation; LayerCollection.HasAnimation asks only visible layers.
        /// </summary>
        public virtual bool HasAnimation()
        {
            return false;
        }
        #endregion
    }
}
