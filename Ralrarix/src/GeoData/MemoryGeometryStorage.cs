/*
 * Keeps geometries in an in-memory list in which a geometry's number is its position plus one,
 * assigned by Add. Deleting only empties a slot, so numbers stay stable, and Add widens the
 * running 2D bounds. Search scans the whole list for geometries whose bounds intersect a
 * rectangle. The set is persisted as one byte block under a fixed name in an ISimpleStorage, and
 * Load remembers that storage so Commit can later write back to it.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Collections.Generic;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

namespace Ralrarix.GeoData
{
    public class MemoryGeometryStorage : IGeometryStorage, IStorageRoot, ISimpleStoragePersist
    {
        List<Geometry> _geometries = new List<Geometry>();

        /// <summary>
        /// Add widens this value and FromBytes rebuilds it; only the IStorageRoot Clear resets it,
        /// and Delete and Modify leave it unchanged.
        /// </summary>
        Rect _bounds;
        int _coordType;

        ISimpleStorage _simpleStorage;

        const string _geosetDataName = "geosetData";

        public MemoryGeometryStorage()
        {
        }

        public Rect Bounds
        {
            get { return _bounds; }
        }

        public int Count
        {
            get { return _geometries.Count; }
        }

        public int CoordType
        {
            get { return _coordType; }
            set { _coordType = value; }
        }

        /// <summary>
        /// Numbers are one-based: number 1 reads index 0, 0 or anything past Count gives null, and
        /// a deleted slot also gives null.
        /// </summary>
        public Geometry this[int no]
        {
            get
            {
                no--;
                if (no < 0)
                {
                    return null;
                }
                if (no >= _geometries.Count)
                {
                    return null;
                }
                return _geometries[no];
            }
        }

        public int Add(Geometry geometry)
        {
            if (_geometries.Count <= 0)
            {
                _bounds = geometry.Bounds;
            }
            else
            {
                _bounds.Union(geometry.Bounds);
            }
            // Assigns the number here, overwriting any No the geometry already had; for example,
            // adding to a storage that holds 4 slots gives number 5.
            geometry.No = _geometries.Count + 1;
            _geometries.Add(geometry);

            return geometry.No;
        }

        public bool Modify(Geometry geometry)
        {
            if (geometry == null)
            {
                return false;
            }
            // Uses the geometry's own No to find its slot; the bounds are not recomputed for the
            // replacement.
            int index = geometry.No - 1;
            if (index >= _geometries.Count)
            {
                return false;
            }
            _geometries[index] = geometry;
            return true;
        }

        public bool Delete(int no)
        {
            // Keeps the slot so later numbers do not shift, and Count stays the same.
            _geometries[no - 1] = null;
            return true;
        }

        public bool Clear()
        {
            // Unlike the IStorageRoot Clear, this leaves _bounds as it was.
            _geometries.Clear();
            return true;
        }

        public List<Geometry> Search(Rect range)
        {
            List<Geometry> result = new List<Geometry>();

            for (int i = 0; i < _geometries.Count; i++)
            {
                Geometry geo = _geometries[i];
                if (geo == null)
                {
                    continue;
                }
                if (Math2.RectIntersects(range, geo.Bounds))
                {
                    result.Add(geo);
                }
            }
            return result;
        }

        #region ISimpleStoragePersist 接口成员

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Writes to the storage remembered by Load; before any Load that reference is null and
        /// Save does nothing.
        /// </summary>
        public void Commit()
        {
            this.Save(_simpleStorage);
        }

        #endregion ISimpleStoragePersist 接口成员

        #region IStorageRoot 接口成员

        void IStorageRoot.Clear()
        {
            this._geometries.Clear();
            this._bounds = new Rect();
        }

        #endregion IStorageRoot 接口成员

        #region IStoragePersist 接口成员

        public void Load(ISimpleStorage simpleStorage)
        {
            _simpleStorage = simpleStorage;
            if (_simpleStorage != null)
            {
                byte[] data = _simpleStorage.ReadData(_geosetDataName);
                if (data != null)
                {
                    this.FromBytes(data);
                }
            }
        }

        public void Save(ISimpleStorage simpleStorage)
        {
            if (simpleStorage == null)
            {
                return;
            }
            simpleStorage.WriteData(_geosetDataName, ToBytes());
        }

        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            GeoBinaryWriter writer = new GeoBinaryWriter(stream);

            //写入版本信息
            writer.Write((Int32)(0));

            int count = _geometries.Count;

            // The count includes empty slots, each saved as a blank Geometry, so reading the data
            // back yields the same number of slots.
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                var geo = _geometries[i];
                if (geo == null)
                {
                    geo = new Geometry();
                }

                geo.Save(writer);
            }

            return stream.ToArray();
        }

        public void FromBytes(byte[] data)
        {
            // The public Clear empties the list; _bounds is rebuilt below from the first geometry
            // that is not None.
            this.Clear();

            MemoryStream stream = new MemoryStream(data);
            GeoBinaryReader reader = new GeoBinaryReader(stream);
            Int32 version = reader.ReadInt32();

            int geoCount = reader.ReadInt32();
            bool hasBounds = false;

            for (int i = 0; i < geoCount; i++)
            {
                Geometry geo = new Geometry();
                geo.Load(reader);

                // Empty placeholders written for deleted slots have type None and come back as empty
                // slots, so every geometry keeps its number (position plus one).
                if (geo.GeoType == GeoType.None)
                {
                    _geometries.Add(null);
                    continue;
                }
                _bounds = hasBounds ? Rect.Union(_bounds, geo.Bounds) : geo.Bounds;
                hasBounds = true;
                _geometries.Add(geo);
            }
        }

        #endregion IStoragePersist 接口成员
    }
}
