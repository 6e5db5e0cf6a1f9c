/*
 * Tracks the textured materials of a scene for packing. Texture numbers here are material numbers
 * whose material has a texture file. PrepareInfos must run before the wrap queries, because it
 * fills the set of materials used by meshes whose UVs fall outside 0 to 1. RegisterTexturePackNos
 * accumulates numbers across calls, removing duplicates and keeping first-registered order, and
 * EnumTextureNosToPack returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;

namespace BelviTec
{
    class BimTextureManager
    {
        public const int MaxPackTextureCount = 256;
        BimScene _scene = null;
        List<int> _totalNos = null;         // _scene 里的所有贴图
        HashSet<int> _wrapNos = null;       // 循环贴图
        /// <summary>
        /// Paired with _nosToPack: this set guards against duplicates, while the list keeps
        /// registration order.
        /// </summary>
        HashSet<int> _packNosMapping = new HashSet<int>(); // 已经打包过贴图编号
        List<int> _nosToPack = new List<int>();      // 待打包的贴图编号
        public BimTextureManager(BimScene scene)
        {
            this._scene = scene;
        }

        public bool IsUseBlockTexture
        {
            get {
                // Becomes true once more than 512 distinct numbers, twice MaxPackTextureCount,
                // have been registered.
                return this._packNosMapping.Count > MaxPackTextureCount * 2;
            }
        }


        // 获取纹理编号列表
        public List<int> GetTextureNos(List<RefBimMesh> meshes)
        {
            List<int> matNos = new List<int>(RefBimMesh.ToMaterialNos(meshes));
            return GetTextureNos(matNos);
        }

        public List<int> GetTextureNos(List<int> materialNos)
        {
            List<BimMaterial> mats = new List<BimMaterial>();
            for (int i = 0; i < materialNos.Count; i++)
            {
                int matNo = materialNos[i];
                BimMaterial mat = _scene.GetMaterial(matNo);
                if (mat != null)
                {
                    mats.Add(mat);
                }
            }

            return GetTextureNos(mats);
        }

        public List<int> GetTextureNos(List<BimMaterial> materials)
        {
            HashSet<int> hashSet = new HashSet<int>();
            for (int j = 0; j < materials.Count; j++) {
                var mat = materials[j];
                // Materials without a texture file are skipped. The HashSet removes repeated
                // numbers, so the returned order need not match the input order.
                if (mat != null && !string.IsNullOrEmpty(mat.TextureFile))
                {
                    hashSet.Add(mat.No);
                }
            }

            return new List<int>(hashSet);
        }

        public void PrepareInfos()
        {
            _totalNos = GetTextureNos(_scene.EnumMaterials());
            _wrapNos = FindWrapTextureNos();
        }

        public bool IsWrapTexture(int textureNo)
        {
            // _wrapNos is null until PrepareInfos runs, so calling this earlier throws.
            return _wrapNos.Contains(textureNo);
        }

        public HashSet<int> GetWrapTextureNos(List<int> textureNos)
        {
            HashSet<int> wrapNos = new HashSet<int>();
            foreach (int textureNo in textureNos) 
            {
                if (IsWrapTexture(textureNo)) 
                {
                    wrapNos.Add(textureNo);
                }
            }

            return wrapNos;
        }

        private HashSet<int> FindWrapTextureNos()
        {
            HashSet<int> wrapNos = new HashSet<int>();
            foreach (BimMesh mesh in _scene.EnumMeshes())
            {
                if (HasWrappTextureCoord(mesh))
                {
                    // A material is marked as wrapping if any one mesh using it has an
                    // out-of-range UV, even if other meshes using it stay in range.
                    wrapNos.Add(mesh.MaterialNo);
                }
            }

            return wrapNos;
        }

        private bool HasWrappTextureCoord(BimMesh mesh)
        {
            var uvs = mesh.Uvs;
            foreach (Vector2 uv in uvs)
            {
                // The bounds are inclusive, so UVs of exactly 0 or 1 do not count: (1.0, 0.5) is
                // in range, while (1.02, 0.5) is not.
                if (uv.X > 1 || uv.X < 0 || uv.Y > 1 || uv.Y < 0)  // 循环使用贴图
                {
                    return true;
                }
            }

            return false;
        }



        public HashSet<int> GetUnRegisteredNos(List<int> textureNos)
        {
            HashSet<int> texNosToPack = new HashSet<int>();
            foreach (int nos in textureNos)
            {
                if (!_packNosMapping.Contains(nos))
                {// 还没有被打包，添加到列表里
                    texNosToPack.Add(nos);
                }
            }

            return texNosToPack;
        }

        public void RegisterTexturePackNos(HashSet<int> textureNos) {
            if (textureNos.Count <= 0)
            {
                return;
            }

            foreach (int nos in textureNos)
            {
                if (!_packNosMapping.Contains(nos))
                {
                    _packNosMapping.Add(nos);
                    _nosToPack.Add(nos);
                }
            }
        }

        public List<int> EnumTextureNosToPack()
        {
            // Returns the live list, so later registrations show up in it, and callers that change
            // it alter this manager's state.
            return this._nosToPack;
        }
    }
}
