/*
 * Writes geometry, colors, typed arrays and BinaryFormatter objects in the binary layout that
 * GeoBinaryReader reads back. Points and rectangles are written as consecutive doubles and colors
 * as one Int32. Every array is written as an Int32 count followed by its elements, and
 * WriteNullArray writes a count of 0 for null. The static helpers serialize an object into a
 * MemoryStream and copy it out with StreamToBytes. They then return the bytes, store them through
 * ISimpleStorage, or deserialize them again to make a copy.
 */
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 二进制数据写入器
    /// 需要写入一个类而没有对应的方法时
    /// 调用序列化来写入
    /// </summary>
    public class GeoBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// 构造
        /// </summary>
        public GeoBinaryWriter()
        {
        }
        /// <summary>
        /// 构造
        /// </summary>
        public GeoBinaryWriter(System.IO.Stream stream)
            : base(stream)
        {
        }
        /// <summary>
        /// 构造
        /// </summary>
        public GeoBinaryWriter(System.IO.Stream stream, System.Text.Encoding encoding)
            : base(stream, encoding)
        {
        }
        /// <summary>
        /// 写入一个Point结构
        /// void Write(Point pt)
        /// </summary>
        public void Write(Point point)
        {
            // Two doubles, X then Y, for 16 bytes; ReadPoint reads them in the same order.
            this.Write(point.X);
            this.Write(point.Y);
        }
        /// <summary>
        /// 写入Point数组
        /// void Write(Point[] pts)
        /// </summary>
        public void Write(Point[] points)
        {
            // A null array writes only the count 0. An empty array writes 0 as well, so both read
            // back as null.
            if (WriteNullArray(points))
            {
                return;
            }
            this.Write(points.Length);
            for (int i = 0; i < points.Length; i++)
            {
                Write(points[i]);
            }
        }
        /// <summary>
        /// 写入一个Point3结构
        /// void Write(Point3 p3)
        /// </summary>
        public void Write(Point3 point)
        {
            this.Write(point.X);
            this.Write(point.Y);
            this.Write(point.Z);
        }
        /// <summary>
        /// 写入Point3数组
        /// void Write(Point3[] points)
        /// </summary>
        public void Write(Point3[] points)
        {
            if (WriteNullArray(points))
            {
                return;
            }
            this.Write(points.Length);
            for (int i = 0; i < points.Length; i++)
            {
                Write(points[i]);
            }
        }
        /// <summary>
        /// 写入一个Null标记，如果arr为null,则返回true
        /// </summary>
        private bool WriteNullArray(object arr)
        {
            // Takes object so that every array overload can share one null check.
            if (arr == null)
            {
                // The literal 0 binds to Write(int), which writes the 4-byte count that the
                // reader's ReadInt32 expects.
                this.Write(0);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 写入一个Rect类型的结构
        /// void Write(Rect rect)
        /// </summary>
        public void Write(Rect rect)
        {
            // Right and Bottom are stored instead of width and height; ReadRect subtracts to get
            // them back.
            this.Write(rect.Left);
            this.Write(rect.Top);
            this.Write(rect.Right);
            this.Write(rect.Bottom);
        }
        /// <summary>
        /// 写入字节数组
        /// </summary>
        public void WriteByteArray(byte[] data)
        {
            if (WriteNullArray(data))
            {
                return;
            }
            // The explicit count is needed because BinaryWriter.Write(byte[]) writes only the raw
            // bytes, with no length in front.
            this.Write(data.Length);
            this.Write(data);
        }
        /// <summary>
        /// 写入Int32数组
        /// </summary>
        public void Write(int[] arr)
        {
            if (WriteNullArray(arr))
            {
                return;
            }
            this.Write(arr.Length);
            for (int i = 0; i < arr.Length; i++)
            {
                this.Write(arr[i]);
            }
        }
        /// <summary>
        /// 写入float数组
        /// </summary>
        public void Write(float[] arr)
        {
            if (WriteNullArray(arr))
            {
                return;
            }
            this.Write(arr.Length);
            for (int i = 0; i < arr.Length; i++)
            {
                this.Write(arr[i]);
            }
        }
        /// <summary>
        /// 写入string数组
        /// </summary>
        public void Write(string[] arr)
        {
            if (WriteNullArray(arr))
            {
                return;
            }
            this.Write(arr.Length);
            for (int i = 0; i < arr.Length; i++)
            {
                // Each string is written with BinaryWriter's length prefix, matching ReadString in
                // the reader.
                this.Write(arr[i]);
            }
        }
        /// <summary>
        /// 写入一个Color
        /// </summary>
        public void Write(Color color)
        {
            // Stored as one Int32 from ColorHelper.ColorToInt; ReadColor converts it back with
            // IntToColor.
            Write(ColorHelper.ColorToInt(color));
        }
        public void WriteSerializable(object obj)
        {
            Stream s = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            // BinaryFormatter needs obj's type to be marked serializable, or Serialize throws.
            bf.Serialize(s, obj);
            // After Serialize the stream position is at the end; StreamToBytes reads from the
            // start regardless.
            byte[] data = StreamToBytes(s);
            s.Close();
            // Length-prefixed, so ReadSerializable knows how many bytes belong to the object.
            WriteByteArray(data);
        }
        public static void WriteSerializable(ISimpleStorage simpleStorage, string name, object obj)
        {
            Stream s = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(s, obj);
            byte[] data = StreamToBytes(s);
            s.Close();
            simpleStorage.WriteData(name, data);
        }
        public static byte[] SerializableToBytes(object obj)
        {
            Stream s = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(s, obj);
            byte[] data = StreamToBytes(s);
            s.Close();
            return data;
        }
        public static object CloneSerializable(object obj)
        {
            // A serialize and deserialize round trip, so the result is a separate copy of
            // everything BinaryFormatter writes for obj.
            return GeoBinaryReader.BytesToSerializable(SerializableToBytes(obj));
        }
        /// <summary>
        /// 将流转成字节数组
        /// </summary>
        public static byte[] StreamToBytes(Stream stream)
        {
            // The current position is saved and restored, so the caller's stream is left where it
            // was.
            long pos = stream.Position;
            byte[] data = new byte[stream.Length];
            stream.Seek(0, SeekOrigin.Begin);
            // The whole stream is read from the start in one Read call, whatever the current
            // position.
            stream.Read(data, 0, data.Length);
            stream.Seek(pos, SeekOrigin.Begin);
            return data;
        }
    }
}
