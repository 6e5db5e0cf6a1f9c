/*
 * Holds placement and loading settings for model objects. ModelObjectGroupDefine is a group record
 * whose readonly fields are set once by its constructor. ModelObjectDefine is a mutable per-object
 * entry with a file, pack numbers and an optional box.
 */
using System;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
  public class ModelObjectGroupDefine
  {
    public readonly string BaseUrl;
    public readonly Point3 Position;
    /// <summary>
    /// The constructor overwrites the initialisers on this field and on GroundHeight, and its
    /// parameter defaults carry the same values.
    /// </summary>
    public readonly bool IsAutoMatchGround = true;
    public readonly double GroundHeight = 0;
    public readonly ModelObjectType ObjectType;
    public readonly bool IsSelectable;

    public ModelObjectGroupDefine(string baseUrl, Point3 position, 
      bool isAutoMatchGround = true, double groundHeight = 0, bool isSelectable = false,
      ModelObjectType objectType = ModelObjectType.None)
    {
      this.BaseUrl = baseUrl;
      this.Position = position;
      this.IsAutoMatchGround = isAutoMatchGround;
      this.GroundHeight = groundHeight;
      this.IsSelectable = isSelectable;
      this.ObjectType = objectType;
    }
  }

  public class ModelObjectDefine
  {
    public String LegendUrl; //文件路径
    public String File; //文件路径
    /// <summary>
    /// Holds four pack numbers, all zero by default.
    /// </summary>
    public int[] PackNos;
    public bool UseBounds;
    public double Llx, Lly, Llz; //最小点
    public double Urx, Ury, Urz; //最大点
    public ModelObjectType ObjectType;
    public bool IsSelectable;

    /// <summary>
    /// Sets UseBounds to false and the Llx..Urz corners to zero. IsSelectable is not set here, so
    /// it keeps the field default of false.
    /// </summary>
    public ModelObjectDefine()
    {
      this.LegendUrl = "";
      File = "";
      PackNos = new int[4] { 0, 0, 0, 0 };
      Llx = Lly = Llz = Urx = Ury = Urz = 0;
      UseBounds = false;
      ObjectType = ModelObjectType.None;
    }
  }
}
