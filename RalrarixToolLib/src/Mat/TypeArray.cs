/*
 * Views flat numeric arrays as arrays of small structs for vertex and index buffers. TypeArrayBase
 * keeps the flat array and a stride. Its indexer turns an element index into a flat offset and
 * passes that offset to the subclass's GetElemAt or SetElemAt, which read or write one stride of
 * numbers there. Writes go straight into the array exposed by Data, so every holder of that array
 * sees them. TypeArrayHelper goes the other way, flattening struct arrays into float arrays with
 * the same layouts.
 */
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;
using System.Collections.Generic;

namespace Ralrarix.ToolLib.Mat
{
    /// <summary>
    /// 把某种类型的数组转换成特定Struct的数组
    /// </summary>
    /// <typeparam name="TStruct"></typeparam>
    /// <typeparam name="TData"></typeparam>
    public abstract class TypeArrayBase<TStruct, TData>
    {
        /// <summary>
        /// This is the number of scalars per element: 3 for Vector3 and Triangle3, 2 for Vector2,
        /// and 8 for Vertex3.
        /// </summary>
        public readonly int StrideSize;
        public readonly int Count;
        protected TData[] _data;

        protected abstract TStruct GetElemAt(int index);
        protected abstract void SetElemAt(int index, TStruct value);

        public TData[] Data
        {
            get { return _data; }
        }
        public TypeArrayBase(TData[] data, int strideSize)
        {
            this.StrideSize = strideSize;
            // Integer division drops a trailing partial element. A 10-float array with stride 3
            // has Count 3, and its last float belongs to no element.
            this.Count = data.Length / this.StrideSize;
            _data = data;
        }

        public TStruct this[int index]
        {
            // The subclass receives a flat offset, not an element index; element 2 of a
            // Vector3Array starts at offset 6. The index is not compared with Count here.
            get { return GetElemAt(index * this.StrideSize); }
            set { SetElemAt(index * this.StrideSize, value); }
        }

        public List<TStruct> ToElementArray()
        {
            List<TStruct> ret = new List<TStruct>();
            // With no array, the result is an empty list.
            if (_data != null)
            {
                for (int i = 0, cnt = this.Count; i < cnt; i++)
                {
                    //调用子类的特定方法，提高效率
                    ret.Add(this[i]);
                }
            }
            return ret;
        }
    }

    /// <summary>
    /// 一些数据转换的静态方法
    /// </summary>
    public class TypeArrayHelper
    {
        /// <summary>
        /// The output is X, Y, Z per vector in order, the layout Vector3Array reads; two vectors
        /// give six floats.
        /// </summary>
        public static float[] Vector3ToFloat(Vector3[] vs)
        {
            int cnt = vs.Length;
            float[] pts3 = new float[cnt * 3];
            for (int i = 0; i < cnt; i++)
            {
                int k = i * 3;
                Vector3 p3 = vs[i];
                pts3[k] = p3.X;
                pts3[k + 1] = p3.Y;
                pts3[k + 2] = p3.Z;
            }
            return pts3;
        }
        /// <summary>
        /// Each vector becomes two floats, X then Y, the layout Vector2Array reads.
        /// </summary>
        public static float[] Vector2ToFloat(Vector2[] vs)
        {
            int cnt = vs.Length;
            float[] pts3 = new float[cnt * 2];
            for (int i = 0; i < cnt; i++)
            {
                int k = i * 2;
                Vector2 p3 = vs[i];
                pts3[k] = p3.X;
                pts3[k + 1] = p3.Y;
            }
            return pts3;
        }

        /// <summary>
        /// Each vertex fills eight slots: position at offsets 0 to 2, normal at 3 to 5, and texture
        /// coordinate at 6 and 7. The result can therefore be wrapped by Vertex3Array as it is.
        /// </summary>
        public static float[] Vertex3ToFloat(Vertex3[] vs)
        {
            int cnt = vs.Length;
            float[] pts3 = new float[cnt * 8];
            for (int i = 0; i < cnt; i++)
            {
                int k = i * 8;
                Vertex3 v3 = vs[i];
                pts3[k] = v3.X;
                pts3[k + 1] = v3.Y;
                pts3[k + 2] = v3.Z;

                pts3[k + 3] = v3.Nx;
                pts3[k + 4] = v3.Ny;
                pts3[k + 5] = v3.Nz;

                pts3[k + 6] = v3.U;
                pts3[k + 7] = v3.V;
            }
            return pts3;
        }
    }

    /// <summary>
    /// 表示三维向量数组的类型数组
    /// </summary>
    public class Vector3Array : TypeArrayBase<Vector3, float>
    {
        /// <summary>
        /// This allocates size*3 floats, all zero, so every element starts at the origin.
        /// </summary>
        public Vector3Array(int size) : base(new float[size * 3], 3) { }
        public Vector3Array(float[] data) : base(data, 3) { }

        public Vector3Array Clone()
        {
            // The clone wraps whatever MemoryHelper.CloneArray returns, keeping the same stride.
            return new Vector3Array(MemoryHelper.CloneArray(_data));
        }

        protected override Vector3 GetElemAt(int index)
        {
            return new Vector3(_data[index], _data[index + 1], _data[index + 2]);
        }

        protected override void SetElemAt(int index, Vector3 value)
        {
            _data[index] = value.X;
            _data[index + 1] = value.Y;
            _data[index + 2] = value.Z;
        }
    }

    /// <summary>
    /// 表示二维向量数组的类型数组
    /// </summary>
    public class Vector2Array : TypeArrayBase<Vector2, float>
    {
        /// <summary>
        /// This allocates size*2 floats, all zero.
        /// </summary>
        public Vector2Array(int size) : base(new float[size * 2], 2) { }
        public Vector2Array(float[] data) : base(data, 2) { }

        public Vector2Array Clone()
        {
            return new Vector2Array(MemoryHelper.CloneArray(_data));
        }

        protected override Vector2 GetElemAt(int index)
        {
            return new Vector2(_data[index], _data[index + 1]);
        }

        protected override void SetElemAt(int index, Vector2 value)
        {
            _data[index] = value.X;
            _data[index + 1] = value.Y;
        }
    }

    /// <summary>
    /// 表示三角形（3个整数索引）数组的类型数组
    /// </summary>
    public class Triangle3Array : TypeArrayBase<Triangle3, int>
    {
        /// <summary>
        /// All indices start at zero, so every new triangle refers to vertex 0 three times until
        /// set.
        /// </summary>
        public Triangle3Array(int size) : base(new int[size * 3], 3) { }
        public Triangle3Array(int[] data) : base(data, 3) { }

        public Triangle3Array Clone()
        {
            return new Triangle3Array(MemoryHelper.CloneArray(_data));
        }

        protected override Triangle3 GetElemAt(int index)
        {
            return new Triangle3(_data[index], _data[index + 1], _data[index + 2]);
        }

        protected override void SetElemAt(int index, Triangle3 value)
        {
            _data[index] = value.V0;
            _data[index + 1] = value.V1;
            _data[index + 2] = value.V2;
        }
    }

    /// <summary>
    /// 表示顶点（位置、法线、纹理坐标）数组的类型数组
    /// </summary>
    public class Vertex3Array : TypeArrayBase<Vertex3, float>
    {
        public Vertex3Array(int size) : base(new float[size * 8], 8) { }
        public Vertex3Array(float[] data) : base(data, 8) { }

        public Vertex3Array Clone()
        {
            return new Vertex3Array(MemoryHelper.CloneArray(_data));
        }

        /// <summary>
        /// i is already the flat start offset (vertex number times 8), not a vertex number.
        /// </summary>
        protected override Vertex3 GetElemAt(int i)
        {
            return new Vertex3(_data[i], _data[i + 1], _data[i + 2],
                _data[i + 3], _data[i + 4], _data[i + 5],
                _data[i + 6], _data[i + 7]);
        }

        protected override void SetElemAt(int i, Vertex3 value)
        {
            _data[i] = value.X;
            _data[i + 1] = value.Y;
            _data[i + 2] = value.Z;
            _data[i + 3] = value.Nx;
            _data[i + 4] = value.Ny;
            _data[i + 5] = value.Nz;
            _data[i + 6] = value.U;
            _data[i + 7] = value.V;
        }

        /// <summary>
        /// Unlike GetElemAt, this takes a vertex number and multiplies by the stride itself; vertex
        /// 2 reads offsets 16 to 18.
        /// </summary>
        public Vector3 GetPosition(int index)
        {
            int idx = index * this.StrideSize;
            return new Vector3(_data[idx + 0], _data[idx + 1], _data[idx + 2]);
        }

        public void SetPosition(int index, Vector3 value)
        {
            int idx = index * this.StrideSize;
            _data[idx + 0] = value.X;
            _data[idx + 1] = value.Y;
            _data[idx + 2] = value.Z;
        }

        /// <summary>
        /// Texture coordinates are the last two floats of each vertex; vertex 2 reads offsets 22
        /// and 23.
        /// </summary>
        public Vector2 GetTextureCoord(int index)
        {
            int idx = index * this.StrideSize;
            return new Vector2(_data[idx + 6], _data[idx + 7]);
        }

        public void SetTextureCoord(int index, Vector2 value)
        {
            int idx = index * this.StrideSize;
            _data[idx + 6] = value.X;
            _data[idx + 7] = value.Y;
        }
    }
}
