/*
 * Parses SQL column definitions into FieldSchema objects and writes them back out.
 * SchemasFromString splits a CREATE TABLE field list on commas outside brackets, takes the first
 * word of each piece as the name and passes the rest to CreateFromDbType. CreateFromDbType pulls
 * out the type word, a bracketed length and the primary-key flag, and ToSchemaString joins the
 * fields back into one string. SysType is not serialized; it is filled lazily from DbType, or all
 * at once by RestoreSysType after loading. The copy methods build new objects with the same
 * values, including any SysType already resolved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Ralrarix.Database
{
    /// <summary>
    /// 字段描述，从SQL字段定义中解析，例如 "GEONO int IDENTITY (1,1) PRIMARY KEY"、"GEOUUID char(36)"。
    /// DbType是类型单词(int, char...)，DbTypeClause保留名称后面的完整定义，用于再生成CREATE TABLE语句
    /// </summary>
    public class FieldSchema
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 数据库类型单词，例如 int、varchar、text
        /// </summary>
        public string DbType = "";
        /// <summary>
        /// 名称后面的完整定义，例如 "int IDENTITY (1,1) PRIMARY KEY"
        /// </summary>
        public string DbTypeClause = "";
        /// <summary>
        /// 是否主键
        /// </summary>
        public bool IsKey = false;
        /// <summary>
        /// 长度（char(36)为36，没有给出时为0）
        /// </summary>
        public int Length = 0;

        /// <summary>
        /// Null means the type is not resolved yet; the SysType getter fills it on first read.
        /// </summary>
        private Type _sysType = null;

        /// <summary>
        /// 对应的系统类型，由DbType得到（json和xml中不保存，读取后用RestoreSysType恢复）
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public Type SysType
        {
            get
            {
                if (_sysType == null)
                {
                    _sysType = DbTypeConvert.ToSysType(DbType);
                }
                return _sysType;
            }
            // A value set here is kept, and the getter will not recompute it from DbType, even if
            // DbType changes later.
            set { _sysType = value; }
        }

        public FieldSchema()
        {
        }

        #region 创建

        /// <summary>
        /// 从字段名和类型定义创建，length大于0时取代定义中括号里的长度
        /// </summary>
        public static FieldSchema CreateFromDbType(string name, string dbTypeClause, int length = 0)
        {
            FieldSchema schema = new FieldSchema();
            // A null name or clause becomes an empty string, so every later step works on a
            // non-null string.
            schema.Name = (name == null) ? "" : name.Trim();
            schema.DbTypeClause = (dbTypeClause == null) ? "" : dbTypeClause.Trim();

            string clause = schema.DbTypeClause;
            int typeEnd = 0;
            // The type word ends at the first whitespace or '('. For "char(36)", typeEnd stops at
            // 4, giving "char"; for "int IDENTITY (1,1)" it stops at the space, giving "int". An
            // empty clause gives an empty DbType.
            while (typeEnd < clause.Length && !char.IsWhiteSpace(clause[typeEnd]) && clause[typeEnd] != '(')
            {
                typeEnd++;
            }
            schema.DbType = clause.Substring(0, typeEnd);

            //类型后面紧跟的括号：长度
            int pos = typeEnd;
            while (pos < clause.Length && char.IsWhiteSpace(clause[pos]))
            {
                pos++;
            }
            // Only a bracket that follows the type directly, with optional spaces between, is read
            // as a length. In "int IDENTITY (1,1) PRIMARY KEY" the first character after the
            // spaces is 'I', so (1,1) is not read and Length stays 0.
            if (pos < clause.Length && clause[pos] == '(')
            {
                int close = clause.IndexOf(')', pos);
                if (close > pos)
                {
                    // Only the part before a comma is used, so "decimal(10,2)" gives Length 10.
                    // Text that does not parse as an int, or a missing ')', leaves Length at 0.
                    string lengthPart = clause.Substring(pos + 1, close - pos - 1).Split(',')[0].Trim();
                    int parsedLength;
                    if (int.TryParse(lengthPart, out parsedLength))
                    {
                        schema.Length = parsedLength;
                    }
                }
            }
            // A positive length argument overrides the parsed one; 0 or a negative value keeps the
            // value from the clause.
            if (length > 0)
            {
                schema.Length = length;
            }

            // The flag is set when "PRIMARY KEY", with a single space, appears anywhere in the
            // clause, in any case.
            schema.IsKey = clause.ToUpper().Contains("PRIMARY KEY");
            return schema;
        }

        /// <summary>
        /// 只有名称的字段，按文本类型处理
        /// </summary>
        public static FieldSchema CreateFromName(string name)
        {
            return CreateFromDbType(name, "text", 0);
        }

        /// <summary>
        /// 复制
        /// </summary>
        public static FieldSchema CreateFromSchema(FieldSchema srcSchema)
        {
            FieldSchema schema = new FieldSchema();
            schema.Name = srcSchema.Name;
            schema.DbType = srcSchema.DbType;
            schema.DbTypeClause = srcSchema.DbTypeClause;
            schema.IsKey = srcSchema.IsKey;
            schema.Length = srcSchema.Length;
            // The cached type is copied as it is, so a source whose type is unresolved stays
            // unresolved in the copy.
            schema._sysType = srcSchema._sysType;
            return schema;
        }

        #endregion

        #region 列表操作

        /// <summary>
        /// 复制一组字段描述
        /// </summary>
        public static List<FieldSchema> SchemasFromClone(List<FieldSchema> srcSchemas)
        {
            List<FieldSchema> schemas = new List<FieldSchema>();
            foreach (FieldSchema schema in srcSchemas)
            {
                // Each element is a new object, so editing the returned list's items leaves the
                // source items unchanged.
                schemas.Add(CreateFromSchema(schema));
            }
            return schemas;
        }

        /// <summary>
        /// 从CREATE TABLE的字段定义串解析，以括号外的逗号分隔各字段，例如
        /// "ID int IDENTITY (1,1) PRIMARY KEY, NAME varchar(50)"
        /// </summary>
        public static List<FieldSchema> SchemasFromString(string schemaString)
        {
            List<FieldSchema> schemas = new List<FieldSchema>();
            if (string.IsNullOrEmpty(schemaString))
            {
                return schemas;
            }
            foreach (string part in SplitOutsideBracket(schemaString))
            {
                // Pieces that are empty or only whitespace, such as the one after a trailing
                // comma, are skipped.
                string define = part.Trim();
                if (define.Length == 0)
                {
                    continue;
                }
                int nameEnd = 0;
                while (nameEnd < define.Length && !char.IsWhiteSpace(define[nameEnd]))
                {
                    nameEnd++;
                }
                // The name is everything before the first whitespace, and the remainder becomes
                // the type clause. A piece with only a name gets an empty clause and so an empty
                // DbType, not "text" as CreateFromName would give.
                schemas.Add(CreateFromDbType(define.Substring(0, nameEnd), define.Substring(nameEnd), 0));
            }
            return schemas;
        }

        /// <summary>
        /// 生成CREATE TABLE的字段定义串，SchemasFromString的反向操作
        /// </summary>
        public static string ToSchemaString(List<FieldSchema> schemas)
        {
            StringBuilder sb = new StringBuilder();
            foreach (FieldSchema schema in schemas)
            {
                if (sb.Length > 0)
                {
                    // Fields are joined by a bare comma. SchemasFromString trims each piece, so
                    // this output parses back to the same names and clauses.
                    sb.Append(",");
                }
                sb.Append(schema.Name);
                sb.Append(" ");
                // Falls back to DbType when no clause is kept, for example in a schema whose
                // fields were set directly.
                sb.Append(string.IsNullOrEmpty(schema.DbTypeClause) ? schema.DbType : schema.DbTypeClause);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 字段名列表
        /// </summary>
        public static List<string> ToFieldNames(List<FieldSchema> schemas)
        {
            List<string> names = new List<string>();
            foreach (FieldSchema schema in schemas)
            {
                names.Add(schema.Name);
            }
            return names;
        }

        /// <summary>
        /// json读取后，按DbType恢复SysType
        /// </summary>
        public static void RestoreSysType(List<FieldSchema> schemas)
        {
            foreach (FieldSchema schema in schemas)
            {
                // Overwrites any SysType already set, so every entry ends up matching its current
                // DbType.
                schema.SysType = DbTypeConvert.ToSysType(schema.DbType);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Splits on commas at bracket depth zero or below. "ID int IDENTITY (1,1), NAME
        /// varchar(50)" gives two pieces because the comma in (1,1) sits at depth 1. An unmatched
        /// ')' makes depth negative, and commas still split there.
        /// </summary>
        private static List<string> SplitOutsideBracket(string str)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == ',' && depth <= 0)
                {
                    parts.Add(str.Substring(start, i - start));
                    start = i + 1;
                }
            }
            // The text after the last comma is always added, so the result has at least one piece,
            // which may be empty.
            parts.Add(str.Substring(start));
            return parts;
        }

        #endregion
    }
}
