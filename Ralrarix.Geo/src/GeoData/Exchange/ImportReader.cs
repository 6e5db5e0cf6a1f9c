/*
 * Wraps a StreamReader with one line of lookahead, so a parser can inspect the next line's leading
 * keyword without consuming it. PeekLine reads a line into bufLine and sets isPeeking; ReadLine
 * hands that buffered line back first and reads the stream only when nothing is buffered, so a
 * peek must be followed by a read to move on. curLineCount counts lines taken from the stream, not
 * lines returned.
 */
using System.IO;

namespace Ralrarix.GeoData.Exchange
{
	/// <summary>
    /// IO数据,提供了对StreamReader的封装,以便缓存读取等。
	/// </summary>
	class ImportReader
	{
        /// <summary>
        /// IO Reader。
        /// </summary>
        private    System.IO.StreamReader  reader;
        /// <summary>
        /// 缓存行数据。
        /// </summary>
        private    string  bufLine;

        /// <summary>
        /// 是否正在看, true表示提前取走。
        /// </summary>
        private bool isPeeking = false;

        /// <summary>
        /// 当前行。
        /// </summary>
        private int curLineCount=0;

        /// <summary>
        /// 构造实例。
        /// </summary>
        public ImportReader(StreamReader inreader)
        {
            reader = inreader;
            isPeeking = false;
        }
        /// <summary>
        /// 读取一行。
        /// </summary>
        public string ReadLine()
        {
            if (reader == null)
            {
                return null;
            }

            if (isPeeking)
            {
                isPeeking = false;
                // Hands back the peeked line, a null at end of input included, without touching
                // the stream.
                return bufLine;
            }
            else
            {
                this.curLineCount++;
                return reader.ReadLine();
            }
        }


        public string PeekLine()
        {
            if (reader == null)
            {
                return null;
            }

            // Repeated peeks return the same buffered line until ReadLine consumes it.
            if (!isPeeking)
            {
                this.curLineCount++;   
                bufLine = reader.ReadLine();
                isPeeking = true;
            }

            return bufLine;
        }

        /// <summary>
        /// 获取一行，并去掉第一个词，返回后面的词内容。
        /// </summary>
        public string ReadLineNoCommand()
        {
            string line = ReadLine();
            string command;

            StringParserRoot.ExtractString(ref line, out command);

            return line;
        }

        public string PeekNextCommand()
        {
            if (reader == null)
            {
                return null;
            }

            string line = PeekLine();
            if (line == null)
                return null;

            string command;
            // ExtractString works on the local copy, so bufLine keeps the whole line for the next
            // ReadLine.
            StringParserRoot.ExtractString(ref line, out command);

            return command;
        }

        /// <summary>
        /// 获取当前位置。
        /// </summary>
        public long GetCurrentPosition()
        {
            if (reader == null)
                return 0;
            // BaseStream.Position counts the bytes the StreamReader has buffered, so it can run
            // ahead of the current line; it suits rough progress reports.
            return reader.BaseStream.Position;
        }
	}
}
