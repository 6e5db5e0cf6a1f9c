/*
 * Orders meshes for output so that meshes with similar material settings end up next to each
 * other. The keys go from most to least significant: missing material first, then opaque before
 * transparent, then wrap mode, then colour block, then texture block. Ties are broken by material
 * number and finally by node number. It reads materials through the scene passed to the
 * constructor, so that scene's materials must be fully set up before sorting.
 */
using System.Collections.Generic;

namespace BelviTec
{
    //按材料排序
    class BimMeshMaterialComparer : IComparer<BimMesh>
    {
        private BimScene _scene;

        public BimMeshMaterialComparer(BimScene scene)
        {
            _scene = scene;
        }

        /// <summary>
        /// Example: material A is opaque with Wrap 0, and material B uses a .png texture; A sorts
        /// first at step 3.1 and Wrap is never compared. When every key is equal, meshes of the
        /// same node and material compare as 0.
        /// </summary>
        public int Compare(BimMesh a, BimMesh b)
        {
            //1.获取a,b的材料
            var matA = _scene.GetMaterial(a.MaterialNo);
            var matB = _scene.GetMaterial(b.MaterialNo);

            //2.没有材料的统统放到前面
            int r = CompareByNullMaterial(matA, matB);
            if (r != 0) return r;

            //3.均不为空,些扩展名是.png，则排到后面；
            if (matA != null && matB != null)
            {
                //3.1如果一个有位图，另外一个没有，则有位图放到尾
                r = CompareByTransparent(matA.IsTransparent(), matB.IsTransparent());
                if (r != 0) return r;

                //3.2在有位图的情况下，包装模式不一样的要分开
                r = matA.Wrap.CompareTo(matB.Wrap);
                if (r != 0) return r;

                //3.3在有位图的情况下，如果一个有颜色块，一个没有，则没有的排后
                r = CompareByColorBlock(matA.ColorBlockInfo, matB.ColorBlockInfo);
                if (r != 0) return r;

                //3.4在有位图的情况下，如果纹理映射到不同的块，则排序
                r = CompareByTexBlock(matA.TexBlockInfo, matB.TexBlockInfo);
                if (r != 0) return r;
            }

            //4.如果材料编码不一样，按照材料类型编码排，则按材料类型编码排序
            int bb = a.MaterialNo.CompareTo(b.MaterialNo);
            // Here No is the owning node's number, so the final tie-break groups meshes by node.
            if (bb == 0) return a.No.CompareTo(b.No);
            else return bb;
        }

        /// <summary>
        /// 将空材料排列到最前
        /// </summary>
        /// <param name="matA"></param>
        /// <param name="matB"></param>
        /// <returns></returns>
        private int CompareByNullMaterial(BimMaterial matA, BimMaterial matB)
        {
            if (matA == null && matB == null)
            {
                return 0;
            }
            else if (matA != null && matB != null)
            {
                return 0;
            }
            else if (matA != null)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// a.是png位图，b.不是png位图
        /// </summary> 
        private int CompareByTransparent(bool isTransparentA, bool isTransparentB)
        {
            int r1 = isTransparentA ? 1 : 0;
            int r2 = isTransparentB ? 1 : 0;
            return r1.CompareTo(r2);
        }

        /// <summary>
        /// Only presence matters, not the block number; a material with a colour block sorts before
        /// one without it.
        /// </summary>
        private int CompareByColorBlock(TextureBlockInfo colorBlockA, TextureBlockInfo colorBlockB)
        {
            if (colorBlockA == null && colorBlockB == null)
            {
                return 0;
            }
            else if (colorBlockA != null && colorBlockB != null)
            {
                return 0;
            }
            else if (colorBlockA != null)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// When both have texture blocks they order by block number; a material with a block sorts
        /// before one without.
        /// </summary>
        private int CompareByTexBlock(TextureBlockInfo texBlockA, TextureBlockInfo texBlockB)
        {
            if (texBlockA == null && texBlockB == null)
            {
                return 0;
            }
            else if (texBlockA != null && texBlockB != null)
            {
                return texBlockA.BlockNo.CompareTo(texBlockB.BlockNo);
            }
            else if (texBlockA != null)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }
}
