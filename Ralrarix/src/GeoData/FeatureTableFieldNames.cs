/*
 * Column names for the feature table, plus column definitions for its key and for a SQL Server
 * version of the full table.
 */
using System.Collections.Generic;
using Ralrarix.Database;

namespace Ralrarix.GeoData
{
    public static class FeatureTableFieldNames
    {
        //要素表字段：
        //GEONO,GEOUUID,GEOOBJ,GEOTYPE,GEOTOPO,GEOOBJTYPE,GEOVERSION

        public const string NO = "GEONO";
        public const string UUID = "GEOUUID";
        public const string OBJECT = "GEOOBJ";
        public const string SPATYPE = "GEOTYPE";
        public const string TOPO = "GEOTOPO";
        public const string OBJECT_TYPE = "GEOOBJTYPE";
        public const string VERSION = "GEOVERSION";

        //同样的字段名，以字段名为常量名
        public const string GEONO = NO, GEOUUID = UUID, GEOOBJ = OBJECT, GEOTYPE = SPATYPE, GEOTOPO = TOPO, GEOOBJTYPE = OBJECT_TYPE;
        public const string GEOOBJSTR = "GEOOBJSTR";//GEOOBJ转成文本后的字段名

        public const string ATTR_GEONO = "ATTR_GEONO";


        /// <summary>
        /// The seven stored columns in schema order; GEOOBJSTR and ATTR_GEONO are not part of it.
        /// </summary>
        public static List<string> FIELD_NAMES = new List<string>() {NO,UUID,OBJECT,SPATYPE,TOPO,OBJECT_TYPE,VERSION};

        /// <summary>
        /// Only the key column: an int identity that starts at 1, goes up by 1 and serves as the
        /// primary key.
        /// </summary>
        public static List<FieldSchema> SCHEMA_KEYS = new List<FieldSchema>()
        {
            FieldSchema.CreateFromDbType(FeatureTableFieldNames.NO, "int IDENTITY (1,1) PRIMARY KEY")
        };


        /// <summary>
        /// The full SQL Server layout, with GEONO as an identity primary key, the object as a
        /// geography value, topology numbers as a JSON int array in text, and a version that starts
        /// at 0.
        /// </summary>
        public static List<FieldSchema> SCHEMA_SQLSERVER = new List<FieldSchema>()
        {
             FieldSchema.CreateFromDbType(FeatureTableFieldNames.NO, "int IDENTITY (1,1) PRIMARY KEY"),             //要素编号
            FieldSchema.CreateFromDbType(FeatureTableFieldNames.UUID, "char(50)"),       //要素UUID
            FieldSchema.CreateFromDbType(FeatureTableFieldNames.OBJECT, "geography"),           //要素SQLGEOGRAPHY

            FieldSchema.CreateFromDbType(FeatureTableFieldNames.SPATYPE, "int"),      //要素的空间类型 PointStamp,PolyLineStamp...
            FieldSchema.CreateFromDbType(FeatureTableFieldNames.TOPO, "varchar(256)"),      //要素所关联的拓扑元素编号 [2001,3001,4001]   json int[]
            FieldSchema.CreateFromDbType(FeatureTableFieldNames.OBJECT_TYPE, "varchar(256)"),      //对象要素存储聚合中对象的类型  

            FieldSchema.CreateFromDbType(FeatureTableFieldNames.VERSION, "int default 0")      //要素的版本号，每修改一次+1 用来同步
        };




    }
}
