/*
 * A leaf mesh that records the number of the scene node it belongs to and the number of its
 * material in the scene, where -1 means no material. It keeps both numbers through shallow copies,
 * and lazily builds one MeshLod that it then reuses.
 */
using Ralrarix.ToolLib.Meshes;
using System.Collections.Generic;

namespace BelviTec
{
    class BimMesh : Mesh
    {
        /// <summary>
        /// BimScene sets this to the owning node's number, not to a per-mesh index.
        /// </summary>
        private int _no;
        private int _materialNo;

        public int No
        {
            get
            {
                return _no;
            }
        }

        public int MaterialNo
        {
            get
            {
                return _materialNo;
            }
        } // End of MaterialNo;

        public BimMesh()
        { }

        public BimMesh(int no, int materialNo)
        {
            _no = no;
            _materialNo = materialNo;
        }

        /// <summary>
        /// BimScene.FixNoMaterial uses this to replace -1 with the default material's number.
        /// </summary>
        public void SetMaterialNo(int materialNo)
        {
            _materialNo = materialNo;
        }

        /// <summary>
        /// The two numbers are only copied when the source is also a BimMesh; a plain Mesh source
        /// leaves them unchanged.
        /// </summary>
        public override void ShallowCopyFrom(Mesh src)
        {
            base.ShallowCopyFrom(src);
            BimMesh bmesh = src as BimMesh;
            if (bmesh != null)
            {
                _no = bmesh.No;
                _materialNo = bmesh.MaterialNo;
            }
        }

        public override bool IsLeaf()
        {
            return true;
        }

        public override List<string> GetSubNames()
        {
            return new List<string>();
        }

        private MeshLod _meshLod;

        /// <summary>
        /// Built on first access and cached, so every later caller gets the same MeshLod instance.
        /// </summary>
        public MeshLod MeshLod
        {
            get
            {
                if (_meshLod == null)
                {
                    _meshLod = new MeshLod(this);
                }
                return _meshLod;
            }
        } // End of MeshLod;
    } // End of BIMMesh;
}
