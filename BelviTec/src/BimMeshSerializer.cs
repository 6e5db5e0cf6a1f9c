/*
 * Turns a BIM mesh group into a binary block, and packs each group of a list into its own
 * compressed xz file. GroupToBytes merges the group's meshes into one mesh sorted by material. It
 * keeps per-mesh ranges, bounds and optional block-texture offsets in parallel lists. MeshToBytes
 * then writes positions, normals, split UVs and those lists in a fixed order that a reader must
 * follow. BimMeshXzFileWriter puts a 12-byte header in front of each group's bytes, compresses
 * them into a single-segment XzDataPack, and writes files only after every group has been
 * serialized. SceneNodeInfoToBytes writes node numbers and bounds as a separate block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;
using Ralrarix.ToolLib.Meshes;
using Ralrarix.ToolLib.Storage;
namespace BelviTec
{
    /// <summary>
    /// bim模型几何序列化
    /// </summary>
    class BimMeshSerializer : MeshBinaryWriterHelper
    {
        /// <summary>
        /// position量化精度
        /// </summary>
        const int PositionPrecisionIntScale = 1000;
        /// <summary>
        /// 组转字节数组
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public static byte[] GroupToBytes(BimScene scene, BimMeshGroup group)
        {
            // The outer block is a sequence of int type tags, each followed by its section: tag 0
            // with the group name, then tag 1 with the mesh bytes.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            //0: bim模型渲染信息
            writer.Write((int)0);              //类型
            WriteStringBlock(writer, group.Name);
            //1
            List<int> nos, materialNos, indiceStarts, indiceCounts;
            List<Vector2> colorUvOrgs, texUvOrgs;
            List<Vector3> texUvScales, mins, maxs;
            // The out lists come back with one entry per merged mesh, in sorted order. The three
            // block-texture lists are filled only when the scene uses block textures and otherwise
            // stay empty.
            var mesh = SortAndMergeMeshes(scene, group.Meshes,out nos, out materialNos, out indiceStarts, out indiceCounts, out colorUvOrgs, out texUvOrgs, out texUvScales, out mins, out maxs);
            writer.Write((int)1);              //类型
            // BinaryWriter.Write(byte[]) adds no length prefix, so the mesh section runs to the
            // end of the stream and has to stay the last section.
            writer.Write(MeshToBytes(mesh, nos.ToArray(), materialNos.ToArray(), indiceStarts.ToArray(), indiceCounts.ToArray(), colorUvOrgs.ToArray(), texUvOrgs.ToArray(), texUvScales.ToArray(), mins.ToArray(), maxs.ToArray()));
            //写入数据
            return stream.ToArray();
        }
        /// <summary>
        /// 网格转字节
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        static byte[] MeshToBytes(BimMesh mesh, int[] nos,int [] materialNos,
            int [] indiceStarts,int [] indiceCounts,
            Vector2 []colorUvOrgs ,Vector2 []texUvOrgs,Vector3 []texUvScales,
            Vector3 []mins,Vector3 []maxs)
        {
            // The write order below defines the format: a reader has to read the same sections,
            // with the same scales, in the same order.
            MemoryStream stream = new MemoryStream();
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);
            // Positions, normals and bounds use scale 1000, while UV fractions, block origins and
            // block scales use 512; changing either value changes how the stored integers must be
            // decoded.
            int posStepScale = PositionPrecisionIntScale;
            int uvStepScale = 512;
            //位置
            WriteDupVector3Array(writer, mesh.Positions, posStepScale);
            writer.Write(NormalType);
            //法向
            MeshCompressWriter.WriteVector3ToIntArray(writer, mesh.Normals, PositionPrecisionIntScale);
            //uv
            writer.Write(UvType);
            Vector2[] uvsClampRead;
            int[] intUs;
            int[] intVs;
            // UVs are split into a fractional part, written with scale 512, and integer parts
            // written as two separate int arrays, so only the fraction goes through the 512 scale.
            SplitUvIntPart(mesh.Uvs, out uvsClampRead, out intUs, out intVs);
            MeshCompressWriter.WriteVector2ToIntArray(writer, uvsClampRead, uvStepScale);
            MeshCompressWriter.WriteIntArray(writer, intUs);
            MeshCompressWriter.WriteIntArray(writer, intVs);
            // The next four arrays are parallel, with one entry per merged mesh: mesh number,
            // material number, first vertex and vertex count.
            MeshCompressWriter.WriteIntArray(writer, nos);
            MeshCompressWriter.WriteIntArray(writer, materialNos);
            MeshCompressWriter.WriteIntArray(writer, indiceStarts);
            MeshCompressWriter.WriteIntArray(writer, indiceCounts);
            MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, mins, posStepScale);
            MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, maxs, posStepScale);
            // These three arrays hold no entries unless the scene uses block textures.
            MeshCompressWriter.WriteVector2ToIntArray(writer, colorUvOrgs, uvStepScale);
            MeshCompressWriter.WriteVector2ToIntArray(writer, texUvOrgs, uvStepScale);
            MeshCompressWriter.WriteVector3ToIntArray(writer, texUvScales, uvStepScale);
            //uv变体
            float uvChip = 1.0f / 64;
            // A constant float of 1/64 (0.015625) closes the block.
            writer.Write(uvChip);

            return stream.ToArray();
        }
        /// <summary>
        /// 场景节点信息转字节
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        public static byte[] SceneNodeInfoToBytes(BimScene scene)
        {
            // Layout: int tag 0, then node numbers, mins and maxs as three parallel arrays.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            //0: bim模型渲染信息
            writer.Write((int)0);              //类型
            List<int> nos = new List<int>();
            List<Vector3> mins = new List<Vector3>();
            List<Vector3> maxs = new List<Vector3>();
            for (var i = 0; i < scene.NodeCount;i++)
            {
                var node = scene.GetNode(i);
                // Null nodes are skipped in all three lists together, so index i of each list
                // refers to the same node.
                if (null == node) continue;
                nos.Add(node.No);
                mins.Add(MathFHelper.ToVector3(node.Bounds.Min));
                maxs.Add(MathFHelper.ToVector3(node.Bounds.Max));
            }
            MeshCompressWriter.WriteIntArray(writer, nos.ToArray());
            MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, mins.ToArray(), PositionPrecisionIntScale);
            MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, maxs.ToArray(), PositionPrecisionIntScale);
            //写入数据
            return stream.ToArray();
        }

        /// <summary>
        /// 横向拼接、且排序,
        /// 顺序,按颜色贴图、再按照材质贴图排序
        /// </summary>
        /// <param name="meshes"></param>
        /// <returns></returns>
        static BimMesh SortAndMergeMeshes(BimScene scene,List<BimMesh> meshes, out List<int> nos, out List<int> materialNos,
            out List<int> indiceStarts, out List<int> indiceCounts, 
            out List<Vector2> colorUvOrgs, out List<Vector2> texUvOrgs,
            out List<Vector3> texUvScales,
            out List<Vector3> mins,out List<Vector3> maxs)
        {
            //(0)合并mesh,方便网格优化
            meshes = BimMeshMerge.MergeSameNoSameMaterial(meshes);
            //是否是块贴图
            bool isUseBlockTexture = scene.TextureManager.IsUseBlockTexture;
            //(1)排序,
            IComparer<BimMesh> matComparer = new BimMeshMaterialComparer(scene);
            // Sorting runs after the same-number, same-material merge, so the vertex order of the
            // result follows BimMeshMaterialComparer.
            meshes.Sort(matComparer);
            //(2) 横向拼接
            var meshCount = meshes.Count;

            BimMesh ret = new BimMesh();
            List<Vector3> poses = new List<Vector3>();
            List<Vector3> nors = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();

            nos = new List<int>();
            materialNos = new List<int>();
            indiceStarts = new List<int>();
            indiceCounts = new List<int>();
            colorUvOrgs = new List<Vector2>();
            texUvOrgs = new List<Vector2>();
            texUvScales = new List<Vector3>();
            mins = new List<Vector3>();
            maxs = new List<Vector3>();
            // indiceStart is the running vertex offset of the current mesh inside the concatenated
            // arrays.
            int indiceStart = 0;
            int indiceCount = 0;
            for (int i = 0; i < meshCount; i++)
            {
                var curMesh = meshes[i];
                poses.AddRange(curMesh.Positions);
                nors.AddRange(curMesh.Normals);
                uvs.AddRange(curMesh.Uvs);
                // Bounds are computed per mesh from its own positions, not taken from scene nodes.
                var bds = MathFHelper.CalcBounds(curMesh.Positions);
                Vector3 min = MathFHelper.ToVector3(bds.Min);
                Vector3 max = MathFHelper.ToVector3(bds.Max);
                // The count is the mesh's position count, so ranges are in vertices. For example,
                // meshes with 36 and 24 positions give starts 0 and 36 and counts 36 and 24.
                indiceCount = curMesh.Positions.Length;
                nos.Add(curMesh.No);
                materialNos.Add(curMesh.MaterialNo);
                indiceStarts.Add(indiceStart);
                indiceCounts.Add(indiceCount);
                mins.Add(min);
                maxs.Add(max);
                indiceStart += indiceCount;
                if (isUseBlockTexture)
                {
                    // Each call adds exactly one entry to each block list, keeping those lists
                    // aligned with nos.
                    AppendBlockInfo(scene,curMesh, colorUvOrgs, texUvOrgs, texUvScales);
                }
            }
            // Only positions, normals and UVs go into the merged mesh; numbers and materials live
            // only in the parallel lists.
            ret.Positions = poses.ToArray();
            ret.Normals = nors.ToArray();
            ret.Uvs = uvs.ToArray();
            return ret;
        }
        /// <summary>
        /// 添加块纹理信息
        /// </summary>
        /// <param name="curMesh"></param>
        /// <param name="colorUvOrgs"></param>
        /// <param name="texUvOrgs"></param>
        /// <param name="texUvScales"></param>
        static void AppendBlockInfo(BimScene scene,BimMesh curMesh,List<Vector2> colorUvOrgs, List<Vector2> texUvOrgs, 
            List<Vector3> texUvScales)
        {
            // A missing material still gets zero entries, so the lists stay aligned.
            BimMaterial mat = scene.GetMaterial(curMesh.MaterialNo);
            if (null == mat)
            {
                colorUvOrgs.Add(Vector2.Zero);
                texUvOrgs.Add(Vector2.Zero);
                texUvScales.Add(Vector3.Zero);
                return;
            }
            Vector2 orgUv;
            Vector3 orgScale;
            TextureBlockInfo colorBlockInf = mat.ColorBlockInfo;
            if (null != colorBlockInf)
            {
                // Only the origin of the color block is kept; its scale is not stored.
                CalcOneBlockInfo(colorBlockInf, out orgUv, out orgScale);
                colorUvOrgs.Add(orgUv);
            }
            else
            {
                colorUvOrgs.Add(Vector2.Zero);
            }
            TextureBlockInfo texBlockInfo = mat.TexBlockInfo;
            if (null != texBlockInfo)
            {
                CalcOneBlockInfo(texBlockInfo, out orgUv, out orgScale);
                texUvOrgs.Add(orgUv);
                texUvScales.Add(orgScale);
            }
            else
            {
                texUvOrgs.Add(Vector2.Zero);
                texUvScales.Add(Vector3.Zero);
            }

        }
        /// <summary>
        /// 计算块信息为shader格式
        /// </summary>
        /// <param name="texInfo"></param>
        /// <param name="uvOrg"></param>
        /// <param name="uvScale"></param>
        static void CalcOneBlockInfo(TextureBlockInfo texInfo, out Vector2 uvOrg, out Vector3 uvScale)
        {
            uvOrg = new Vector2(texInfo.XOrg, texInfo.YOrg);
            // Z carries the IsVert flag as 1 or 0, so one Vector3 holds both scales and the flag.
            uvScale = new Vector3(texInfo.XScale, texInfo.YScale, texInfo.IsVert?1:0);
        }

        /// <summary>
        /// 分离uv整数部分,方便浮点压缩重读
        /// </summary>
        /// <param name="uvs"></param>
        /// <param name="clmapedUvs"></param>
        /// <param name="intUs"></param>
        /// <param name="intVs"></param>
        static void SplitUvIntPart(Vector2[] uvs, out Vector2[] clmapedUvs, out int[] intUs, out int[] intVs)
        {
            //初始化
            int count = uvs.Length;
            intUs = new int[count];
            intVs = new int[count];
            clmapedUvs = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                Vector2 uv = uvs[i];
                // A UV beyond ±1024 on either axis is written as zero in all three outputs.
                if (Math.Abs(uv.X) > 1024 || Math.Abs(uv.Y) > 1024)
                {
                    clmapedUvs[i] = new Vector2();
                    intUs[i] = 0;
                    intVs[i] = 0;
                    continue;
                }
                // The int cast truncates toward zero, so the fraction keeps the UV's sign: 2.75
                // gives 2 and 0.75, and -1.25 gives -1 and -0.25. Adding both parts gives back the
                // UV.
                var mapU = (int)uv.X;
                var mapV = (int)uv.Y;
                uv.X -= mapU;
                uv.Y -= mapV;
                clmapedUvs[i] = uv;
                intUs[i] = mapU;
                intVs[i] = mapV;
            }

        }

        /// <summary>
        /// 写入重复点
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="verts"></param>
        /// <param name="stepScale"></param>
        static void WriteDupVector3Array(GeoBinaryWriter writer,Vector3[] verts,int stepScale)
        {
            int count = verts.Length;
            // Below 1024 vertices, positions are written as they are after the PositionType tag;
            // the tag tells which layout follows.
            if (count < 1024)
            {
                writer.Write(PositionType);
                MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, verts, stepScale);
                return;
            }
            Vector3[] srcPoints = verts;
            //1 分离消除重复点及编码重复点
            VertexMapping vertexMapping = MeshLodHelper.PrepareDupVertexMapping(srcPoints, PositionPrecisionIntScale);
            Vector3[] mergedVert;
            GetMergedPoints(srcPoints, vertexMapping, out mergedVert);
            // The DupCompressPositionType tag marks this layout: the unique points, then the
            // NoMapping int array.
            writer.Write(DupCompressPositionType);
            MeshCompressWriter.WriteVector3ToIntArrayWithPrecision(writer, mergedVert, stepScale);
            MeshCompressWriter.WriteIntArray(writer, vertexMapping.NoMapping);

        }

        /// <summary>
        /// Copies srcPoints[VertexNos[i]] into slot i, so the result has one point per entry of
        /// VertexNos, in that order.
        /// </summary>
        static void GetMergedPoints(Vector3[] srcPoints,VertexMapping vertexMapping,out Vector3[] verts)
        {
            //2.取出不重复的点
            //3.存储不重复的点
            Vector3[] points = srcPoints;
            var vertNos = vertexMapping.VertexNos;
            int count = vertNos.Count;
            verts = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                var no = vertNos[i];
                verts[i] = points[no];
            }
        }
    }

    /// <summary>
    /// bim模型批次,都保存在同一个xz包中
    /// 旧版,使用组去除重复的mat,目前不再使用此方式
    /// </summary>
    class BimMeshXzFileWriter : MeshXzFileWriter<BimMesh, BimMeshGroup>
    {
        /// <summary>
        /// 场景
        /// </summary>
        BimScene _scene;
        //构造
        public BimMeshXzFileWriter(BimScene scene)
        {
            _scene = scene;
        }

        /// <summary>
        /// 写入组到目录中
        /// </summary>
        /// <param name="meshGroup"></param>
        /// <param name="dir"></param>
        public override void WriteMeshGroupArray(string destDir, List<BimMeshGroup> groups)
        {
            // All groups are serialized before the directory is created or any file is written.
            // Any exception is passed on to the caller.
            try
            {
                //要写入的字节及对应的组名
                List<byte[]> meshGroupBytesList = new List<byte[]>();
                // The two lists are parallel: the bytes and the group name of one group share an
                // index.
                List<string> groupNameList = new List<string>();
                for (int i = 0;i<groups.Count;i++)
                {
                    BimMeshGroup group = groups[i];
                    // Each group goes through GroupToBytes, the 12-byte header, compression and
                    // packing inside MeshGroupToXzBytes.
                    byte[] bytes = MeshGroupToXzBytes(group, AddMeshDataPreInfo);
                    // MeshGroupToXzBytes passes a failure on, before any file is written. A null
                    // result would be skipped with its name, which keeps both lists aligned.
                    if (null == bytes) continue;
                    meshGroupBytesList.Add(bytes);
                    groupNameList.Add(group.Name);
                }
                // The directory is normalized and created only after all groups have been
                // serialized.
                destDir = StorageHelper.ToValidDir(destDir);
                StorageHelper.CreateDir(destDir);
                for (int i = 0; i < meshGroupBytesList.Count; i++)
                {
                    // One file is written per serialized group, named from its group name inside
                    // destDir.
                    string xzFileName = GetXzFileName(groupNameList[i], destDir);
                    StorageHelper.WriteFileData(xzFileName, meshGroupBytesList[i],true);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 添加预留字节,用于存放数据类型等,方便以后扩展
        /// 内容共12字节数据,
        /// bit0-bit3:预留4字节
        /// bit4-7:版本号,4字节0
        /// bit8-11:数据类型
        /// </summary>
        /// <param name="groupType"></param>
        /// <param name="meshGroupBytes"></param>
        /// <returns></returns>
        byte[] AddMeshDataPreInfo(int groupType, byte[] meshGroupBytes)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Three ints (12 bytes) come before the payload, with groupType last.
            bw.Write((int)0x00000100);
            bw.Write((int)0x00000000);
            bw.Write((int)groupType);
            bw.Write(meshGroupBytes);
            return StorageHelper.StreamToBytes(ms);
        }
        /// <summary>
        /// 网格组转xz字节
        /// </summary>
        /// <param name="meshGroup"></param>
        /// <returns></returns>
        byte[] MeshGroupToXzBytes(BimMeshGroup group, DeleateAddMeshDataPreInfo addMeshDataPreInfoFunc)
        {
            try
            {
                // Order matters: the header is added before StorageHelper.Compress, so it ends up
                // inside the compressed data. The compressed bytes then become data segment 0 of a
                // new XzDataPack.
                byte[] rawData = BimMeshSerializer.GroupToBytes(_scene, group);
                rawData = addMeshDataPreInfoFunc((int)group.GetGroupType(), rawData);
                rawData = StorageHelper.Compress(rawData);
                XzDataPack package = new XzDataPack();
                //组只有一个数据段
                package.AddData(rawData, 0);
                //将包转字节,并返回
                return package.ToBytes();
            }
            catch
            {
                throw;
            }
        }



    }


}
