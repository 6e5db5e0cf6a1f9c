/*
 * Loads a TileMeshGroup from a file through OsgMeshNativeReader. A null group adds the file name
 * to the static ErrorNames list, which grows across calls. An exception is logged instead and also
 * returns null, without adding to ErrorNames.
 */
using System.Collections.Generic;

using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    class OsgMeshSource
    {
        /// <summary>
        /// 解析的错误文件名列表
        /// </summary>
        public static List<string> ErrorNames = new List<string>();

        public static TileMeshGroup FromFile( string fileName)
        {
            try
            {
                OsgMeshNativeReader converter = new OsgMeshNativeReader();
                var meshGroup = converter.ReadFile(fileName);

                //none mesh files exists
                if (meshGroup == null)
                {
                    ErrorNames.Add(fileName);
                }
                return meshGroup;
            }
            catch
            {
                OsgTopBuilder._LogHelper.AppendLine("OsgMeshSource.FromFile: " + fileName);
                return null;
            }
        }
    }
}
