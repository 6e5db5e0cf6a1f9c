/*
 * Decodes a little-endian binary object stream on top of a BinaryReader. The primitive reads,
 * including strings and colors, are virtual, and the list, object and image readers are built only
 * on them. Many composite reads begin with a one-byte flag, where zero means null and nothing more
 * is read. An object is read as a class-name string passed to OsgFactory, after which the created
 * object's Load is called with this reader. Nested objects therefore consume the stream
 * recursively, and each Load must read exactly its own bytes to keep later reads aligned.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ralrarix.Kernel;

namespace Ralrarix.ExtData.Osg
{
    class OsgBinaryReader
    {
        public int CurrentId;
        BinaryReader _reader;
        public OsgBinaryReader(BinaryReader reader)
        {
            _reader = reader;
        }

        public virtual byte ReadByte()
        {
            return _reader.ReadByte();
        }

        public virtual int ReadInt32()
        {
            return _reader.ReadInt32();
        }

        /// <summary>
        /// Any nonzero byte counts as true. This byte serves as the presence flag for the readers
        /// below that can return null.
        /// </summary>
        public virtual bool ReadBoolean()
        {
            return _reader.ReadByte() != 0;
        }

        public virtual float ReadFloat()
        {
            return _reader.ReadSingle();
        }

        public virtual double ReadDouble()
        {
            return _reader.ReadDouble();
        }

        public virtual byte[] ReadBytes(int count)
        {
            return _reader.ReadBytes(count);
        }

        public virtual string ReadString()
        {
            // The length is an Int32 byte count followed by that many UTF-8 bytes. A zero length
            // returns an empty string without reading further.
            int length = _reader.ReadInt32();
            if (length == 0)
                return "";
            byte[] nameBytes = _reader.ReadBytes(length);
            return Encoding.UTF8.GetString(nameBytes);
        }

        public virtual ColorF ReadColor()
        {
            float r = ReadFloat();
            float g = ReadFloat();
            float b = ReadFloat();
            float a = ReadFloat();
            return new ColorF(r, g, b, a);
        }

        public List<int> ReadInt32Array()
        {
            if (ReadBoolean())
            {
                List<int> v = new List<int>();
                int count = ReadInt32();

                for (int i = 0; i < count; i++)
                    v.Add(ReadInt32());

                return v;
            }
            return null;
        }

        public List<string> ReadStringArray()
        {
            if (ReadBoolean())
            {
                List<string> v = new List<string>();
                int count = ReadInt32();

                for (int i = 0; i < count; i++)
                    v.Add(ReadString());

                return v;
            }
            return null;
        }

        //group by drawable
        public virtual List<List<int>> ReadDataSettingListGroup()
        {
            if (ReadBoolean())
            {
                List<List<int>> v = new List<List<int>>();
                int count = ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    List<int> primitiveSets = ReadSettingListDirect();
                    v.Add(primitiveSets);
                }
                return v;
            }
            return null;
        }

        public virtual List<List<OsgObject>> ReadDataObjectListGroup(int skipBytesBetweenObj = 0)
        {
            if (ReadBoolean())
            {
                List<List<OsgObject>> v = new List<List<OsgObject>>();
                int count = ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    List<OsgObject> primitiveSets = ReadObjectList(skipBytesBetweenObj);
                    v.Add(primitiveSets);
                }
                return v;
            }
            return null;
        }

        /// <summary>
        /// The count is the number of int pairs, so the list holds twice as many values: a count of
        /// 3 reads 6 ints.
        /// </summary>
        public virtual List<int> ReadSettingListOrNull()
        {
            if (ReadBoolean())
            {
                List<int> v = new List<int>();
                int count = ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    v.Add(ReadInt32());
                    v.Add(ReadInt32());
                }
                return v;
            }
            return null;
        }

        /// <summary>
        /// Uses the same pair layout without the presence flag. ReadDataSettingListGroup calls this
        /// once per group, after reading its own flag and group count.
        /// </summary>
        public virtual List<int> ReadSettingListDirect()
        {
            List<int> v = new List<int>();
            int count = ReadInt32();

            for (int i = 0; i < count; i++)
            {
                v.Add(ReadInt32());
                v.Add(ReadInt32());
            }
            return v;
        }

        public virtual OsgObject ReadObject()
        {
            // If the factory returns null for the name, only the name has been consumed.
            var obj = OsgFactory.FromClassName(ReadString());

            if (obj != null)
            {
                obj.Load(this);
            }

            return obj;
        }

        public virtual T ReadTypedObject<T>() where T : OsgObject
        {
            if (!ReadBoolean())
                return null;

            // A name that maps to another type also yields null after the cast, and its Load is
            // not called.
            var obj = OsgFactory.FromClassName(ReadString()) as T;

            if (obj != null)
            {
                obj.Load(this);
            }

            return obj;
        }

        public virtual List<OsgObject> ReadObjectList(int skipBytesBetweenObj = 0)
        {
            return ReadTypedObjectList<OsgObject>(skipBytesBetweenObj);
        }

        public virtual List<T> ReadTypedObjectListOrNull<T>(int skipBytesBetweenObj = 0) where T : OsgObject
        {
            if (!ReadBoolean())
                return null;
            return ReadTypedObjectList<T>(skipBytesBetweenObj);
        }

        public virtual List<T> ReadTypedObjectList<T>(int skipBytesBetweenObj = 0) where T : OsgObject
        {
            // A count of zero or less returns null rather than an empty list. Objects the factory
            // returns null for, or that are not T, are left out, so the list can be shorter than
            // the count. skipBytesBetweenObj bytes are skipped after every entry either way.
            int count = ReadInt32();

            {
                if (count > 0)
                {
                    List<T> objects = new List<T>();
                    for (int i = 0; i < count; i++)
                    {
                        var obj = OsgFactory.FromClassName(ReadString()) as T;
                        if (obj != null)
                        {
                            obj.Load(this);
                            objects.Add(obj);
                        }

                        if (skipBytesBetweenObj > 0)
                        {
                            ReadBytes(skipBytesBetweenObj);
                        }
                    }

                    return objects;
                }
            }

            return null;
        }

        public OsgImage ReadImage()
        {
            OsgImage img = new OsgImage();
            img.Id = ReadInt32();
            img.FileName = ReadString();
            // Both ints are read in order to keep the stream position; only imageType chooses the
            // payload layout.
            int internalFormat = ReadInt32();
            int imageType = ReadInt32();
            switch (imageType)
            {
                // Type 0 skips 36 bytes before its length-prefixed data, and type 1 has the
                // length-prefixed data directly. Any other type leaves Data unset and reads no
                // payload. For every type, 37 bytes are skipped afterwards.
                case 0:
                    ReadBytes(36);
                    int lenX = ReadInt32();
                    img.Data = ReadBytes(lenX);
                    break;
                case 1:
                    int len1 = ReadInt32();
                    img.Data = ReadBytes(len1);
                    break;
            }
            ReadBytes(37);
            return img;
        }
    }
}
