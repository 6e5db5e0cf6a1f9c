/*
 * Reads a material's front and back ambient, diffuse, specular and emission colours, and its front
 * and back shininess. Load only delegates to OsgObject.Load, which calls ReadAttributes when the
 * object's id is new.
 */
using Ralrarix.Kernel;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg材质：对应osg::Material
    /// </summary>
    internal class Osg_Material : OsgStateAttribute
    {
        #region 属性

        /// <summary>
        /// 正面环境色
        /// </summary>
        public ColorF AmbientFront;

        /// <summary>
        /// 反面环境色
        /// </summary>
        public ColorF AmbientBack;

        /// <summary>
        /// 正面扩散色
        /// </summary>
        public ColorF DiffuseFront;

        /// <summary>
        /// 反面扩散色
        /// </summary>
        public ColorF DiffuseBack;

        /// <summary>
        /// 正面高光色
        /// </summary>
        public ColorF SpecularFront;

        /// <summary>
        /// 反面高光色
        /// </summary>
        public ColorF SpecularBack;

        /// <summary>
        /// 正面辐射色
        /// </summary>
        public ColorF EmissionFront;

        /// <summary>
        /// 反面辐射色
        /// </summary>
        public ColorF EmissionBack;

        /// <summary>
        /// 正面光亮度
        /// </summary>
        public float ShininessFront;

        /// <summary>
        /// 反面光亮度
        /// </summary>
        public float ShininessBack;

        #endregion

        #region 方法

        public override void Load(OsgBinaryReader reader)
        {
            base.Load(reader);
        }

        protected override void ReadAttributes(OsgBinaryReader reader)
        {
            // Seven bytes are skipped first. After that, each group starts with two skipped bytes
            // and holds a front value followed by a back value. Reordering any of these reads
            // shifts every later field.
            reader.ReadBytes(7);
            reader.ReadBytes(2);
            AmbientFront = reader.ReadColor();
            AmbientBack = reader.ReadColor();
            reader.ReadBytes(2);
            DiffuseFront = reader.ReadColor();
            DiffuseBack = reader.ReadColor();
            reader.ReadBytes(2);
            SpecularFront = reader.ReadColor();
            SpecularBack = reader.ReadColor();
            reader.ReadBytes(2);
            EmissionFront = reader.ReadColor();
            EmissionBack = reader.ReadColor();
            reader.ReadBytes(2);
            ShininessFront = reader.ReadFloat();
            ShininessBack = reader.ReadFloat();
        }

        #endregion
    }
}
