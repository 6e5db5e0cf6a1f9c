/*
 * Writes meshes as .dsx4 items, either as a standalone file or packed into an .xz archive through
 * XzFileWriter. WriteToDsxBytes builds each item: the DsxMeshSerializer geometry block, then the
 * submesh count and ranges, then materials, then the bounding boxes of the whole mesh and of each
 * submesh. The file and archive methods differ only in where those bytes go and how the item is
 * named. WriteIntArray is a separate delta encoder for int lists.
 */
using System;
using System.Collections.Generic;
using Ralrarix.ToolLib.Mat;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Storage;
 
using System.IO;
using MathUtil = System.Math;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.ToolLib.Mesh
{
    class MeshDataWriter
    {
        /// <summary>
        /// Example: "tower" gives "tower.dsx4"; LOD callers pass "tower_lod_2" and get
        /// "tower_lod_2.dsx4".
        /// </summary>
        private static string GetDsxItemName(string objectName)
        {
            return objectName + ".dsx4";
        }

        //保存为结构体
        public static bool WriteToDsxFile(string destDir, MeshDataCommon mesh)
        {
            // Uses the mesh's own name and material list.
            return WriteToDsxFile(destDir, mesh.Name, mesh, mesh.Materials);
        }

        public static bool WriteToDsxFile(string destDir, string objectName, MeshDataCommon mesh, List<MeshMaterialDefine> materials)
        {
            string dsxFile = GetDsxItemName(objectName);

            byte[] dsxBytes = WriteToDsxBytes(mesh, materials);

            // destDir is joined to the file name with no separator, so it must already end in one,
            // unlike the .xz methods, which insert a backslash.
            BinaryWriter writer = StorageHelper.OpenFileBinaryWriter(destDir + dsxFile);
            if (writer != null && dsxBytes != null)
            {
                writer.Write(dsxBytes);
                writer.Flush();
                StorageHelper.CloseBinaryWriter(writer);
            }
            // Returns false when the writer could not be opened.
            return writer != null;
        }

        public static bool WriteToXzFile(string destDir, string objectName, MeshDataCommon mesh, List<MeshMaterialDefine> materials)
        {
            string itemName = GetDsxItemName(objectName);
            return WriteToLodXzFileDirect(destDir, objectName, itemName, mesh, materials);
        }

        public static bool WriteToLodXzFile(string destDir, string objectName, MeshDataCommon mesh, List<MeshMaterialDefine> materials, int lod)
        {
            string itemName = GetDsxItemName(objectName + "_lod_" + lod.ToString());
            return WriteToLodXzFileDirect(destDir, objectName, itemName, mesh, materials);
        }

        private static bool WriteToLodXzFileDirect(string destDir, string objectName, string itemName, MeshDataCommon mesh, List<MeshMaterialDefine> materials)
        {
            byte[] dsxBytes = WriteToDsxBytes(mesh, materials);

            // The archive is named after objectName while the item name can carry a LOD suffix,
            // e.g. objectName "tower" with lod 2 gives item "tower_lod_2.dsx4" in
            // "<destDir>\tower.xz".
            string xzFile = destDir + "\\" + objectName + ".xz";
            if (dsxBytes != null)
            {
                XzFileWriter xzWriter = new XzFileWriter();
                xzWriter.WriteItem(itemName, dsxBytes);

                xzWriter.CommitToFile(xzFile);
            }

            return true;
        }

        public static bool WriteGroupToLodXzFile(string destDir, string objectName, List<MeshDataCommon> meshes, int lod)
        {
            // Groups of zero or one mesh return false and write nothing; each mesh in a larger
            // group becomes its own item named from mesh.Name, all in one archive.
            if (meshes.Count <= 1)
                return false;

            string xzFile = destDir + "\\" + objectName + ".xz";

            XzFileWriter xzWriter = new XzFileWriter();

            for (int i = 0; i < meshes.Count; i++)
            {
                MeshDataCommon mesh = meshes[i];

                string itemName = GetDsxItemName(mesh.Name + "_lod_" + lod.ToString());

                byte[] dsxBytes = WriteToDsxBytes(mesh, mesh.Materials);

                if (dsxBytes != null)
                {
                    xzWriter.WriteItem(itemName, dsxBytes);
                }

            }

            xzWriter.CommitToFile(xzFile);


            return true;
        }

        private static byte[] WriteToDsxBytes(MeshDataCommon mesh, List<MeshMaterialDefine> materials = null)
        {
            MemoryStream stream = new MemoryStream();
            
            BinaryWriter writer = new BinaryWriter(stream);
            if (writer != null)
            {
                // Normals are computed on the caller's mesh when absent, so the mesh passed in is
                // changed before it is serialized.
                if (mesh.Normals == null || mesh.Normals.Count <= 0)
                {
                    mesh.CalculateNormal();
                }


                // The geometry block is copied in with no length of its own, so the submesh
                // section starts right after the normals.
                byte[] meshData = DsxMeshSerializer.MeshToBytes(mesh);
                writer.Write(meshData);

                // 写入submesh数量
                writer.Write(mesh.SubMeshes.Count);

                // 写入submesh
                for (int i = 0; i < mesh.SubMeshes.Count; i++)
                {
                    // Each submesh record is its material name block, its first triangle index,
                    // then its triangle count.
                    SubMeshDefine sub = mesh.SubMeshes[i];

                    // write material
                    MeshBinaryWriterHelper.WriteStringBlock(writer, sub.MaterialName);

                    // write start tri index and tri count
                    writer.Write(sub.StartTriIndex);
                    writer.Write(sub.TriCount);
                }

                // write material
                MeshBinaryWriterHelper.WriteMaterial(writer, materials);


                // 写入包围盒：总范围，submesh1，submesh2...
                BoundingBox range = mesh.CalcRange();
                // The overall box comes first, then the submesh boxes in the list's order, each
                // written as min x, y, z then max x, y, z.
                List<BoundingBox> subRanges = mesh.CalculateSubMeshRange();
                WriteBoundingBox(writer, range);
                foreach (BoundingBox subRange in subRanges)
                {
                    WriteBoundingBox(writer, subRange);
                }

                writer.Flush();
                // MemoryStream.ToArray still returns the written bytes after the stream is closed,
                // so closing the writer before ToArray does not lose data.
                StorageHelper.CloseBinaryWriter(writer);
            }

            return stream.ToArray();
        }

        private static void WriteBoundingBox(BinaryWriter writer, BoundingBox bounds)
        {
            writer.Write(bounds.Min.X);
            writer.Write(bounds.Min.Y);
            writer.Write(bounds.Min.Z);

            writer.Write(bounds.Max.X);
            writer.Write(bounds.Max.Y);
            writer.Write(bounds.Max.Z);
        }

        /// <summary>
        /// 保存整型数组（差值后保存）
        /// </summary>
        /// <param name="vals"></param>
        public static byte[] WriteIntArray(List<int> vals)
        {
            // Sorting reorders the caller's list in place. Example: [5, 1, 3] becomes [1, 3, 5]
            // and is written as count 3, then 1, 2, 2: the first value raw, each later one as its
            // difference from the previous value, non-negative after sorting unless the
            // subtraction overflows.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            // 先排序
            vals.Sort();

            if (writer != null)
            {
                int cnt = vals.Count;
                writer.Write(cnt);

                for (int i = 0; i < cnt; i++)
                {
                    int val = vals[i];
                    //有前一个值时，写入差值
                    if (i > 0)
                        val = val - vals[i - 1];
                    writer.Write(val);
                }

                writer.Flush();

                StorageHelper.CloseBinaryWriter(writer);
            }

            return stream.ToArray();
        }

    }
}
