/*
 * Parses an OSG binary file in managed code and turns its geometry into a TileMeshGroup. ReadFile
 * skips the file header, lets OsgBinaryReader build the object tree, then walks the tree by type.
 * The root can be a PagedLOD, a Geode, or a Group whose children are Geodes or PagedLODs.
 * ExtractOneMeshFromGeometry turns each Geode's drawables into TileMesh objects, and for a
 * PagedLOD the first mesh also gets the LOD centre, radius and range data. Any exception during
 * reading or conversion makes ReadFile return null instead of a partial group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.ExtData.Osg;
using Ralrarix.ToolLib;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using IxneVex.Tile;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Osg模型数据读取器
    /// </summary>
    internal class OsgMeshReader
    {
        #region 方法

        public IxneVex.Tile.TileMeshGroup ReadFile(string fileName)
        {
            try
            {
                var fileReader = StorageHelper.OpenFileBinaryReader(fileName);
                if (fileReader == null)
                {
                    return null;
                }

                var reader = new OsgBinaryReader(fileReader);
                // Five Int32 values and one header string are read and discarded, so the stream is
                // positioned at the root object.
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadInt32();
                reader.ReadString();
                // CurrentId starts at 0 so that any object with a positive id is loaded in full,
                // because OsgObject.Load reads an object's body only when its id exceeds
                // CurrentId.
                reader.CurrentId = 0;
                var obj = reader.ReadObject();
                fileReader.Close();
                if (obj == null)
                {
                    return null;
                }

                var meshGroup = new IxneVex.Tile.TileMeshGroup();

                // OsgPagedLOD and OsgGeode both derive from OsgGroup, so the more specific types
                // must be tested first; moving the OsgGroup branch up would send them into the
                // group loop.
                if (obj is OsgPagedLOD)
                {
                    var pageLod = obj as OsgPagedLOD;
                    if (pageLod != null)
                    {
                        meshGroup.Name = pageLod.Name;

                        AddOsgPageLOD(meshGroup, pageLod);
                    }
                }
                else if (obj is OsgGeode)
                {
                    AddOsgGeode(meshGroup, obj);
                }
                else if (obj is OsgGroup)
                {
                    var group = obj as OsgGroup;

                    meshGroup.Name = group.Name;

                    // A group without children yields null rather than an empty group.
                    if (group.Children == null)
                    {
                        return null;
                    }

                    // Children that are neither a Geode nor a PagedLOD fail the as-cast and are
                    // skipped.
                    for (var n = 0; n < group.Children.Count; n++)
                    {
                        var children = group.Children[n];
                        if (children is OsgGeode)//2003的OSGB
                        {
                            AddOsgGeode(meshGroup, children);
                        }
                        else//2010的OSGB
                        {
                            var pageLod = group.Children[n] as OsgPagedLOD;
                            if (pageLod != null)
                            {
                                AddOsgPageLOD(meshGroup, pageLod);
                            }
                        }
                    }
                }

                // Whatever name came from the root node, the returned group is always named after
                // the file.
                meshGroup.Name = Path.GetFileName(fileName);

                meshGroup.AdjustMeshOrder();

                return meshGroup;
            }
            catch (Exception)
            {
                // Any exception from reading, casting or indexing during the walk ends in null.
                return null;
            }
        }

        private void AddOsgGeode(IxneVex.Tile.TileMeshGroup meshGroup, OsgObject obj)
        {
            var geode    = obj as OsgGeode;
            var geodeMesh = ExtractMeshesFromGeode(geode);
            meshGroup.Meshes.AddRange(geodeMesh);
        }

        private void AddOsgPageLOD(IxneVex.Tile.TileMeshGroup meshGroup, OsgPagedLOD pageLod)
        {
            if (pageLod == null)
            {
                return;
            }

            // Only the first child is used, and only as a Geode. If that child is not a Geode,
            // ExtractMeshesFromGeode gets null and returns an empty list, so nothing is added.
            var geode = pageLod.Children[0] as OsgGeode;
            var geodeMesh = ExtractMeshesFromGeode(geode);
            if (geodeMesh.Count <= 0)
            {
                return;
            }

            // LOD data goes onto the first mesh only; the geode's other meshes are added without
            // it.
            var firstMesh = geodeMesh[0];
            firstMesh.Center     = pageLod.UserCenter;
            OsgMeshAdjust.AdjsutCenter(ref firstMesh.Center);

            firstMesh.Radius     = (float)pageLod.Radius;
            if (pageLod.RangeList != null)
            {
                firstMesh.RangeList = pageLod.RangeList.ToArray();
            }
            if (pageLod.RangeDataList != null)
            {
                // Null and empty entries are removed from the range data, and the rest keep their
                // order.
                firstMesh.RangeDataList = OsgHelper.FilterEmptyString(pageLod.RangeDataList).ToArray();
            }

            meshGroup.Meshes.AddRange(geodeMesh);
        }

        private List<IxneVex.Tile.TileMesh> ExtractMeshesFromGeode(OsgGeode geode)
        {
            var meshes = new List<IxneVex.Tile.TileMesh>();

            if (geode == null)
            {
                return meshes;
            }

            // The foreach casts every drawable to OsgGeometry, and meshes rejected by
            // ExtractOneMeshFromGeometry are dropped.
            foreach (OsgGeometry geometry in geode.Drawables)
            {
                var oneMesh = ExtractOneMeshFromGeometry(geometry);
                if (oneMesh != null)
                {
                    meshes.Add(oneMesh);
                }
            }

            return meshes;
        }

        /// <summary>
        /// 从几何中提取一个网格模型
        /// </summary>
        /// <param name="geometry">几何对象</param>
        /// <returns>网格模型</returns>
        private IxneVex.Tile.TileMesh ExtractOneMeshFromGeometry(OsgGeometry geometry)
        {
            var mesh = new IxneVex.Tile.TileMesh();

            var tempLst = new List<Triangle3>();
            for (var n = 0; n < geometry.PrimitiveSetList.Count; n++)
            {
                var trs = geometry.PrimitiveSetList[n];
                // Each primitive set is taken as a flat triangle list: Count/3 triangles in stored
                // order, ignoring a trailing one or two indices, so 8 indices give 2 triangles.
                // Unlike the native reader, this path keeps the winding as stored.
                var k   = trs.Count / 3;
                var h   = 0;
                var g   = 0;
                while (h < k)
                {
                    var tri = new Triangle3();
                    tri.V0  = trs[g];
                    tri.V1  = trs[g + 1];
                    tri.V2  = trs[g + 2];

                    tempLst.Add(tri);

                    h++;
                    g = g + 3;
                }
            }
            mesh.Triangles = tempLst.ToArray();

            // Positions and UVs are taken only when both arrays were read; OsgGeometry leaves them
            // null when the geometry had no primitive sets.
            if (geometry.Vertexes != null && geometry.TextureCoords != null)
            {
                mesh.Positions = geometry.Vertexes.ToArray();
                mesh.Uvs       = geometry.TextureCoords.ToArray();
            }
            else
            {
                mesh.Positions = new List<Vector3>().ToArray();
                mesh.Uvs       = new List<Vector2>().ToArray();
            }

            // The texture comes from the first attribute of the first inner list, which must be an
            // OsgTexture2D with an Image. Its image bytes and file name are stored on the mesh.
            if (geometry.StateSet.TextureAttributeList != null)
            {
                var tx2d = geometry.StateSet.TextureAttributeList[0][0] as OsgTexture2D;
                mesh.TextureData     = tx2d.Image.Data;
                mesh.TextureFileName = tx2d.Image.FileName;
            }

            OsgMeshAdjust.VerifyMeshData(mesh);

            //竟然存在一些无效的网格数据，会导致osgB2S的CheckAndProcessOSGVertex函数执行报错
            if (mesh.Positions.Length == 0)
            {
                return null;
            }

            return mesh;
        }

        #endregion
    }
}
