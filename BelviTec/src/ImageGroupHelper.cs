using System;
using System.IO;
using System.Drawing;

using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;

using Ralrarix.ToolLib.Texture;
using Ralrarix.ToolLib.Mat;
using System.Windows;
using FreeImageAPI;

namespace BelviTec
{
    /// <summary>
    /// Sorts the image files of one directory into group1 and group2 subfolders of a destination,
    /// using IsSelected as the test. The colour helpers below sample a ColorGrid at its centre cell
    /// (8,8) and at four near-corner cells to test whether an image's border matches its centre, is
    /// yellowish, or is blue.
    /// </summary>
    class ImageGroupHelper
    {
        public static void Group(BimProcessForm form, string srcDir, string destDir)
        {
            string[] names = Directory.GetFiles(srcDir, "*.*");

            // Both group folders are recreated on each run, since File.Copy below does not
            // overwrite.
            string group1Dir = destDir + "\\group1\\";
            string group2Dir = destDir + "\\group2\\";
            StorageHelper.CreateDirTrunc(group1Dir);
            StorageHelper.CreateDirTrunc(group2Dir);
            int total = names.Length;
            for (int i = 0; i < names.Length; i++)
            {
                string srcName = names[i];
                string fn = Path.GetFileName(srcName);
                if (IsSelected(srcName))
                {
                    fn = group1Dir + fn;
                }
                else
                {
                    fn = group2Dir + fn;
                }
                File.Copy(srcName, fn);
                // Reports the index before this file is counted, so the last report is total - 1.
                form.OnProgress(null, new LongTaskEventArgs("分组文件", total, i));
            }
        }
        
        static bool IsBitmap(string file)
        {
            // IndexOf > 0 means a name that starts with ".bmp" is not counted.
            return (Path.GetFileName(file).ToLower().IndexOf(".bmp") > 0);
        }

        static long GetFileLength(string file)
        {
            FileInfo f = new FileInfo(file);
            return f.Length;
        }

        static bool IsSelected(string file)
        {
            FreeImageBitmap bitmap = TextureHelper.OpenImage(StorageHelper.ReadFileData(file));
            WindowDetect dt = new WindowDetect();
            bool result = false;
            // An image that TextureHelper cannot open goes to group2.
            if (bitmap != null)
            {
                // Only non-square images are selected; for example 512x256 goes to group1 and
                // 256x256 to group2.
                if (bitmap.Width != bitmap.Height)
                {
                    result = true;
                }
                bitmap.Dispose();
            }
            return result;
        }

        static Color[] GetCornerColors(ColorGrid grid)
        {
            Color[] colors = new Color[4];
            // Cells 1 and 15 sit one cell in from each edge, so the grid is at least 16 cells each
            // way.
            int a = 1;
            int b = 15;
            colors[0] = grid.Values[a, a];
            colors[1] = grid.Values[a, b];
            colors[2] = grid.Values[b, a];
            colors[3] = grid.Values[b, b];
            return colors;
        }

        static bool IsCenterBorderEqual(FreeImageBitmap srcBitmap)
        {
            ColorGrid grid = new ColorGrid(srcBitmap, "");
            
            Color[] colors = GetCornerColors(grid);
            // 用中心点做参考, 比较容易符合要求?比如坦克地面基本都是绿色的, 需要比较容差 如 32
            Color c = grid.Values[8, 8];
            for (int i = 0; i < colors.Length; i++)
            {
                if (!ColorCompare.IsNearEqual(c, colors[i], 32))
                    return false;
            }
            return true;
        }

        static bool IsBorderYellow(FreeImageBitmap srcBitmap)
        {
            ColorGrid grid = new ColorGrid(srcBitmap, "");
            
            Color[] colors = GetCornerColors(grid);
            for (int i = 0; i < colors.Length; i++)
            {
                if (!IsYellow(colors[i]))
                    return false;
            }
            return true;
        }

        static bool IsYellow(Color c)
        {
            // Example: (200,195,50) is yellow because R and G both exceed B and R > G;
            // (150,200,50) is not, since G leads R by 50.
            return (c.R > c.B) && (c.G > c.B) && ((c.R > c.G) || (Math.Abs(c.R - c.G) < 8));
        }

        static bool IsLeftBorderBlue(FreeImageBitmap srcBitmap)
        {
            ColorGrid grid = new ColorGrid(srcBitmap, "");
            Color[] cs = GetCornerColors(grid);
            // Only the two samples with first index 1 are checked.
            return IsBlue(cs[0]) && IsBlue(cs[1]);
        }

        static bool IsBlue(Color c)
        {
            // Example: (40,50,80) is blue, since 80 exceeds both 56 and 66.
            return c.B > c.R + 16 && c.B > c.G + 16;
        }
    }
}
