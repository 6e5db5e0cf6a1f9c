/*
 * Round-trip tests for the kernel's data helpers: each fact either writes data through one helper
 * and reads it back, or checks one computed value. The helpers cover strings and paths, files,
 * gzip, XML and object serialisation, binary streams, blob stores, XML reading and writing, XZ
 * packs, numbers and small collections. A change to a helper's stored format therefore breaks the
 * matching write/read pair of assertions. Facts that touch disk take a fresh folder from TestDirs.
 * ConfigItem, BinaryItem and TestDirs at the end are fixtures used by these facts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Collections;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Xml;
using Xunit;

namespace Ralrarix.Tests.Kernel
{
    /// <summary>
    /// 001 Kernel: text, files, compression, serialisation, binary streams, blob stores, XML, XZ packs, numbers.
    /// </summary>
    public class KernelDataTests
    {
        [Fact]
        public void PathAndStringHelpers()
        {
            // The dots in the folder a.b and inside my.file show that the name is cut after the
            // last slash and the suffix at the last dot only.
            Assert.Equal("my.file.txt", StringHelper.ExtractFileName("G:/a.b/my.file.txt"));
            Assert.Equal(".txt", StringHelper.ExtractFileSuffix("G:/a.b/my.file.txt"));
            Assert.Equal("my.file", StringHelper.ExtractFileNameWithoutSuffix("G:/a.b/my.file.txt"));
            // 12345 is expected as 12.35 followed by a unit: divided by 1000 and shown with two
            // decimals.
            Assert.Equal("12.35公里", StringHelper.FormatLengthString(12345));
            // A trailing backslash is appended even to a path written with forward slashes, and
            // the existing slashes are left as they are.
            Assert.Equal("/data/out\\", StorageHelper.ToValidDir("/data/out"));
            // The last argument is the number of values expected from the split text.
            Assert.Equal(new[] { 1, 2, 3 }, StringHelper.ParseInt("1,2,3", new[] { ',' }, 3));
            // "7" is padded on the left with '0' up to length 3.
            Assert.Equal("007", StringHelper.FillPrefixChar("7", '0', 3));
        }

        [Fact]
        public void RegulatePathKeepsHttpSeparators()
        {
            // A trailing separator is added in every case; http and https URLs keep forward
            // slashes, while a drive path has all of its slashes turned into backslashes.
            Assert.Equal("http://a/b/", StringHelper.RegulatePath("http://a/b"));
            Assert.Equal("https://a/b/", StringHelper.RegulatePath("https://a/b"));
            Assert.Equal("d:\\a\\b\\", StringHelper.RegulatePath("d:/a/b"));
        }

        [Fact]
        public void FileLinesRoundTripInGb2312()
        {
            string dir = TestDirs.New("Bootlines"); // a "Boot" in the path above does not stop the delete
            string file = dir + "\\sub\\a.txt";
            // The sub folder is created first; the write below then succeeds inside it.
            StorageHelper.CreateDir(dir + "\\sub\\");
            Assert.True(StorageHelper.WriteLinesToFile(new List<string> { "中文", "b" }, file));
            // Chinese text surviving the write/read pair shows that both sides use the same
            // encoding.
            Assert.Equal(new List<string> { "中文", "b" }, StorageHelper.ReadLinesFromFile(file));
            Assert.True(StorageHelper.WriteFileData(file, new byte[] { 1, 2 }));
            Assert.Equal(new byte[] { 1, 2 }, StorageHelper.ReadFileData(file));
            // Writing into a folder that does not exist returns false rather than throwing.
            Assert.False(StorageHelper.WriteFileData(dir + "\\missing\\b.bin", new byte[] { 1 }));
            // The folder itself is removed, not just its files, as the next assertion checks.
            Assert.True(StorageHelper.DeleteFilesRecursive(dir));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void GzipRoundTrip()
        {
            byte[] raw = Encoding.ASCII.GetBytes("hello hello hello");
            byte[] zip = StorageHelper.Compress(raw);
            // Compressed output is recognised, and plain ASCII bytes are not mistaken for
            // compressed data.
            Assert.True(StorageHelper.IsCompressedData(zip));
            Assert.False(StorageHelper.IsCompressedData(raw));
            Assert.Equal(raw, StorageHelper.Uncompress(zip));
            // The base64 pair round-trips a string that has non-ASCII characters.
            Assert.Equal("中文abc", StorageHelper.UnCompressFromBase64(StorageHelper.CompressToBase64("中文abc")));
        }

        [Fact]
        public void XmlSerialisationRoundTrip()
        {
            var item = new ConfigItem { Assembly = "A", ObjectType = "T", PersistType = 3 };
            string xml = XmlSerializeHelper.ToString(item);
            // Public fields are written as elements named after the field.
            Assert.Contains("<Assembly>A</Assembly>", xml);
            var back = XmlSerializeHelper.FromString<ConfigItem>(xml);
            Assert.Equal(3, back.PersistType);
            // This serialiser also goes through a string but returns object, hence the cast.
            var clone = (ConfigItem)ObjectSerializeHelper.FromString(ObjectSerializeHelper.ToString(item));
            Assert.Equal("T", clone.ObjectType);
        }

        [Fact]
        public void BinaryStreamsRoundTrip()
        {
            var ms = new MemoryStream();
            var writer = new GeoBinaryWriter(ms);
            writer.Write(new[] { new Point(1, 2), new Point(3, 4) });
            writer.Write(new Rect(1, 2, 3, 4));
            writer.Write(new[] { new Point3(1, 2, 3) });
            writer.Write(new[] { "a", "中" });
            // Flush so that any bytes the writer buffers reach ms before ToArray copies it.
            writer.Flush();
            var reader = new GeoBinaryReader(new MemoryStream(ms.ToArray()));
            // The reads follow the order and types of the writes above.
            Assert.Equal(new Point(3, 4), reader.ReadPoints()[1]);
            Assert.Equal(new Rect(1, 2, 3, 4), reader.ReadRect());
            Assert.Equal(3, reader.ReadPoints3()[0].Z);
            Assert.Equal(new[] { "a", "中" }, reader.ReadStringArray());
        }

        [Fact]
        public void MemoryBlobStoreSurvivesToBytes()
        {
            var store = new MemorySimpleStorage("m");
            Assert.True(store.WriteData("a", new byte[] { 1, 2, 3 }));
            // The 3000-byte entry b is removed before ToBytes, so the reloaded store must neither
            // list it nor return it, while a is unaffected.
            Assert.True(store.WriteData("b", new byte[3000]));
            Assert.True(store.Remove("b"));
            // This constructor rebuilds a store from the bytes that ToBytes produced.
            var again = new MemorySimpleStorage("m", store.ToBytes());
            Assert.Equal(new byte[] { 1, 2, 3 }, again.ReadData("a"));
            Assert.Contains("a", again.EnumDatas());
            Assert.DoesNotContain("b", again.EnumDatas());
            Assert.Null(again.ReadData("b"));
        }

        [Fact]
        public void MemoryBlobStoreHeaderOutgrowingItsAreaKeepsData()
        {
            var store = new MemorySimpleStorage("m");
            // 1500 entries with long names grow the header beyond its starting area; every value
            // must still read back after the reload.
            for (int i = 0; i < 1500; i++)
                Assert.True(store.WriteData("entry-with-a-long-name-" + i.ToString("D6"), BitConverter.GetBytes(i)));
            var again = new MemorySimpleStorage("m", store.ToBytes());
            for (int i = 0; i < 1500; i++)
                Assert.Equal(i, BitConverter.ToInt32(again.ReadData("entry-with-a-long-name-" + i.ToString("D6")), 0));
        }

        [Fact]
        public void FolderBlobStores()
        {
            string dir = TestDirs.New("windir");
            var store = new WinDirSimpleStorage(dir, false);
            Assert.True(store.WriteData("x.bin", new byte[] { 5 }));
            Assert.Equal(new byte[] { 5 }, store.ReadData("x.bin"));
            Assert.Contains("x.bin", store.EnumDatas());
            var tree = new WinDirStorage(dir, false);
            // The first call passes true and the second false; the second call still reads y
            // written through the first, so both reach the same child.
            IStorage sub = tree.OpenStorage("child", true);
            Assert.True(sub.WriteData("y", new byte[] { 6 }));
            Assert.Equal(new byte[] { 6 }, tree.OpenStorage("child", false).ReadData("y"));
        }

        [Fact]
        public void BinaryObjectStoreReloads()
        {
            string dir = TestDirs.New("objdb");
            var db = new StoragePersistObjectDb<BinaryItem>(new WinDirStorage(dir, false));
            Assert.True(db.CreateObject("p", new BinaryItem { Size = 7 }));
            // A second database over a new storage on the same folder finds p, so CreateObject
            // writes to disk through BinaryItem.Save, and the reload uses Load.
            var again = new StoragePersistObjectDb<BinaryItem>(new WinDirStorage(dir, false));
            Assert.Equal(7, again["p"].Size);
        }

        [Fact]
        public void XmlReadAndWrite()
        {
            var reader = XmlDataReader.FromString("<mexml><a>5</a><b x=\"7\">s</b></mexml>");
            // With a null node, a is found directly under the mexml root.
            Assert.Equal(5, reader.ReadInt32("a", null));
            Assert.Equal(7, reader.GetAttributeInt32("x", reader.FindSubNode("b", null)));
            var writer = new XmlDataWriter();
            var book = writer.WriteSubNode("book", "soccer", null);
            writer.SetAttribute("page", 90, book);
            // The array holds a duplicate; ReadArray must return all three values in order.
            writer.WriteArray("arr", new[] { 5, 2, 5 }, null);
            string xml = writer.ToString();
            Assert.Contains("<book page=\"90\">soccer</book>", xml);
            Assert.Equal(new List<int> { 5, 2, 5 }, XmlDataReader.FromString(xml).ReadArray("arr", null));
        }

        [Fact]
        public void XmlLeadingSlashPathReads()
        {
            var reader = XmlDataReader.FromString("<root><v>3</v></root>");
            Assert.Equal(3, reader.ReadInt32("/root/v", null));
            // 5000000000 is beyond the Int32 range, so this checks the 64-bit read.
            Assert.Equal(5000000000L, XmlDataReader.FromString("<r><big>5000000000</big></r>").ReadInt64("big", null));
        }

        [Fact]
        public void XzPackReadsMeshAndImages()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // The pack is built by hand: each item is an Int32 length and a name in code page 936,
            // then an Int32 length and its bytes; the first item is the mesh, and later items are
            // images.
            byte[] name = Encoding.GetEncoding(936).GetBytes("mesh");
            w.Write(name.Length); w.Write(name);
            w.Write(3); w.Write(new byte[] { 1, 2, 3 });
            byte[] img = Encoding.GetEncoding(936).GetBytes("a.jpg");
            w.Write(img.Length); w.Write(img);
            w.Write(2); w.Write(new byte[] { 9, 9 });
            // FromXZData takes the gzip-compressed bytes of that layout.
            var xz = XzFileReader.FromXZData(StorageHelper.Compress(ms.ToArray()));
            Assert.Equal("mesh", xz.meshName);
            Assert.Equal(3, xz.modelData.Length);
            // Asking for A.JPG finds a.jpg, so image names match without regard to case.
            Assert.Equal(new byte[] { 9, 9 }, xz.ReadImageData("A.JPG"));
        }

        /// <summary>
        /// Ascending order for ints, used by PickTopItems below.
        /// </summary>
        private class IntComparer : IComparer<int>
        {
            public int Compare(int a, int b) { return a.CompareTo(b); }
        }

        [Fact]
        public void NumbersAndSmallCollections()
        {
            // Rounded to 3 decimals: 999.76483 gives 999.765, and -1.23456 gives -1.235.
            Assert.Equal(999.765, NumberHelper.RestrictPrecision(999.76483, 3), 6);
            Assert.Equal(-1.235, NumberHelper.RestrictPrecision(-1.23456, 3), 6);
            // 5 goes up to the next power of two, 8.
            Assert.Equal(8u, NumberHelper.ToPowerOfTwo(5));
            // The first value is stored as is, then each difference from the previous value: 5,
            // 7-5=2, 12-7=5, each followed by a comma.
            Assert.Equal("5,2,5,", IntArrayCompress.ToString(new[] { 5, 7, 12 }));
            Assert.Equal(new[] { 5, 7, 12 }, IntArrayCompress.FromString("5,2,5,"));
            // The two smallest items under the comparer, 1 and 2, are returned in ascending order.
            Assert.Equal(new List<int> { 1, 2 }, CollectionHelper.PickTopItems(new List<int> { 5, 1, 4, 2 }, new IntComparer(), 2));
            var map = new StringIntMapping();
            // Strings are numbered from 0 in the order first seen; asking for a again returns its
            // existing number.
            Assert.Equal(0, map.String2No("a"));
            Assert.Equal(1, map.String2No("b"));
            Assert.Equal(0, map.String2No("a"));
            Assert.Equal("b", map.No2String(1));
        }
    }

    public class ConfigItem
    {
        public string Assembly;
        public string ObjectType;
        public int PersistType;
    }

    /// <summary>
    /// Save and Load must write and read the same fields in the same order for the store reload to
    /// work.
    /// </summary>
    public class BinaryItem : IBinaryPersist
    {
        public int Size;
        public void Save(GeoBinaryWriter writer) { writer.Write(Size); }
        public void Load(GeoBinaryReader reader) { Size = reader.ReadInt32(); }
    }

    internal static class TestDirs
    {
        /// <summary>
        /// Creates an empty folder under the temp path, named after name plus a GUID, so facts and
        /// repeated runs never share a folder.
        /// </summary>
        public static string New(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralrarix-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
