/*
 * Holds per-material rendering data. TextureBlockInfo locates a textured sub-block by its pixel
 * origin and size. MeshMaterialDefine carries the material name, texture file, colors, power and
 * four TextureBlockInfo slots.
 */
using System;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Helper;

namespace Ralrarix.ToolLib.Mesh
{
  public class TextureBlockInfo
  {
    public string TextureFile;//当前模型子块对应的纹理文件路径，已完成填充。
    public int TexOrgX;//当前模型子块对应的纹理左下角像素的X坐标。
    public int TexOrgY;//当前模型子块对应的纹理左下角像素的Y坐标。
    public int TexScaleX;//当前模型子块对应的纹理宽度。
    public int TexScaleY;//当前模型子块对应的纹理高度。

    /// <summary>
    /// Returns null for null input. Otherwise it makes a field-by-field copy, so later edits to
    /// either object do not affect the other.
    /// </summary>
    public static TextureBlockInfo Clone(TextureBlockInfo srcInfo)
    {
      if (srcInfo == null) return null;
      return new TextureBlockInfo
      {
        TextureFile = srcInfo.TextureFile,
        TexOrgX = srcInfo.TexOrgX,
        TexOrgY = srcInfo.TexOrgY,
        TexScaleX = srcInfo.TexScaleX,
        TexScaleY = srcInfo.TexScaleY
      };
    }
  }

  public class MeshMaterialDefine
  {
    public string Name;

    public string TextureFile;
    public ColorF AmbientColor;
    public ColorF DiffuseColor;
    public ColorF SpecularColor;
    public ColorF EmissiveColor;
    public float Power;
    public TextureBlockInfo[] LodTextureInfos;
    
    public MeshMaterialDefine()
    {
      Name = "";
      TextureFile = "";
      AmbientColor = new ColorF(0, 0, 0, 0);
      DiffuseColor = new ColorF(1, 1, 1, 1);
      SpecularColor = new ColorF(0, 0, 0, 0);
      EmissiveColor = new ColorF(0, 0, 0, 0);
      Power = 3.2F;
      // Creates four slots, all null until filled.
      LodTextureInfos = new TextureBlockInfo[4];
    }

    /// <summary>
    /// Reports transparency when the texture file's suffix is .png in any letter case, or when the
    /// diffuse alpha is below 0.99. For example, an alpha of 0.98 counts as transparent but 0.995
    /// does not.
    /// </summary>
    public bool IsTransparent()
    {
      if (StringHelper.ExtractFileSuffix(TextureFile).ToLower() == ".png" || DiffuseColor.Alpha < 0.99)
      {
        return true;
      }
      return false;
    }
  }
}
