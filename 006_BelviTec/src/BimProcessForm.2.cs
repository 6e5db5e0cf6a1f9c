using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Ralrarix.Kernel.Storage;

namespace BelviTec
{
    public partial class BimProcessForm : Form, Ralrarix.Kernel.ILongTaskListener
    {
        /// <summary>
        /// Shown in the window caption; SetTaskTitle appends the current file to it and
        /// ClearTaskTitle restores it.
        /// </summary>
        private const string ToolTitle = "Ralrarix Fbx工具";

        public BimProcessForm()
        {
            // InitializeComponent fills the path boxes with designer defaults, so the blanking
            // below must come after it for the form to open with empty paths.
            InitializeComponent();
            textSrcDir.Text = "";
            textResultDir.Text = "";
            textMergeName.Text = "";
        }

        private string GetSrcDir()
        {
            return StorageHelper.ToValidDir(textSrcDir.Text.Trim());
        }

        private string GetDestDir()
        {
            return StorageHelper.ToValidDir(textResultDir.Text.Trim());
        }

        #region ILongTaskListener 成员

        /// <summary>
        /// One timer shared by every run; cmdProcess_Click restarts it, so progress times count
        /// from the latest click.
        /// </summary>
        Ralrarix.ToolLib.LongTaskTimeHelper _timeHelper = new Ralrarix.ToolLib.LongTaskTimeHelper();

        /// <summary>
        /// The import runs on the UI thread. Refresh and DoEvents are what repaint the label while
        /// it works. Button clicks can also be handled in the middle of a run.
        /// </summary>
        public void OnProgress(object sender, Ralrarix.Kernel.LongTaskEventArgs e)
        {

            string description = e.Description;
            // Gives a label to count-only reports. With Name "导入", no description, Total 10 and
            // Current 3, the text is "<time> 导入 总数:10 完成:3 ".
            if (String.IsNullOrEmpty(description) && e.Total > 0)
            {
                description = "总数";
            }
            string text = e.Name + " " + description;
            if (e.Total > 0)
            {
                text += String.Format(":{0} 完成:{1} ", e.Total, e.Current);
            }

            text = _timeHelper.GetUsedTimeString(e.Total, e.Current) + " " + text;
            this.lblConvertCount.Text = text;
            this.lblConvertCount.Refresh();

            System.Windows.Forms.Application.DoEvents();
        }

        void ClearLongTaskMessage()
        {
            lblConvertCount.Text = "";
            lblConvertCount.Refresh();
        }

        public void OnFinish(object sender)
        {

        }
        #endregion

        void SetTaskTitle(string taskName)
        {
            this.Text = ToolTitle + ": " + taskName;
        }

        void ClearTaskTitle()
        {
            this.Text = ToolTitle;
        }


        private void radioMergeLayer_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMergeNameVisible();
        }

        void radioCreateLayer_CheckedChanged(object sender, EventArgs e)
        {
            UpdateMergeNameVisible();
        }

        /// <summary>
        /// Both radio buttons route here, so visibility follows the merge option whichever one
        /// raised the event.
        /// </summary>
        void UpdateMergeNameVisible()
        {
            textMergeName.Visible = this.radioMergeLayer.Checked;
        }

        private void cmdSrcDir_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = "请选择Fbx文件所在目录";
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textSrcDir.Text = folderDlg.SelectedPath;
            }
        }

        private void cmdResultDir_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = "请选择存放结果数据的目录";
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textResultDir.Text = folderDlg.SelectedPath;
            }
        }

        private void BimProcessForm_Load(object sender, EventArgs e)
        {
            // The designer hides the merge name box, so the initial state is synced once on load.
            UpdateMergeNameVisible();
        }

        private void cmdProcess_Click(object sender, EventArgs e)
        {
            try
            {
                _timeHelper.Start(false);

                // A static setting that the building step reads, so it must be set before
                // ImportFromDir runs.
                BimLod.IsOptimizeHighBuilding = this.checkOptimizeHighBuilding.Checked;

                string srcDir = GetSrcDir();
                string destDir = GetDestDir();
                bool isMergeLayer = radioMergeLayer.Checked;
                // The merge name is read only in merge mode. In per-file mode each layer takes its
                // file name.
                string mergeLayerName = "";
                if (isMergeLayer)
                {
                    mergeLayerName = textMergeName.Text.Trim();
                }
                this.ImportFromDir(srcDir, destDir, isMergeLayer, mergeLayerName);

                // Grouping runs after the import so it can use the layer files just written.
                TryAutoCreateMaterialGroup();

                ClearLongTaskMessage();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region 材质分组

        private void cmdMaterialGroupDir_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.Description = "请选择材质分组图片文件的目录";
            if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textMaterialGroupDir.Text = folderDlg.SelectedPath;
            }
        }

        private void cmdCreateMaterialGroup_Click(object sender, EventArgs e)
        {
            string dir = StorageHelper.ToValidDir(textMaterialGroupDir.Text.Trim());
            if (String.IsNullOrEmpty(dir))
            {
                MessageBox.Show("需要指定材质分组图片文件的目录！");
                return;
            }

            string destDir = GetDestDir();
            if (String.IsNullOrEmpty(destDir))
            {
                MessageBox.Show("需要指定存放Bim图层处理结果的目录！");
                return;
            }

            bool success = MaterialGroupHelper.UpdateMaterialGroupToScene(destDir, dir);
            if (!success)
            {
                // A false result means the result folder lacks the layer files, so a full run is
                // needed first.
                MessageBox.Show("缺少Bim图层的相关文件，请执行完全处理！");
                return;
            }

            MessageBox.Show("材质分组创建完毕！");
        }

        void TryAutoCreateMaterialGroup()
        {
            // Grouping failures are swallowed here so they do not raise a second message after the
            // conversion message.
            try
            {
                string dir = StorageHelper.ToValidDir(textMaterialGroupDir.Text.Trim());
                string destDir = GetDestDir();

                if (String.IsNullOrEmpty(dir) || String.IsNullOrEmpty(destDir))
                {
                    return;
                }
                MaterialGroupHelper.UpdateMaterialGroupToScene(destDir, dir);
            }
            catch
            {
            }
        }

        #endregion //材质分组


        private void ImportFromDir(string srcDir, string destDir, bool isMergeLayer, string mergeLayerName)
        {
            if (String.IsNullOrEmpty(srcDir))
            {
                MessageBox.Show("请选择原数据目录！");
                return;
            }
            if (String.IsNullOrEmpty(destDir))
            {
                MessageBox.Show("请选择结果数据目录！");
                return;
            }

            if (isMergeLayer && String.IsNullOrEmpty(mergeLayerName))
            {
                MessageBox.Show("请输入合并图层的名称！");
                return;
            }

            srcDir = StorageHelper.ToValidDir(srcDir);
            destDir = StorageHelper.ToValidDir(destDir);

            // Only the top folder is searched. If there are no matches, the method returns without
            // showing a message.
            string[] files = Directory.GetFiles(srcDir, "*.fbx");
            if (files.Length == 0)
            {
                return;
            }
            BimTopBuilder topBuilder = new BimTopBuilder(this);

            if (isMergeLayer)
            {
                BimScene scene = new BimScene("");
                FbxImporter importer = new FbxImporter(scene);
                importer.Import(new List<string>(files), this);

                string tileDestDir = destDir + mergeLayerName;
                topBuilder.BuildTop(scene, tileDestDir);
            }
            else
            {
                // Each file gets its own scene and importer, while the one top builder is reused
                // for every output folder.
                for (int i = 0; i < files.Length; ++i)
                {
                    string srcFile = files[i];
                    string name = Path.GetFileNameWithoutExtension(srcFile);
                    SetTaskTitle(Ralrarix.Kernel.Helper.StringHelper.ExtractFinalDirectoryNamePart(srcFile));
                    string tileDestDir = destDir + "\\" + name;
                    BimScene scene = new BimScene("");
                    FbxImporter importer = new FbxImporter(scene);
                    importer.Import(new List<string>() { srcFile }, this);
                    topBuilder.BuildTop(scene, tileDestDir);
                }

            }

            ClearTaskTitle();
            MessageBox.Show("转换结束!");
        }
    }
}
