/*
 * Runs a window that converts OSGB directory trees, either for one source and result pair typed
 * into the Directory tab or for a queue of pairs in the Batch text box. Each run first builds a
 * top or writes a config file in DoCreateTopOrConfig, then hands the source Data folder to
 * OsgbProcessWorkerManager. OnWorkerProcessFinish takes the next batch pair, so the batch text box
 * itself acts as the queue. The three bool fields stop re-entrant clicks, because OnProgress pumps
 * messages with Application.DoEvents while long work runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Ralrarix.Kernel;
using Ralrarix.Kernel.Storage;
using Ralrarix.Kernel.Helper;
using Ralrarix.ExtData.Osg;
using Ralrarix.ToolLib;

namespace IxneVex
{
    /// <summary>
    /// OSGB转LOD数据的主窗口
    /// </summary>
    public partial class OsgbProcessForm : Form, ILongTaskListener
    {
        /// <summary>
        /// Base caption; SetTaskTitle appends the current directory name to it and ClearTaskTitle
        /// restores it.
        /// </summary>
        private const string ToolTitle = "Ralrarix Osgb工具";

        //建顶或生成configure文件过程中不允许用户再点击
        bool _isBuildingTopOrConfig = false;
        //是否批处理模式
        bool _isBatchProcessMode = false;
        //是否正在执行真正的osgb转换工作
        bool _isProcessingData = false;
        /// <summary>
        /// The path boxes are emptied after InitializeComponent, so the form opens with empty
        /// source and result fields whatever the designer set.
        /// </summary>
        public OsgbProcessForm()
        {
            InitializeComponent();
            this.textSrcDir.Text = "";
            this.textResultDir.Text = "";
            buttonExtractOsgb.Visible = false;
        }
        /// <summary>
        /// Trims the user text and then passes it through StorageHelper.ToValidDir; GetDestDir does
        /// the same for the result box.
        /// </summary>
        private string GetSrcDir()
        {
            return StorageHelper.ToValidDir(this.textSrcDir.Text.Trim());
        }
        private string GetDestDir()
        {
            return StorageHelper.ToValidDir(this.textResultDir.Text.Trim());
        }

        private void SetTaskTitle(string taskName)
        {
            this.Text = string.Format("{0}: {1}", ToolTitle, taskName);
        }

        private void ClearTaskTitle()
        {
            this.Text = ToolTitle;
        }
        private void OsgbProcessForm_Load(object sender, EventArgs e)
        {
            
        }
        private void cmdSrcDir_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "请选择模型文件所在目录";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.textSrcDir.Text = dlg.SelectedPath;
            }
        }

        private void cmdResultDir_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "请选择存放结果数据的目录";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.textResultDir.Text = dlg.SelectedPath;
            }

        }

        /// <summary>
        /// Forces top building for every pair, skipping the directory-count threshold.
        /// </summary>
        private void buttonConfig_Click(object sender, EventArgs e)
        {
            if (IsProcessingDataOrConfig())
            {
                return;
            }
            bool isForceCreatTop = true;
            // In batch mode each valid pair in turn is processed synchronously until the text box
            // holds fewer than two valid lines.
            if (HasBatchCommand())//批处理模式
            {
                string srcDir;
                string destDir;
                while (this.GetNextCommandPair(out srcDir, out destDir))
                {
                    //只建顶 最后一个需要自动弹窗对话框
                    DoCreateTopOrConfig(srcDir, destDir, this.GetLeftCommandPairCount() <= 0, isForceCreatTop);
                }
                return;
            }

            //只建顶功能，需要自动弹窗对话框
            DoCreateTopOrConfig(GetSrcDir(), GetDestDir(), true, isForceCreatTop);
        }

        private void cmdProcess_Click(object sender, EventArgs e)
        {
            if (IsProcessingDataOrConfig())
            {
                return;
            }
            // These are static settings, so they apply to every conversion started from now on,
            // including later batch pairs.
            OsgConvert.MaxLevel = NumberHelper.ToInt(this.textMaxLevel.Text);
            Tile.TileMeshXzFileWriter.IsUserHighQulity = this.checkUseHighQuality.Checked;

            //开始处理数据
            if (HasBatchCommand())//批处理模式
            {
                StartBatchProcess();
                return;
            }

            string destDir = GetDestDir();
            // With an empty result directory the click silently does nothing.
            if (string.IsNullOrEmpty(destDir))
            {
                return;
            }
            string srcDir = GetSrcDir();
            ProcessOneCommand(srcDir, destDir);
        }

        /// <summary>
        /// Closing is blocked only while a top or config is being built, not while workers convert
        /// data.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (_isBuildingTopOrConfig)
            {
                return;
            }
            this.Close();
        }

        /// <summary>
        /// Returns true only when the checkbox is on and the count strictly exceeds the threshold:
        /// with threshold 32, 33 subdirectories give true and 32 give false.
        /// </summary>
        private bool GetIsBuildTopFromUI(string[] srcDirs)
        {
            bool isBuildTop = false;
            if (this.checkBuildTop.Checked)
            {
                int minBuildTopLevel1Dirs = NumberHelper.ToInt(this.textMinDirCount.Text);
                if (srcDirs.Length > minBuildTopLevel1Dirs)
                {
                    isBuildTop = true;
                }
            }
            return isBuildTop;
        }
        /// <summary>
        /// Source roots are expected to hold their tiles under a Data subfolder; batch pairs whose
        /// Data folder is missing are dropped.
        /// </summary>
        private string GetSrcDataDir(string srcDir)
        {
            return srcDir + "\\Data\\";
        }
        private void DoCreateTopOrConfig(string srcDir, string destDir,
            bool showDialog = true, bool isForceCreatTop = false)
        {
            // An empty destination returns before any title, timer or flag change.
            if (string.IsNullOrEmpty(destDir))
            {
                return;
            }
            Directory.CreateDirectory(destDir);
            SetTaskTitle(StringHelper.ExtractFinalDirectoryNamePart(srcDir));
            _timeHelper.Start(false);
            OnProgress(null, new LongTaskEventArgs("建顶", 0, 0, "枚举根目录"));
            // A null result returns before _isBuildingTopOrConfig is set, so no flag is left
            // stuck.
            string[] srcDirs = DirectoryHelper.GetNonEmptyOsgbSubDirs(GetSrcDataDir(srcDir), null);
            if (srcDirs == null)
            {
                return;
            }
            _isBuildingTopOrConfig = true;
            // Without forcing, the threshold chooses between building a top and writing only a
            // config file.
            if (isForceCreatTop || GetIsBuildTopFromUI(srcDirs))
            {
                //数据量>阈值才建顶这是默认行为，若能调节阈值则可以选择是否建顶了
                OsgTopBuilder topBuilder = new OsgTopBuilder(this);
                // The builder reports through this form's OnProgress, which pumps messages, so the
                // flag set above is what keeps other buttons from starting work meanwhile.
                topBuilder.BuildTop(srcDir, destDir);//注意建顶也是可能要时间很久才能完成的
                OnProgress(null, new LongTaskEventArgs("建顶", 0, 0, "结束"));
            }
            else
            {
                DoCreateConfig(srcDir, destDir);
            }
            
            // ProcessOneCommand passes false here so the dialog or shutdown happens only after the
            // data conversion finishes.
            if (showDialog)
            {
                if (IsAutoShutdown())
                {
                    ShutdownSystem();
                }
                else
                {
                    this.ClearTaskTitle();
                    MessageBox.Show("建顶结束!");
                }
            }
            // The error log goes into the destination as errorLog.txt and is written after any
            // dialog closes, since MessageBox.Show blocks.
            OsgTopBuilder._LogHelper.DestFile = destDir + "\\errorLog.txt";
            OsgTopBuilder._LogHelper.FlushToFile();
            _isBuildingTopOrConfig = false;
        }

        private void DoCreateConfig(string srcDir, string destDir)
        {
            TileLayerConfigWriter writer = new TileLayerConfigWriter();
            writer.CreateConfigFile(srcDir, destDir, this);
        }

        //批处理模式相关函数
        private string GetBatchCommandString()
        {
            return textBatch.Text.Trim();
        }

        private void ClearBatchCommandString()
        {
            textBatch.Text = "";
        }

        /// <summary>
        /// Rewrites the box as source line, destination line, blank line per pair; it relies on the
        /// even count produced by GetBatchDirectorPairs.
        /// </summary>
        private void SetCommandPairsToUI(List<string> pairs)
        {
            if (pairs.Count < 2)
            {
                ClearBatchCommandString();
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pairs.Count; i += 2)
            {
                sb.Append(pairs[i] + "\r\n");
                sb.Append(pairs[i + 1] + "\r\n");
                sb.Append("\r\n");
            }
            textBatch.Text = sb.ToString();
        }
        private bool HasBatchCommand()
        {
            string strCommand = GetBatchCommandString();
            return !string.IsNullOrEmpty(strCommand);
        }

        /// <summary>
        /// Non-blank lines are paired purely by order, so blank separator lines do not matter.
        /// </summary>
        private List<string> GetBatchDirectorPairs()
        {
            string cmdString = GetBatchCommandString();
            List<string> resultPairs = new List<string>();
            StringReader reader = new StringReader(cmdString);
            string line;
            //先逐行读出来
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                line = StorageHelper.ToValidDir(line);
                resultPairs.Add(line);
            }
            //再通过判定源和目的目录存在进行分组
            List<string> properPams = new List<string>();
            // A trailing unpaired line is ignored: five lines A to E give dirCount 4, pairs (A,B)
            // and (C,D), and E is dropped.
            int dirCount = (resultPairs.Count / 2) * 2;
            for (int i = 0; i < dirCount; i += 2)
            {
                string srcDir = resultPairs[i];
                // Only the source is checked, including its Data subfolder; the destination may
                // not exist yet and is created later.
                if(Directory.Exists(srcDir)
                    && Directory.Exists(GetSrcDataDir(srcDir)))//源目录存在
                {
                    properPams.Add(resultPairs[i]);
                    properPams.Add(resultPairs[i + 1]);
                }
            }
            return properPams;
        }

        /// <summary>
        /// 获取下一个未处理目录对
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="destDir"></param>
        /// <returns></returns>
        private bool GetNextCommandPair(out string srcDir, out string destDir)
        {
            srcDir = "";
            destDir = "";
            // The box is reparsed on every call, and writing back the remainder also removes
            // invalid pairs and any odd trailing line from the UI.
            List<string> resultPairs = this.GetBatchDirectorPairs();
            if (resultPairs.Count < 2)
            {
                return false;
            }
            srcDir = resultPairs[0];
            destDir = resultPairs[1];
            resultPairs.RemoveAt(0);
            resultPairs.RemoveAt(0);
            this.SetCommandPairsToUI(resultPairs);
            return true;
        }
        /// <summary>
        /// 获取未处理目录对数
        /// </summary>
        /// <returns></returns>
        private int GetLeftCommandPairCount()
        {
            // Reparses the box, so only pairs that still pass the directory checks are counted.
            List<string> resultPairs = this.GetBatchDirectorPairs();
            return resultPairs.Count / 2;
        }

        //获取是否可以授权「开始处理」按钮
        private bool IsProcessingDataOrConfig()
        {
            return _isProcessingData || _isBuildingTopOrConfig;
        }
        //开始批处理模式
        private void StartBatchProcess()
        {
            // Only the first pair starts here; each later pair is started from
            // OnWorkerProcessFinish.
            this._isBatchProcessMode = true;
            this.CommitNextCommandPair();
        }
        //处理下一个命令，如果下一个命令存在，则返回true,否则返回false
        private bool CommitNextCommandPair()
        {
            string srcDir;
            string destDir;
            if (!this.GetNextCommandPair(out srcDir, out destDir))
            {
                // When the queue is empty the box is cleared and batch mode ends.
                this.ClearBatchCommandString();//清空UI
                this._isBatchProcessMode = false;
                return false;
            }
            this.ProcessOneCommand(srcDir, destDir);
            return true;
        }
        private void ProcessOneCommand(string srcDir, string destDir)
        {
            // No dialog here and no forcing, so the directory-count threshold decides between top
            // and config.
            this.DoCreateTopOrConfig(srcDir, destDir, false);
            _timeHelper.Start(true);
            OsgbProcessWorkerManager workerManager = new OsgbProcessWorkerManager(this);
            int threadNum = NumberHelper.ToInt(this.textThread.Text);
            // The requested thread count is checked against bounds 1 and 8 before starting
            // workers.
            threadNum = NumberHelper.VerifyRange(threadNum, 1, 8);
            string srcDataDir = GetSrcDataDir(srcDir);
            // Set before StartWorkers and cleared in OnWorkerProcessFinish, which blocks both
            // buttons in between.
            _isProcessingData = true;
            workerManager.StartWorkers(srcDataDir, destDir, threadNum);
        }
        /// <summary>
        /// Builds the status text, for example name 建顶, description 枚举根目录 and total 0 give "建顶
        /// 枚举根目录" followed only by the elapsed-time text; counts appear only when Total is above 0.
        /// </summary>
        public void OnProgress(object sender, LongTaskEventArgs e)
        {
            string strDesc = e.Description;
            if (string.IsNullOrEmpty(strDesc))
            {
                strDesc = "总数";
            }
            string label = e.Name + "  " + strDesc;
            if (e.Total > 0)
            {
                label += string.Format(":{0} 完成:{1}  ", e.Total, e.Current);
            }
            label += _timeHelper.GetUsedTimeString(e.Total, e.Current);
            lblConvertCount.Text = label;
            lblConvertCount.Refresh();
            // DoEvents keeps the window repainting during synchronous work, but it also lets
            // queued clicks run, which the busy flags guard against.
            Application.DoEvents();
        }

        //清除界面提示信息
        private void ClearLongTaskMessage()
        {
            lblConvertCount.Text = "";
            lblConvertCount.Refresh();
        }
        public void OnFinish(object sender)
        {
        }

        //是否自动关机
        private bool IsAutoShutdown()
        {
            return this.checkAutoShutDown.Checked;
        }
        //工作结束
        public void OnWorkerProcessFinish()
        {
            // The flag is cleared first because CommitNextCommandPair may immediately start the
            // next pair and set it again.
            _isProcessingData = false;
            ClearTaskTitle();
            bool isFinish = true;
            //检查是否后续还有目录要执行
            if (_isBatchProcessMode)
            {
                bool isOk = this.CommitNextCommandPair();
                if (isOk)
                {
                    isFinish = false;
                }
            }
            // In batch mode the finish message or shutdown happens only after the last pair.
            if (isFinish)
            {
                if (IsAutoShutdown())
                {
                    ShutdownSystem();
                }
                else
                {
                    MessageBox.Show("数据转换结束!");
                }
            }
        }
        //关机
        private void ShutdownSystem()
        {
            int countDownSeconds = 3;//3秒后自动关机
            // shutdown.exe with -s -t 3 asks Windows to power off after a three second countdown.
            Process.Start("C:\\Windows\\System32\\shutdown.exe ", "-s -t " + (countDownSeconds).ToString());
        }

        private void buttonExtractOsgb_Click(object sender, EventArgs e)
        {
            //搜索所有纹理目录
            OsgTopFileHelper.ExtractTextures(textSrcDir.Text, textResultDir.Text);
        }

    }
}
