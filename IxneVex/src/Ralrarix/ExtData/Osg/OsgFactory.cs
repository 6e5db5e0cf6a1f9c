/*
 * Creates an empty instance of the managed class that matches an OSG class name, for readers that
 * meet a class name in the stream and must then load that object. The match is exact and
 * case-sensitive. A name not listed here gives null, which OsgPagedLOD treats as the end of its
 * leading object list, so callers must check for it. The returned object holds no data until its
 * Load is called with the reader positioned at that object.
 */
using Ralrarix.ExtData.Osg;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// osg对象工厂，用于生成对象
    /// </summary>
    internal class OsgFactory
    {
        #region 方法

        /// <summary>
        /// 创建一个类型的对象
        /// </summary>
        /// <param name="className">类型名称</param>
        /// <returns>对象</returns>
        public static OsgObject FromClassName(string className)
        {
            switch (className)
            {
                case "osg::Object":
                    return new OsgObject();
                case "osg::Node":
                    return new OsgNode();
                case "osg::Group":
                    return new OsgGroup();
                case "osg::Geode":
                    return new OsgGeode();
                case "osg::Drawable":
                    return new OsgDrawable();
                case "osg::Geometry":
                    return new OsgGeometry();
                case "osg::LOD":
                    return new OsgLOD();
                case "osg::PagedLOD":
                    return new OsgPagedLOD();
                case "osg::StateAttribute":
                    return new OsgStateAttribute();
                case "osg::StateSet":
                    return new OsgStateSet();
                case "osg::Material":
                    return new Osg_Material();
                case "osg::Texture":
                    return new OsgTexture();
                case "osg::Texture2D":
                    return new OsgTexture2D();
                case "osg::TexGen":
                    return new OsgTexGen();
                case "osg::DefaultUserDataContainer":
                    return new OsgDefaultUserDataContainer();
            }
            return null;
        }

        #endregion
    }
}
