/*
 * Builds a JsonModelLayerConfig of material and object entries from a packed configuration buffer.
 * ExtractConfig opens the bytes with XzFileReader, decodes its modelData with
 * EncodingHelper.DecodingGb2String and parses the text as XML. It then passes the materials and
 * objects nodes to the two Parse methods, which copy the attribute strings without parsing them.
 */
using System;
using System.Collections.Generic;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Xml;

namespace Ralrarix.ToolLib.Mesh
{
  public class JsonLevelMeshDefine
  {
    public String file { get; set; } //文件路径
    public Kernel.Point3 center { get; set; }
    public double radius { get; set; }
  }

  public class JsonModelLayerConfig
  {
    /// <summary>
    /// Both lists start empty, so a config whose XML lacks either node still exposes non-null
    /// lists.
    /// </summary>
    public List<JsonMaterial> materials = new List<JsonMaterial>();
    public List<JsonModelDefine> objects = new List<JsonModelDefine>();
  }

  public class JsonMaterial
  {
    public string name = "";
    public string file = "";
    public string facecolor = "";
    public string power = "";
    public string specularcolor = "";
    public string emissivecolor = "";
    public string texparam1 = "";
    public string texparam2 = "";
  }

  public class JsonModelDefine
  {
    public string file;
    public string pack;
    public string bounds;
  }

  public class ModelDefineJsonParserHelper
  {
    public static JsonModelLayerConfig ExtractConfig(byte[] configData)
    {
      JsonModelLayerConfig config = new JsonModelLayerConfig();
      XzFileReader reader = XzFileReader.FromXZData(configData);
      // When the buffer cannot be opened, the empty config is returned instead of null.
      if (reader != null)
      {
        string xmlString = EncodingHelper.DecodingGb2String(reader.modelData);
        XmlDataReader xmlReader = XmlDataReader.FromString(xmlString);
        IXmlNode materialNode = xmlReader.FindSubNode("materials", null);
        if (materialNode != null)
        {
          config.materials = ParseMaterials(xmlReader, materialNode);
        }
        IXmlNode modelNode = xmlReader.FindSubNode("objects", null);
        if (modelNode != null)
        {
          config.objects = ParseModelObjects(xmlReader, modelNode);
        }
      }
      return config;
    }

    private static List<JsonMaterial> ParseMaterials(XmlDataReader reader, IXmlNode fatherNode)
    {
      List<JsonMaterial> values = new List<JsonMaterial>();
      List<IXmlNode> nodes = reader.FindSubNodes("material", fatherNode);
      foreach (IXmlNode materialNode in nodes)
      {
        // Entries without a name are dropped, but the texture file may be empty. Colors, power and
        // texture parameters are kept as the raw strings read.
        if (materialNode == null) continue;
        string materialName = reader.ReadString("name", materialNode);
        string textureFile = reader.ReadString("file", materialNode);
        if (string.IsNullOrEmpty(materialName)) continue;
        JsonMaterial material = new JsonMaterial();
        material.name = materialName;
        material.file = textureFile;
        material.facecolor = reader.ReadString("facecolor", materialNode);
        material.specularcolor = reader.ReadString("specularcolor", materialNode);
        material.emissivecolor = reader.ReadString("emissivecolor", materialNode);
        material.power = reader.ReadString("power", materialNode);
        material.texparam1 = reader.ReadString("texparam1", materialNode);
        material.texparam2 = reader.ReadString("texparam2", materialNode);
        values.Add(material);
      }
      return values;
    }

    private static List<JsonModelDefine> ParseModelObjects(XmlDataReader reader, IXmlNode fatherNode)
    {
      List<JsonModelDefine> values = new List<JsonModelDefine>();
      List<IXmlNode> nodes = reader.FindSubNodes("object", fatherNode);
      foreach (IXmlNode node in nodes)
      {
        // Objects without a file value are skipped. Pack and bounds are copied as raw strings.
        if (node == null) continue;
        string fileStr = reader.ReadString("file", node);
        if (string.IsNullOrEmpty(fileStr)) continue;
        JsonModelDefine model = new JsonModelDefine();
        model.file = fileStr;
        model.pack = reader.ReadString("pack", node);
        model.bounds = reader.ReadString("bounds", node);
        values.Add(model);
      }
      return values;
    }
  }
}
