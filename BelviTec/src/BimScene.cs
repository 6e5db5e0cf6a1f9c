/*
 * Holds the scene being built: nodes and meshes numbered by their list index, deduplicated
 * materials, and the texture and mesh writers that share this scene. Nodes come from AddNode,
 * which turns BimMeshData into BimMeshes and registers their materials through three lookup tables
 * (by name, by texture file, and by colour for untextured materials), or from ImportNode, which
 * copies from another scene. Later passes assign per-material colours, wrap modes and texture
 * blocks by material number, and FixNoMaterial gives a default material to meshes without one. The
 * first node allocated becomes the root.
 */
using Ralrarix.ToolLib.Mat;
using System.Collections.Generic;

namespace BelviTec
{
    /// <summary>
    /// Bim场景数据
    /// </summary>
    class BimScene
    {
        /// <summary>
        /// Created in the constructor with this scene, like the texture manager and writer, so each
        /// of them sees the same scene.
        /// </summary>
        public readonly BimMeshXzFileWriter XzWriter;

        public List<MaterialGroup> MaterialGroups = new List<MaterialGroup>();

        private List<BimSceneNode> _nodes = new List<BimSceneNode>();
        private List<BimMesh> _meshes = new List<BimMesh>();
        private BimSceneNode _rootNode;

        public BimScene(string rootNodeName="")
        {
            _textureManager = new BimTextureManager(this);
            _textureWriter = new BimTextureWriter(this);
            XzWriter = new BimMeshXzFileWriter(this);
            // With an empty name no root exists until the first AddNode or ImportNode call.
            if (!string.IsNullOrEmpty(rootNodeName))
            {
                AllocRootNode(rootNodeName);
            }
        }

        public BimSceneNode RootNode
        {
            get
            {
                return _rootNode;
            }
        } // End of RootNode;

        public int NodeCount
        {
            get
            {
                return _nodes.Count;
            }
        } // End of NodeCount;

        /// <summary>
        /// Node ids are list indices because AllocNode numbers each node with the current count.
        /// </summary>
        public BimSceneNode GetNode(int id)
        {
            return _nodes[id];
        } // End of GetNode; 

        public List<BimSceneNode> EnumNodes()
        {
            List<BimSceneNode> list = new List<BimSceneNode>();
            for (int a = 0; a < NodeCount;a++)
            {
                list.Add(GetNode(a));
            }
            return list;
        }

        /// <summary>
        /// Numbers the node with the current count before adding it, so node No always equals its
        /// position; the first node ever allocated becomes the root.
        /// </summary>
        private BimSceneNode AllocNode(string name, int nodeType)
        {
            BimSceneNode node = new BimSceneNode(_nodes.Count, name, nodeType);
            _nodes.Add(node);
            if (_rootNode == null)
            {
                _rootNode = node;
            }
            return node;
        }

        /// <summary>
        /// Returns a copy, so callers can reorder it (for example with BimMeshMaterialComparer)
        /// without changing the scene's list.
        /// </summary>
        public List<BimMesh> EnumMeshes()
        {
            return new List<BimMesh>(_meshes);
        }

        private void AllocRootNode(string nodeName)
        {
            // Node type 1 marks a plain node; with no parent and no meshes, this only allocates
            // it, and AllocNode makes it the root.
            AddNode(null, nodeName, 1, null);
        }

        /// <summary>
        /// 向场景添加结点
        /// </summary>
        /// <param name="fatherNode"></param>
        /// <param name="nodeName">结点的名字</param>
        /// <param name="nodeType">1为Node，2为mesh</param>
        /// <param name="meshDatas">结点中Mesh数据</param>
        public BimSceneNode AddNode(BimSceneNode fatherNode, string nodeName, int nodeType, List<BimMeshData> meshDatas = null)
        {
            // The node is numbered and registered before its meshes are built, so each mesh can
            // record node.No.
            BimSceneNode node = AllocNode(nodeName, nodeType);
            if (fatherNode != null)
            {
                fatherNode.Subs.Add(node);
            }
            BimMeshGroup meshGroup = null;
            // A node with a null or empty mesh list gets no mesh group and keeps null Bounds until
            // PrepareBounds.
            if (meshDatas != null && meshDatas.Count>0)
            {
                meshGroup = new BimMeshGroup();
                meshGroup.Name = nodeName;
                //向结点中添加Mesh
                var bimMeshes = MeshDataToMeshes(node.No, meshDatas);
                meshGroup.Meshes.AddRange(bimMeshes);
                node.SetMeshGroup(meshGroup);
                // The same BimMesh objects go into both the node's group and the scene-wide list,
                // so later changes such as FixNoMaterial show up in both.
                _meshes.AddRange(bimMeshes);
            }
            return node;
        } // End of AddNode;

        /// <summary>
        /// Returns null without allocating anything when the source node has no mesh group, so
        /// child nodes are not copied here.
        /// </summary>
        public BimSceneNode ImportNode(BimSceneNode fatherNode, BimScene srcScene, BimSceneNode srcNode)
        {
            BimMeshGroup srcMeshGroup = srcNode.GetMeshGroup();
            if (srcMeshGroup == null) return null;

            string nodeName = srcNode.Name;
            int nodeType = srcNode.Type;
            BimSceneNode node = AllocNode(nodeName, nodeType);
            if (fatherNode != null)
            {
                fatherNode.Subs.Add(node);
            }
            BimMeshGroup meshGroup = null;
            int nodeNo = node.No;
            List<BimMesh> meshes = srcMeshGroup.Meshes;
            if (meshes.Count > 0)
            {
                meshGroup = new BimMeshGroup();
                meshGroup.Name = nodeName;
                //向结点中添加Mesh
                List<BimMesh> destMeshes = new List<BimMesh>();
                for (int a = 0; a < meshes.Count; a++)
                {
                    BimMesh srcMesh = meshes[a];
                    int destMaterialNo = -1;
                    // Material numbers belong to their own scene, so the source material is looked
                    // up in srcScene and re-created here to get a local number.
                    var mat = srcScene.GetMaterial(srcMesh.MaterialNo);
                    if (mat!=null)
                    {
                        // Uses AllocMaterial directly, bypassing the lookup tables, so each source
                        // mesh with a material appends its own new entry even when several share
                        // one source material.
                        var destMat = AllocMaterial(mat);
                        if (destMat != null)
                        {
                            destMaterialNo = destMat.No;
                        }
                    }
                    var destMesh = new BimMesh(nodeNo, destMaterialNo);
                    // The new mesh carries this node's number and the local material number, with
                    // geometry copied from the source mesh.
                    destMesh.CopyDataFrom(srcMesh);
                    destMeshes.Add(destMesh);
                }
                meshGroup.Meshes.AddRange(destMeshes);
                node.SetMeshGroup(meshGroup);
                _meshes.AddRange(destMeshes);
            }
            return node;
        }

        /// <summary>
        /// The arrays are assigned, not copied, so the mesh shares them with the BimMeshData.
        /// Material data that matches an existing material by name, texture or colour reuses that
        /// material's number.
        /// </summary>
        private List<BimMesh> MeshDataToMeshes(int nodeNo, List<BimMeshData> meshDatas)
        {
            List<BimMesh> meshes = new List<BimMesh>();
            for (int a = 0; a < meshDatas.Count; a++)
            {
                BimMeshData item = meshDatas[a];
                int materialNo = -1;
                if (item.MaterialData != null)
                {
                    materialNo = AddOneMaterial(item.MaterialData);
                }
                BimMesh mesh = new BimMesh(nodeNo, materialNo);
                mesh.Positions = item.Positions;
                mesh.Normals = item.Normals;
                mesh.Uvs = item.Uvs;
                mesh.Triangles = item.Triangles;
                meshes.Add(mesh);
            }
            return meshes;
        }

        /// <summary>
        /// Returns the live list rather than a copy; its order equals material numbers, which
        /// BimJsonScene relies on.
        /// </summary>
        public List<BimMaterial> EnumMaterials()
        {
            return _materials;
        }

        public List<string> EnumMaterialNames()
        {
            List<string> names = new List<string>();
            for (int a = 0; a < _materials.Count;a++)
            {
                names.Add(_materials[a].Name);
            }
            return names;
        }

        /// <summary>
        /// Negative numbers (meaning no material) give null; any other value is used directly as an
        /// index into the material list.
        /// </summary>
        public BimMaterial GetMaterial(int materialNo)
        {
            if (materialNo < 0) return null;
            return _materials[materialNo];
        }

        /// <summary>
        /// Collects the numbers of materials that have a source texture file.
        /// </summary>
        public List<int> GetAllTextureNos()
        {
            List<int> list = new List<int>();
            foreach (var item in _materials)
            {
                if (!string.IsNullOrEmpty(item.TextureFile)) list.Add(item.No);
            }
            return list;
        }

        private Dictionary<string, BimMaterial> _hashTextureToMaterials = new Dictionary<string, BimMaterial>();
        private Dictionary<string, BimMaterial> _hashDiffuseToMaterials = new Dictionary<string, BimMaterial>();
        private Dictionary<string, BimMaterial> _hashName2Materials = new Dictionary<string, BimMaterial>();
        private List<BimMaterial> _materials = new List<BimMaterial>();

        /// <summary>
        /// Numbers the material with the current count before adding it, so No always equals its
        /// index.
        /// </summary>
        private BimMaterial AllocMaterial(BimMaterialData materialData)
        {
            BimMaterial material = new BimMaterial(_materials.Count, materialData);
            _materials.Add(material);
            return material;  
        }

        /// <summary>
        /// Three lookups in order: by name, then by trimmed lower-case texture path, then by colour
        /// key only when there is no texture. For example, two untextured materials with different
        /// names but diffuse {1,0,0} at opacity 1 both map to "255_0_0_255" and share one number. A
        /// new material is registered under each non-empty key, and since each lookup just failed,
        /// none of the Add calls can hit an existing key.
        /// </summary>
        private int AddOneMaterial(BimMaterialData materialData)
        {
            //1.材质名是否存在于材质Hash中存在，如果存在，直接返回
            string name = materialData.Name;
            var material = FindMaterialInHash(name, _hashName2Materials);
            if (material!=null) return material.No;

            //2.纹理文件不存在于材质Hash中存在，如果存在，直接返回
            string textureFileName = GetTextureFileNameForHash(materialData);
            material = FindMaterialInHash(textureFileName, _hashTextureToMaterials);
            if (material != null) return material.No;

            //3.材质(取不带纹理的材质)存在，直接返回
            string colorName = "";
            // Textured materials skip the colour lookup and never get a colour key, so colourKey
            // stays empty for them.
            if (string.IsNullOrEmpty(textureFileName))
            {
                colorName = BimMaterial.ToColorName(materialData.Diffuse, materialData.Opacity);
                material = FindMaterialInHash(colorName, _hashDiffuseToMaterials);
                if (material != null) return material.No;
            }

            //生成新材质，添加到材质缓存和三个HASH表
            material = AllocMaterial(materialData);
            if (!string.IsNullOrEmpty(name))
            {
                _hashName2Materials.Add(name, material);
            }
            if (!string.IsNullOrEmpty(textureFileName))
            {
                _hashTextureToMaterials.Add(textureFileName, material);
            }

            if (!string.IsNullOrEmpty(colorName))
            {
                _hashDiffuseToMaterials.Add(colorName, material);
            }

            return material.No;
        }

        /// <summary>
        /// Empty or null keys never match, so nameless or untextured materials cannot all merge
        /// under an empty key.
        /// </summary>
        private static BimMaterial FindMaterialInHash(string textureName, Dictionary<string, BimMaterial> hashMaterials)
        {
            if (!string.IsNullOrEmpty(textureName) && hashMaterials.ContainsKey(textureName))
            {
                return hashMaterials[textureName];
            }
            return null;
        }

        /// <summary>
        /// Trims and lower-cases the path so that, for example, " Wall.JPG" and "wall.jpg" map to
        /// one material.
        /// </summary>
        private string GetTextureFileNameForHash(BimMaterialData materialData)
        {
            string textureFileName = materialData.TextureFile;
            if (string.IsNullOrEmpty(textureFileName)) return "";
            textureFileName = textureFileName.Trim().ToLower();
            return textureFileName;
        }

        private BimTextureManager _textureManager;
        private BimTextureWriter _textureWriter;

        public BimTextureManager TextureManager
        {
            get
            {
                return _textureManager;
            }
        } // End of TextureManager;

        public BimTextureWriter TextureWriter
        {
            get
            {
                return _textureWriter;
            }
        } // End of TextureWriter;

        /// <summary>
        /// TexutreNo is used as a material number, and that material's diffuse is replaced by the
        /// unit's image colour; negative numbers are skipped.
        /// </summary>
        public void SetTextureColor(List<TextureDataUnit> units)
        {
            for (int a = 0; a < units.Count; a++)
            {
                int matNo= units[a].TexutreNo;
                BimMaterial mat = GetMaterial(matNo);
                if (mat != null)
                {
                    mat.Diffuse = ImportHelper.ColorToRgbFloats(units[a].ImageColor);
                }
            }
        }

        /// <summary>
        /// Each key is a material number and each value becomes that material's Wrap, which
        /// JsonMaterial and the sorter then read.
        /// </summary>
        public void SetLodMapping(Dictionary<int, int> lodMapping)
        {
            foreach (var key in lodMapping.Keys)
            {
                int wrap = lodMapping[key];
                BimMaterial mat = GetMaterial(key);
                if (mat != null) mat.Wrap = wrap;
            }
        }

        //设置颜色纹理块映射
        public void SetColorBlockMapping(Dictionary<int, TextureBlockInfo> colorBlockMapping)
        {
            foreach (var key in colorBlockMapping.Keys)
            {
                TextureBlockInfo block = colorBlockMapping[key];
                BimMaterial mat = GetMaterial(key);
                if (mat != null) mat.ColorBlockInfo = block;
            }
        }

        //设置漫反射纹理块映射
        public void SetTexBlockMapping(Dictionary<int, TextureBlockInfo> texBlockMapping)
        {
            foreach (var key in texBlockMapping.Keys)
            {
                TextureBlockInfo block = texBlockMapping[key];
                BimMaterial mat = GetMaterial(key);
                if (mat != null) mat.TexBlockInfo = block;
            }
        }

        /// <summary>
        /// Going through AddOneMaterial, an existing material named "default" or matching mid-gray
        /// "127_127_127_255" is reused rather than duplicated.
        /// </summary>
        public void FixNoMaterial()
        {
            if (!HasNoMaterialMesh()) return;
            int materialNo = AddOneMaterial(new BimMaterialData("default", new float[] { 0.5f, 0.5f, 0.5f }, 1.0f, ""));

            for (int a = 0; a < _meshes.Count;a++)
            {
                BimMesh mesh = _meshes[a];
                if (mesh.MaterialNo < 0)
                {
                    mesh.SetMaterialNo(materialNo);
                }
            }
        }

        private bool HasNoMaterialMesh()
        {
            for (int a = 0; a < _meshes.Count; a++)
            {
                if (_meshes[a].MaterialNo < 0) return true;
            }
            return false;
        }
    }
}
