using System.Collections.Generic;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.ToolLib.Mat;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// mesh的集合，一般一个osgb文件视为该结构
    /// </summary>
    class OsgMeshGroup
    {
        /// <summary>
        /// 名字
        /// </summary>
        public string Name = "";
        private List<OsgMesh> _meshes = new List<OsgMesh>();
        /// <summary>
        /// mesh数组
        /// </summary>
        public List<OsgMesh> Meshes
        {
            get
            {
                return _meshes;
            }
        }
        /// <summary>
        /// 释放内存，执行后，此对象不可用
        /// </summary>
        public void Dispose()
        {
            // After this the group is empty and its meshes have their data set to null.
            for (int i = 0; i < _meshes.Count; i++)
            {
                _meshes[i].Dispose();
            }
            _meshes.Clear();
        }

        /// <summary>
        /// 增加一个mesh
        /// </summary>
        /// <param name="mesh"></param>
        public void AddMesh(OsgMesh mesh)
        {
            if (mesh == null) return;
            _meshes.Add(mesh);
        }

        /// <summary>
        /// Keeps meshes that have child range data ahead of leaf meshes. The relative order within
        /// each group is preserved.
        /// </summary>
        public void AdjustMeshOrder()
        {
            List<OsgMesh> rangeOsgMeshs = new List<OsgMesh>();
            List<OsgMesh> meshs = new List<OsgMesh>();
            foreach (OsgMesh mesh in _meshes)
            {
                // Unlike IsLeaf, this also treats an empty RangeDataList as having no children.
                if (mesh.RangeDataList != null && mesh.RangeDataList.Length > 0)
                {
                    rangeOsgMeshs.Add(mesh);
                }
                else
                {
                    meshs.Add(mesh);
                }
            }
            _meshes = rangeOsgMeshs;
            _meshes.AddRange(meshs);
        }

        /// <summary>
        /// 获取可以进行分割操作的mesh
        /// </summary>
        /// <returns></returns>
        public List<OsgMesh> GetSplitableMeshes()
        {
            List<OsgMesh> splits = new List<OsgMesh>();
            foreach (OsgMesh mesh in _meshes)
            {
                if (mesh.RangeDataList != null && mesh.RangeDataList.Length > 0)
                {
                    splits.Add(mesh);
                }
            }
            return splits;
        }

        /// <summary>
        /// 移动所有mesh
        /// </summary>
        /// <param name="xOffset"></param>
        /// <param name="yOffset"></param>
        /// <param name="zOffset"></param>
        public void Translate(float xOffset, float yOffset, float zOffset)
        {
            foreach (OsgMesh item in Meshes)
            {
                item.Translate(xOffset, yOffset, zOffset);
            }
        }

        /// <summary>
        /// 计算所有mesh的包围盒
        /// </summary>
        /// <param name="bounds"></param>
        public void CalcCenterAndRadius(out Box bounds)
        {
            bounds = TopHelper.CalcMeshesBounds(_meshes);
        }

        /// <summary>
        /// 记数所有三角形的数量
        /// </summary>
        /// <returns></returns>
        public int GetTotalTriangleCount()
        {
            int count = 0;
            for (int i = 0; i < _meshes.Count; i++)
            {
                // Throws if any mesh has null Triangles; IsEmptyData meshes must not be here.
                count += _meshes[i].Triangles.Length;
            }
            return count;
        }
    }
}
