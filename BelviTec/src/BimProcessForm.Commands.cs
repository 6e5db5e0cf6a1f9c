/*
 * Runs the form's BIM import command and builds material groups. The process button reads options
 * from the controls, imports from the source folder into the result folder, then tries automatic
 * material grouping on each folder in _layerDirs. _isProcessing blocks re-entry while this runs.
 * The manual grouping button checks both folders first and reports each outcome in a message box.
 */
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
        /// Set while cmdProcess_Click runs, so a second click during processing returns at once.
        /// The finally block resets it even when the import throws.
        /// </summary>
        private bool _isProcessing = false;

        private void cmdProcess_Click(object sender, EventArgs e)
        {
            if (_isProcessing)
            {
                return;
            }
            _isProcessing = true;
            try
            {
                _timeHelper.Start(false);

                // This static option is read during the import, so it must be assigned before
                // ImportFromDir runs.
                BimLod.IsOptimizeHighBuilding = this.checkOptimizeHighBuilding.Checked;

                string srcDir = GetSrcDir();
                string destDir = GetDestDir();
                bool isMergeLayer = radioMergeLayer.Checked;
                // The merge name stays empty unless merge mode is selected. When it is, the text
                // is trimmed.
                string mergeLayerName = "";
                if (isMergeLayer)
                {
                    mergeLayerName = textMergeName.Text.Trim();
                }
                this.ImportFromDir(srcDir, destDir, isMergeLayer, mergeLayerName);

                // Runs only after a successful import, since it groups the layer folders the
                // import wrote. It swallows its own errors.
                TryAutoCreateMaterialGroup();

                ClearLongTaskMessage();
            }
            catch (Exception ex)
            {
                // If the import throws, only its message is shown, and grouping and
                // ClearLongTaskMessage are skipped.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _isProcessing = false;
            }
        }

        #region 材质分组

        /// <summary>
        /// 最近一次处理写出的图层目录(每个文件一个, 或合并图层), 自动分组时使用
        /// </summary>
        List<string> _layerDirs = new List<string>();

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

            // A false result is reported as missing layer files that need a full run.
            bool success = MaterialGroupHelper.UpdateMaterialGroupToScene(destDir, dir);
            if (!success)
            {
                MessageBox.Show("缺少Bim图层的相关文件，请执行完全处理！");
                return;
            }

            MessageBox.Show("材质分组创建完毕！");
        }

        void TryAutoCreateMaterialGroup()
        {
            try
            {
                string dir = StorageHelper.ToValidDir(textMaterialGroupDir.Text.Trim());
                string destDir = GetDestDir();

                // Unlike the manual button, automatic grouping quietly does nothing when either
                // folder is unset.
                if (String.IsNullOrEmpty(dir) || String.IsNullOrEmpty(destDir))
                {
                    return;
                }
                // The layers lie below destDir, one folder per file or the merge name.
                foreach (string layerDir in _layerDirs)
                {
                    // Each call's result is ignored. An exception stops the loop and is dropped
                    // without any message.
                    MaterialGroupHelper.UpdateMaterialGroupToScene(layerDir, dir);
                }
            }
            catch
            {
            }
        }

        #endregion //材质分组
    }
}
