/*
 * Tracks which material numbers carry a texture file and which of them need wrapped (repeating)
 * sampling, and records which of them have been registered for packing. The three GetTextureNos
 * overloads narrow meshes to material numbers, then to scene materials, then to the numbers of
 * materials that have a texture file, so a texture number here is a material number. PrepareInfos
 * must run before IsWrapTexture or GetWrapTextureNos, since it builds the wrap set they read.
 * RegisterTexturePackNos feeds both the membership set and the ordered pack list that
 * EnumTextureNosToPack returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralrarix.ToolLib.Mat;
namespace BelviTec
{
    class BimTextureManager
    {
        BimScene _scene ;

        public const int MaxPackTextureCount = 256;
        /// <summary>
        /// Every number ever registered; used for membership tests and for the block-texture
        /// threshold.
        /// </summary>
        HashSet<int> _packNosMapping = new HashSet<int>();
        /// <summary>
        /// Registered numbers in first-registration order, with no repeats because entries are only
        /// added alongside a new _packNosMapping entry.
        /// </summary>
        List<int> _nosToPack = new List<int>();
        List<int> _totalNos;

        /// <summary>
        /// Material numbers of meshes with any UV outside 0..1; null until PrepareInfos runs.
        /// </summary>
        HashSet<int> _wrapNos;




        

        public BimTextureManager(BimScene scene)
        {
            this._scene = scene;
        }
        /// <summary>
        /// 数量较大时使用固定的贴图尺寸, 避免分片太小+数量多
        /// </summary>
        public bool IsUseBlockTexture
        {
            get
            {
                // True once more than 512 distinct numbers have been registered; 512 registered
                // still gives false.
                return _packNosMapping.Count > 2 * 256;
            }

        }

        public List<int> GetTextureNos(List<RefBimMesh> meshes)
        {
            List<int> matNos = new List<int>(RefBimMesh.ToMaterialNos(meshes));

            
            return GetTextureNos(matNos);
        }

        public List<int> GetTextureNos(List<int> materialNos)
        {
            List<BimMaterial> materials = new List<BimMaterial>();
            // Material numbers with no scene material (null) are dropped here rather than passed
            // on.
            for (int i = 0; i < materialNos.Count; i++)
            {
                int matNo = materialNos[i];
                BimMaterial m = _scene.GetMaterial(matNo);
                if (m != null)
                {
                    materials.Add(m);
                }
            }
            return GetTextureNos(materials);
        }

        public List<int> GetTextureNos(List<BimMaterial> materials)
        {
            // A set, so a material listed twice yields one number; the returned list's order
            // follows the set, not the input.
            HashSet<int> resultMapping = new HashSet<int>();
            for (int i = 0; i < materials.Count; i++)
            {
                BimMaterial m = materials[i];
                // Only materials with a non-empty TextureFile count as textured.
                if (m != null && (!string.IsNullOrEmpty(m.TextureFile)))
                {
                    resultMapping.Add(m.No);
                }
            }
            return new List<int>(resultMapping);
        }

        public void PrepareInfos()
        {
            _totalNos = GetTextureNos(_scene.EnumMaterials());
            _wrapNos = FindWrapTextureNos();
        }

        public bool IsWrapTexture(int textureNo)
        {
            return _wrapNos.Contains(textureNo);
        }

        public HashSet<int> GetWrapTextureNos(List<int> textureNos)
        {
            HashSet<int> result = new HashSet<int>();
            foreach (int no in textureNos)
            {
                if (IsWrapTexture(no))
                {
                    result.Add(no);
                }
            }
            return result;
        }

        HashSet<int> FindWrapTextureNos()
        {
            HashSet<int> wrapNos = new HashSet<int>();
            // A material is marked as wrapping if any single mesh using it has an out-of-range UV,
            // even if other meshes using it do not.
            foreach (BimMesh m in _scene.EnumMeshes())
            {
                if (HasWrappTextureCoord(m))
                {
                    wrapNos.Add(m.MaterialNo);
                }
            }
            return wrapNos;
        }

        bool HasWrappTextureCoord(BimMesh mesh)
        {
            foreach (Vector2 v in mesh.Uvs)
            {
                // Any coordinate below 0 or above 1 counts, e.g. (1.2, 0.5) returns true; exactly
                // 0 or 1 does not.
                if (v.X > 1 || v.X < 0 || v.Y > 1 || v.Y < 0)
                    return true;
            }
            return false;
        }

        public HashSet<int> GetUnRegisteredNos(List<int> textureNos)
        {
            HashSet<int> result = new HashSet<int>();
            foreach (int no in textureNos)
            {
                if (!_packNosMapping.Contains(no))
                {
                    result.Add(no);
                }
            }
            return result;
        }

        public void RegisterTexturePackNos(HashSet<int> textureNos)
        {
            // An empty set leaves both the set and the pack list unchanged.
            if (textureNos.Count <= 0)
                return;
            foreach (int no in textureNos)
            {
                if (!_packNosMapping.Contains(no))
                {
                    _packNosMapping.Add(no);
                    _nosToPack.Add(no);
                }
            }
        }

        public List<int> EnumTextureNosToPack()
        {
            // Returns the internal list itself, so later registrations show up in a reference the
            // caller already holds.
            return _nosToPack;
        }


    }
}
