/*
 * Reads a DXF text stream as pairs of lines, a group code line and a value line, and scans for
 * SECTION markers. A TABLES section contributes layer names, an ENTITIES section becomes DxfEntity
 * objects in FEntities, and all other content is skipped until EOF. ReadGroup is the only reader
 * and keeps the current pair in _groupCode and _groupValue. Each section reader leaves the pair
 * that stopped it in those fields for the caller to examine. Layers are shared through _layers, so
 * a layer named in TABLES and the entities on it get the same DxfLayer.
 */
using System.Collections.Generic;
using System.IO;

namespace Ralrarix.GeoData.Exchange.DxfParser
{
    /// <summary>
    /// DXF文件读取：TABLES段的图层，ENTITIES段的图元
    /// 文件由组码行/值行成对组成
    /// </summary>
    public class Importer
    {
        public DxfEntities FEntities = new DxfEntities();

        /// <summary>
        /// _layers persists across Load calls on the same instance; only the entity list is
        /// cleared.
        /// </summary>
        private Dictionary<string, DxfLayer> _layers = new Dictionary<string, DxfLayer>();

        private StreamReader _reader;
        private int _groupCode;
        private string _groupValue;

        /// <summary>
        /// 读取整个文件
        /// </summary>
        public bool Load(StreamReader reader)
        {
            // The reader is held only during Load and released at the end; closing it is left to
            // the caller.
            _reader = reader;
            FEntities.Entities.Clear();

            // An empty or unreadable first pair returns false; once any pair has been read, Load
            // returns true even if the stream ends without EOF.
            if (!ReadGroup())
                return false;

            while (true)
            {
                if (_groupCode == 0 && _groupValue == "SECTION")
                {
                    if (!ReadGroup())
                        break;
                    // After a section reader returns, the current pair is the one that ended the
                    // section, so continue re-examines it instead of reading past it.
                    if (_groupCode == 2 && _groupValue == "TABLES")
                    {
                        ReadTables();
                        continue;
                    }
                    if (_groupCode == 2 && _groupValue == "ENTITIES")
                    {
                        ReadEntities();
                        continue;
                    }
                }
                if (_groupCode == 0 && _groupValue == "EOF")
                    break;
                // Every other pair, including the contents of unhandled sections, is skipped one
                // pair at a time.
                if (!ReadGroup())
                    break;
            }

            _reader = null;
            return true;
        }

        /// <summary>
        /// Reads one code/value pair. It returns false at end of stream or when the code line is
        /// not an integer, and in that case the previous pair stays in the fields. Both lines are
        /// trimmed, so padded codes such as "  0" still match the keywords.
        /// </summary>
        private bool ReadGroup()
        {
            string codeLine = _reader.ReadLine();
            string valueLine = _reader.ReadLine();
            if (codeLine == null || valueLine == null)
                return false;

            int code;
            if (!int.TryParse(codeLine.Trim(), out code))
                return false;

            _groupCode = code;
            _groupValue = valueLine.Trim();
            return true;
        }

        /// <summary>
        /// TABLES段：只取LAYER表中各图层的名称（2组码）
        /// </summary>
        private void ReadTables()
        {
            // inLayer is reset by every 0 group. After "0 TABLE / 2 LAYER" it is false, so the
            // table's own name is not taken. After "0 LAYER / 2 Walls" it is true, so "Walls" is
            // registered.
            bool inLayer = false;
            while (ReadGroup())
            {
                if (_groupCode == 0 && _groupValue == "ENDSEC")
                    return;
                if (_groupCode == 0)
                {
                    inLayer = (_groupValue == "LAYER");
                }
                else if (_groupCode == 2 && inLayer)
                {
                    AccessLayer(_groupValue);
                }
            }
        }

        /// <summary>
        /// ENTITIES段：每个0组码开始一个图元，POLYLINE收集其后的VERTEX直到SEQEND
        /// </summary>
        private void ReadEntities()
        {
            // Reads the first pair after "2 ENTITIES"; from then on, each pass of the loop starts
            // with the current pair already loaded.
            if (!ReadGroup())
                return;

            // The POLYLINE that following VERTEX entries attach to; any entity that is neither a
            // VERTEX nor a POLYLINE clears it, including SEQEND and unknown types.
            DxfPolyline curPolyline = null;
            while (true)
            {
                // Pairs that do not start an entity are skipped until the next 0 group.
                if (_groupCode != 0)
                {
                    if (!ReadGroup())
                        return;
                    continue;
                }
                if (_groupValue == "ENDSEC")
                    return;

                // Unknown types give null, but their groups are still consumed below, so the scan
                // stays aligned on the next 0 group.
                DxfEntity entity = CreateEntity(_groupValue);
                bool hasMore;
                // Collects groups until the next 0 group, which is left as the current pair for
                // the next pass; hasMore records whether the stream ran out.
                while ((hasMore = ReadGroup()) && _groupCode != 0)
                {
                    if (entity != null)
                        entity.ReadGroup(_groupCode, _groupValue);
                }

                // A VERTEX is merged into the open POLYLINE rather than listed; with no open
                // POLYLINE it is dropped.
                if (entity is DxfPolylineVertex)
                {
                    if (curPolyline != null)
                        curPolyline.AddVertex((DxfPolylineVertex)entity);
                }
                else if (entity != null)
                {
                    // An entity whose layer was never listed in TABLES still gets a shared
                    // DxfLayer, created on demand.
                    if (entity.LayerName != null)
                        entity.Layer = AccessLayer(entity.LayerName);
                    FEntities.Entities.Add(entity);
                }

                // 只有POLYLINE（非LWPOLYLINE）后面跟VERTEX
                if (entity is DxfPolyline && !(entity is DxfLwPolyline))
                    curPolyline = (DxfPolyline)entity;
                else if (!(entity is DxfPolylineVertex))
                    curPolyline = null;

                // At end of stream the last entity has already been stored above, so returning
                // here loses nothing.
                if (!hasMore)
                    return;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; TEXT and MTEXT share one class, and unlisted types
        /// return null.
        /// </summary>
        private DxfEntity CreateEntity(string type)
        {
            switch (type)
            {
                case "POINT": return new DxfPoint();
                case "LINE": return new DxfLine();
                case "LWPOLYLINE": return new DxfLwPolyline();
                case "POLYLINE": return new DxfPolyline();
                case "VERTEX": return new DxfPolylineVertex();
                case "CIRCLE": return new DxfCircle();
                case "ARC": return new DxfArc();
                case "ELLIPSE": return new DxfEllipse();
                case "TEXT":
                case "MTEXT": return new DxfText();
                case "INSERT": return new DxfInsert();
                default: return null;
            }
        }

        /// <summary>
        /// Returns the layer for a name, creating and caching it on first use; the dictionary
        /// compares names with its default ordinal, case-sensitive rules, so "Wall" and "WALL" are
        /// two layers.
        /// </summary>
        private DxfLayer AccessLayer(string name)
        {
            DxfLayer layer;
            if (!_layers.TryGetValue(name, out layer))
            {
                layer = new DxfLayer(name);
                _layers[name] = layer;
            }
            return layer;
        }
    }
}
