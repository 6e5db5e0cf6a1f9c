/*
 * Windows Forms front end that converts the FBX files in a chosen folder into layer output
 * directories. The user picks source and result folders and chooses either one merged layer with a
 * typed name or one layer per file. ImportFromDir validates these choices, imports the files into
 * BimScene objects with FbxImporter and hands each scene to BimTopBuilder.BuildTop. The form also
 * serves as the ILongTaskListener passed to both the importer and the builder, so their progress
 * callbacks update a status label while the work runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ralrarix.ToolLib;
using Ralrarix.Kernel;
using System.IO;
using Ralrarix.Kernel.Helper;
using Ralrarix.Kernel.Storage;

namespace BelviTec
{
    public partial class BimProcessForm : Form, ILongTaskListener
    {
        private const string ToolTitle = "Ralrarix Fbx工具";

        /// <summary>
        /// Supplies the elapsed-time prefix for each progress message, computed from the total and
        /// current counts.
        /// </summary>
        private LongTaskTimeHelper _timeHelper = new LongTaskTimeHelper();
        public BimProcessForm()
        {
            InitializeComponent();
            textSrcDir.Text = "";
            textResultDir.Text = "";
            textMergeName.Text = "";
        }

        private string GetSrcDir()
        {
            return StorageHelper.ToValidDir( textSrcDir.Text.Trim());
        }

        private string GetDestDir()
        {
            return StorageHelper.ToValidDir(textResultDir.Text.Trim());
        }       

        // ILongTaskListener 接口实现
        public void OnProgress(object sender, LongTaskEventArgs e)
        {
            string description = e.Description;
            // When a task reports a total but no description, a default label is used so the count
            // still reads sensibly.
            if (string.IsNullOrEmpty(description) && e.Total > 0)
            {
                description = "总数";
            }

            string msg = e.Name + " " + description;
            if (e.Total > 0)
            {
                msg += string.Format(":{0} 完成:{1} ", e.Total, e.Current);
            }

            msg = _timeHelper.GetUsedTimeString(e.Total, e.Current) + " " + msg;
            lblConvertCount.Text = msg;
            lblConvertCount.Refresh();
            // Pumping the message queue lets the form repaint and handle input while the long task
            // keeps the calling thread busy.
            Application.DoEvents();
        }

        private void ClearLongTaskMessage()
        {
            lblConvertCount.Text = "";
            lblConvertCount.Refresh();
        }

        public void OnFinish(object sender)
        {
        }

        private void SetTaskTitle(string taskName)
        {
            this.Text = ToolTitle + ": " + taskName;
        }

        private void ClearTaskTitle()
        {
            this.Text = ToolTitle;
        }

        // 控件事件
        private void radioMergeLayer_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMergeNameVisible();
        }

        private void radioCreateLayer_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMergeNameVisible();
        }

        private void UpdateMergeNameVisible()
        {
            // The name box only matters in merge mode; Load also calls this method so the initial
            // state matches the default radio selection.
            textMergeName.Visible = radioMergeLayer.Checked;
        }

        private void cmdSrcDir_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fb = new FolderBrowserDialog();
            fb.Description = "请选择Fbx文件所在目录";
            if (fb.ShowDialog() == DialogResult.OK)
            {
                textSrcDir.Text = fb.SelectedPath;
            }
        }

        private void cmdResultDir_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fb = new FolderBrowserDialog();
            fb.Description = "请选择存放结果数据的目录";
            if (fb.ShowDialog() == DialogResult.OK)
            {
                textResultDir.Text = fb.SelectedPath;
            }
        }

        private void BimProcessForm_Load(object sender, EventArgs e)
        {
            UpdateMergeNameVisible();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // 导入 .fbx 文件格式数据
        // srcDir 保证要以"\\"为结尾，否则目录路径拼接会错误
        private void ImportFromDir(string srcDir, string destDir, bool isMergeLayer, string mergeLayerName)
        {
            // Cleared first so the list holds only the layer directories written by this run, and
            // stays empty if validation fails.
            _layerDirs.Clear();
            if (string.IsNullOrEmpty(srcDir))
            {
                System.Windows.Forms.MessageBox.Show("请选择原数据目录！");
                return;
            }

            if (string.IsNullOrEmpty(destDir))
            {
                System.Windows.Forms.MessageBox.Show("请选择结果数据目录！");
                return;
            }

            if (isMergeLayer && string.IsNullOrEmpty(mergeLayerName))
            {
                System.Windows.Forms.MessageBox.Show("请输入合并图层的名称！");
                return;
            }

            srcDir = StorageHelper.ToValidDir(srcDir);
            destDir = StorageHelper.ToValidDir(destDir);

            // Only .fbx files directly inside the source folder are taken; an empty folder ends
            // the run without any message.
            string[] files = Directory.GetFiles(srcDir, @"*.fbx");
            if (files.Length == 0)
            {
                return;
            }

            BimTopBuilder processor = new BimTopBuilder(this);

            if (isMergeLayer)
            { // 合并到同一个图层
                // Merge mode feeds all files into one scene, so a single BuildTop call writes one
                // layer under the user-supplied name.
                BimScene scene = new BimScene("");
                FbxImporter fbxImport = new FbxImporter(scene);
                fbxImport.Import(new List<string>(files), this);

                string layerDestDir = destDir + mergeLayerName;
                processor.BuildTop(scene, layerDestDir);
                _layerDirs.Add(layerDestDir);
            }
            else
            { // 每个文件创建单独的图层
                for (int i = 0; i < files.Length; i++)
                {
                    string srcFile = files[i];
                    // Each file becomes its own scene and layer directory under destDir, named
                    // after the file without its extension, so a.fbx goes to a folder named a.
                    string layerName = Path.GetFileNameWithoutExtension(srcFile);
                    SetTaskTitle(StringHelper.ExtractFinalDirectoryNamePart(srcFile));

                    string layerDestDir = destDir + "\\" + layerName;

                    BimScene scene = new BimScene("");
                    FbxImporter fbxImport = new FbxImporter(scene);
                    fbxImport.Import(new List<string>() { srcFile }, this);
                    processor.BuildTop(scene, layerDestDir);
                    _layerDirs.Add(layerDestDir);
                }
            }

            this.ClearTaskTitle();
            MessageBox.Show("转换结束!");
        }
    }
}
