/*
 * Reads back the binary layout that GeoBinaryWriter produces, extending BinaryReader with points,
 * rectangles, colors, typed arrays and BinaryFormatter objects. Arrays are stored as an Int32
 * count followed by their elements. A count of 0 is read as null, so a null array and an empty
 * array from the writer both come back as null. Each read must match the writer's call in order
 * and type, because the stream carries no type markers. ReadSerializable and the static helpers
 * turn length-prefixed or stored byte arrays back into objects with BinaryFormatter.
 */
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.Kernel.Storage
{
    /// <summary>
    /// 二进制读取器
    /// 有两种读取方式
    /// 直接读取:读取Net系统内部的对象，比如：Point,PointCollection等（如果需要添加，可以自由添加扩展）
    /// 序列化读取：读取用户自定义的对象，但是，该用户自定义对象必须被标记为序列化对象
    /// </summary>
    public class GeoBinaryReader : BinaryReader
    {
        /// <summary>
        /// 构造
        /// </summary>
        public GeoBinaryReader(Stream stream) : base(stream)
        {
        }
        /// <summary>
        /// 构造
        /// </summary>
        public GeoBinaryReader(Stream stream, System.Text.Encoding encoding)
            : base(stream, encoding)
        {
        }
        /// <summary>
        /// 读取一个Point
        /// XX ReadPoint();
        /// </summary>
        public Point ReadPoint()
        {
            // C# evaluates arguments left to right, so X is read before Y, matching the order
            // Write(Point) uses.
            return new Point(this.ReadDouble(), this.ReadDouble());
        }
        /// <summary>
        /// 读取一个Point3
        /// XX ReadPoint3();
        /// </summary>
        public Point3 ReadPoint3()
        {
            // Object initializer assignments run in order too: X, then Y, then Z.
            return new Point3 { X = this.ReadDouble(), Y = this.ReadDouble(), Z = this.ReadDouble() };
        }
        /// <summary>
        /// 读取一个RectD(为了减少空间，数据类型使用double)
        /// XX ReadRectD();
        /// </summary>
        public Rect ReadRect()
        {
            double left = this.ReadDouble();
            double top = this.ReadDouble();
            double right = this.ReadDouble();
            double bottom = this.ReadDouble();
            // The writer stores Left, Top, Right and Bottom, and the size is rebuilt from them:
            // for example, 1, 2, 4, 6 gives width 3 and height 4.
            return RectHelper.CreateNormalized(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// 读取一个字节数组（客户端用到的例子是统计每一个文件的大小）
        /// byte[] ReadByteArray();
        /// </summary>
        public byte[] ReadByteArray()
        {
            int len = this.ReadInt32();
            // A count of 0 covers both a null and an empty array written by WriteByteArray, so
            // callers get null for either.
            if (len == 0)
            {
                return null;
            }
            return this.ReadBytes(len);
        }
        /// <summary>
        /// 读取Point坐标集合
        /// Point[] XX ReadPoints()
        /// </summary>
        public Point[] ReadPoints()
        {
            int len = this.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            Point[] pts = new Point[len];
            for (int i = 0; i < len; i++)
            {
                // Each element takes two doubles, 16 bytes.
                pts[i] = ReadPoint();
            }
            return pts;
        }
        /// <summary>
        /// 读取Point3坐标集合
        /// Point3[] XX ReadPoints3()
        /// </summary>
        public Point3[] ReadPoints3()
        {
            int len = this.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            Point3[] pts = new Point3[len];
            for (int i = 0; i < len; i++)
            {
                // Each element takes three doubles, 24 bytes.
                pts[i] = ReadPoint3();
            }
            return pts;
        }
        /// <summary>
        /// 读取整数集合
        /// int[] XX ReadInt32Array()
        /// </summary>
        public int[] ReadInt32Array()
        {
            int len = this.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            int[] arr = new int[len];
            for (int i = 0; i < len; i++)
            {
                // Each element takes 4 bytes.
                arr[i] = ReadInt32();
            }
            return arr;
        }
        /// <summary>
        /// 读取float集合
        /// float[] XX ReadFloatArray()
        /// </summary>
        public float[] ReadFloatArray()
        {
            int len = this.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            float[] arr = new float[len];
            for (int i = 0; i < len; i++)
            {
                // Each element is a 4-byte float.
                arr[i] = ReadSingle();
            }
            return arr;
        }
        /// <summary>
        /// 读取string集合
        /// string[] XX ReadStringArray()
        /// </summary>
        public string[] ReadStringArray()
        {
            int len = this.ReadInt32();
            if (len == 0)
            {
                return null;
            }
            string[] arr = new string[len];
            for (int i = 0; i < len; i++)
            {
                // Each string uses BinaryReader's length-prefixed format, as written by
                // BinaryWriter.Write(string).
                arr[i] = ReadString();
            }
            return arr;
        }
        /// <summary>
        /// 读取颜色报色(R8G8B8A8存储在四个字节中)
        /// Color XX REadColor()
        /// </summary>
        public Color ReadColor()
        {
            // Decoded by ColorHelper.IntToColor, which pairs with the ColorToInt call in
            // GeoBinaryWriter.Write(Color).
            return ColorHelper.IntToColor(ReadInt32());
        }
        /// <summary>
        /// 读取序列化对象
        /// object ReadSerializable()
        /// </summary>
        public object ReadSerializable()
        {
            // The object is stored as a length-prefixed byte block by WriteSerializable and is
            // deserialized from an in-memory stream over those bytes.
            byte[] buffer = ReadByteArray();
            Stream s = new MemoryStream(buffer);
            BinaryFormatter bf = new BinaryFormatter();
            object sender = bf.Deserialize(s);
            s.Close();
            return sender;
        }
        /// <summary>
        /// 读取序列化对象
        /// object ReadSerializable()
        /// </summary>
        public static object ReadSerializable(ISimpleStorage simpleStorage, string name)
        {
            // When ReadData returns null, null is returned without deserializing.
            byte[] buffer = simpleStorage.ReadData(name);
            if (buffer == null)
            {
                return null;
            }
            Stream s = new MemoryStream(buffer);
            BinaryFormatter bf = new BinaryFormatter();
            object sender = bf.Deserialize(s);
            s.Close();
            return sender;
        }
        /// <summary>
        /// 读取序列化对象
        /// object ReadSerializable()
        /// </summary>
        public static object BytesToSerializable(byte[] data)
        {
            // Reverses GeoBinaryWriter.SerializableToBytes; CloneSerializable uses the two
            // together.
            Stream s = new MemoryStream(data);
            BinaryFormatter bf = new BinaryFormatter();
            object sender = bf.Deserialize(s);
            s.Close();
            return sender;
        }
    }
}
