/*
 * Scans a DXF file as pairs of lines, a group code followed by its value, to collect layer names
 * from the TABLES section and drawing extents from the HEADER section. ReadNextGroup keeps one
 * group of lookahead, which lets the header reader stop just before a code-0 group and leave it
 * for the section loop in GetBasicInfo. GetBasicInfo drives the scan and stops at BLOCKS or
 * ENTITIES. It then reads the rest of the file only to count its lines, and closes the reader.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace Ralrarix.GeoData.Exchange
{
    /// <summary>
    /// Gets information about a dxf file without loading entities
    /// </summary>
    public class DxfInfo
    {
        #region Data

        /// <summary>
        /// Set by either constructor and released by CloseFile at the end of GetBasicInfo.
        /// </summary>
        private StreamReader _reader;
        /// <summary>
        /// Counts every non-null line read, including the lines drained after scanning stops.
        /// </summary>
        private int _totalLineCount;

        // For ReadNextGroup()
        private int _groupNo = -1;
        /// <summary>
        /// Holds the current group's trimmed value, copied from the lookahead by ReadNextGroup.
        /// </summary>
        private string _groupDataLine = "";

        // For TryReadNextGroup()
        private bool _isFirstTimeReading = true;

        // Next Group
        private int _nextGroupNo = -1;
        /// <summary>
        /// Holds the group read one step ahead of the current one; ReadHeaderSection checks
        /// _nextGroupNo to stop before a section ends.
        /// </summary>
        private string _nextGroupDataLine = "";

        #endregion

        #region Constructors and Destructors

        public DxfInfo(StreamReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Any exception from opening the file is caught, which leaves _reader null.
        /// </summary>
        public DxfInfo(string fileName)
        {
            try
            {
                _reader = new StreamReader(fileName, System.Text.Encoding.Default);
            }
            catch
            {
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Sets the field to null after closing, so a second call does nothing.
        /// </summary>
        private void CloseFile()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
        }

        protected bool CompareNoCase(string str1, string str2)
        {
            return string.Compare(str1, str2, System.StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// 读取字符串
        /// </summary>
        /// <returns></returns>
        private string ReadOneFileLine()
        {
            // Only lines actually read are counted, so reaching the end of the file doesn't raise
            // the total.
            string line = _reader.ReadLine();
            if (line != null)
                _totalLineCount++;
            return line;
        }

        /// <summary>
        /// Reads a code line and then a value line. A code that isn't an integer makes int.Parse
        /// throw. At end of file the code stays -1 and the value is null, and the false return
        /// reports that.
        /// </summary>
        private bool TryReadNextGroup(out int groupNo, out string groupDataLine)
        {
            groupNo = -1;
            string groupLine = ReadOneFileLine();
            if (groupLine != null)
                groupNo = int.Parse(groupLine);
            groupDataLine = ReadOneFileLine();
            if(groupDataLine != null)
                groupDataLine = groupDataLine.Trim();  // Remove leading and trailing spaces and tabs
            return groupDataLine != null;
        }

        /// <summary>
        /// The first call reads two groups, one to become current and one as lookahead; each later
        /// call shifts the lookahead into the current slot and reads a new one. It returns false
        /// once the current value is null, so the last real group is still returned with true while
        /// _nextGroupDataLine is already null.
        /// </summary>
        protected bool ReadNextGroup()
        {
            if (_isFirstTimeReading)
            {
                _isFirstTimeReading = false;
                TryReadNextGroup(out _nextGroupNo, out _nextGroupDataLine);
            }

            // Copy values
            _groupNo = _nextGroupNo;
            _groupDataLine = _nextGroupDataLine;

            // Read next group
            TryReadNextGroup(out _nextGroupNo, out _nextGroupDataLine);

            return _groupDataLine != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get the name of all the layers in the dxf file
        /// also, the DXF range in rectangle
        /// 
        /// assume the HEADER section is all located at fist of file
        /// </summary>
        /// <param name="layerNames"></param>
        public bool GetBasicInfo(out List<string> layerNames, out Rect range, out int totalLineCount)
        {
            _totalLineCount = 0;

            layerNames = new List<string>();
            range = new Rect();
            totalLineCount = 0;
            bool bFirstValidSec = true;
            bool rangevalid = false;

            while (ReadNextGroup())
            {
                // Input whose first group isn't code 0 is rejected at once, since a SECTION record
                // starts with that code.
                if (bFirstValidSec && _groupNo != 0)
                    return false;

                bFirstValidSec = false;
                if (_groupNo == 0 && CompareNoCase(_groupDataLine, "SECTION"))
                {
                    // The section name follows as a code-2 group; any other code ends the scan.
                    ReadNextGroup();
                    if (2 != _groupNo)
                        break;

                    if (CompareNoCase(_groupDataLine, "HEADER"))
                    {
                        rangevalid = ReadHeaderSection(out range);
                    }
                    else if (CompareNoCase(_groupDataLine, "TABLES"))
                    {
                        layerNames = ReadLayersSection();
                    }
                    else if (CompareNoCase(_groupDataLine, "BLOCKS"))
                    {
                        break;
                    }

                    // ENTITIES also ends the scan, so entity data is never parsed here.
                    if (CompareNoCase(_groupDataLine, "ENTITIES"))//目前就先读到ENTITIES
                        break;
                }
            }

            while (ReadNextGroup()) ;
            CloseFile();
            totalLineCount = _totalLineCount;

            // The result depends only on the header, and layer names are returned even when it is
            // false.
            return rangevalid;
        }

        /// <summary>
        /// Code-2 values are skipped until one reads LAYER, which marks the layer table; after
        /// that, every code-2 value is taken as a layer name until a code-0 ENDTAB. For example, 0
        /// TABLE, 2 LAYER, 0 LAYER, 2 Walls, 0 ENDTAB gives ["Walls"]. ENDTAB groups of earlier
        /// tables are ignored because found is still false, and without any ENDTAB the loop runs to
        /// the end of the file.
        /// </summary>
        private List<string> ReadLayersSection()
        {
            bool found = false;

            List<string> names = new List<string>();

            //Read the layers from the TABLES section
            while (ReadNextGroup())
            {
                if (_groupNo == 0)
                {
                    if (found && CompareNoCase(_groupDataLine, "ENDTAB"))
                    {
                        break;
                    }
                    else
                    {
                        //skip
                    }
                }
                else if (2 == _groupNo)
                {
                    if (found)
                    {
                        names.Add(_groupDataLine);
                    }
                    else
                    {
                        if (CompareNoCase(_groupDataLine, "LAYER"))
                        {
                            found = true;
                        }
                    }

                }
            }

            return names;
        }
        
        /// <summary>
        /// 读取文件边界
        /// </summary>
        /// <param name="range"></param>
        private bool ReadHeaderSection(out Rect range)
        {
            // Each code-9 variable name is followed by codes 10 and 20 holding x and y. $EXTMIN or
            // $LIMMIN fill left and bottom, $EXTMAX or $LIMMAX fill right and top, and a later
            // variable overwrites an earlier one. A missing 10 or 20 stops reading and returns
            // false, while a number that doesn't parse makes double.Parse throw.
            double left = 0, top = 0, right = 0, bottom = 0;
            bool invaild = false;
            bool foundRange1 = false, foundRange2 = false;

            //Read the HEADER section
            while (ReadNextGroup())
            {
                if (_groupNo == 9)//key标志
                {
                    // Bottom left point
                    if (CompareNoCase(_groupDataLine, "$EXTMIN") || CompareNoCase(_groupDataLine, "$LIMMIN"))
                    {
                        ReadNextGroup();
                        if (10 != _groupNo)
                        {
                            invaild = true;
                            break;
                        }
                        left = double.Parse(_groupDataLine, CultureInfo.InvariantCulture);

                        ReadNextGroup();
                        if (20 != _groupNo)
                        {
                            invaild = true;
                            break;
                        }
                        bottom = double.Parse(_groupDataLine, CultureInfo.InvariantCulture);
                        foundRange2 = true;
                    }
                    // Top right point
                    else if (CompareNoCase(_groupDataLine, "$EXTMAX") || CompareNoCase(_groupDataLine, "$LIMMAX"))
                    {
                        ReadNextGroup();
                        if (10 != _groupNo)
                        {
                            invaild = true;
                            break;
                        }
                        right = double.Parse(_groupDataLine, CultureInfo.InvariantCulture);

                        ReadNextGroup();
                        if (20 != _groupNo)
                        {
                            invaild = true;
                            break;
                        }
                        top = double.Parse(_groupDataLine, CultureInfo.InvariantCulture);
                        foundRange1 = true;
                    }
                }

                // Stops once both corners are read, or when the lookahead has code 0, such as
                // ENDSEC; that group stays unread for the section loop in GetBasicInfo.
                if ((foundRange1 && foundRange2) || (_nextGroupNo == 0))
                {
                    break;
                }
            }
            // A negative width or height, for example when the max corner lies
            // below the min corner, gives an empty range.
            range = (right < left || top < bottom) ? Rect.Empty : new Rect(left, bottom, right - left, top - bottom);
            return !invaild;
        }
        #endregion
    }
}
