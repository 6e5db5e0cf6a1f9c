namespace IxneVex
{
    partial class OsgbProcessForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OsgbProcessForm));
            this.lblConvertCount = new System.Windows.Forms.Label();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdProcess = new System.Windows.Forms.Button();
            this.buttonConfig = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textThread = new System.Windows.Forms.TextBox();
            this.checkBuildTop = new System.Windows.Forms.CheckBox();
            this.textMinDirCount = new System.Windows.Forms.TextBox();
            this.checkAutoShutDown = new System.Windows.Forms.CheckBox();
            this.buttonExtractOsgb = new System.Windows.Forms.Button();
            this.textMaxLevel = new System.Windows.Forms.TextBox();
            this.labelMaxLevel = new System.Windows.Forms.Label();
            this.tabDataSource = new System.Windows.Forms.TabControl();
            this.tabItemDirectory = new System.Windows.Forms.TabPage();
            this.cmdResultDir = new System.Windows.Forms.Button();
            this.cmdSrcDir = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textResultDir = new System.Windows.Forms.TextBox();
            this.textSrcDir = new System.Windows.Forms.TextBox();
            this.tabItemBatch = new System.Windows.Forms.TabPage();
            this.textBatch = new System.Windows.Forms.TextBox();
            this.checkUseHighQuality = new System.Windows.Forms.CheckBox();
            this.tabDataSource.SuspendLayout();
            this.tabItemDirectory.SuspendLayout();
            this.tabItemBatch.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblConvertCount
            // 
            this.lblConvertCount.AutoSize = true;
            this.lblConvertCount.Location = new System.Drawing.Point(16, 270);
            this.lblConvertCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblConvertCount.Name = "lblConvertCount";
            this.lblConvertCount.Size = new System.Drawing.Size(0, 12);
            this.lblConvertCount.TabIndex = 36;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(555, 226);
            this.cmdCancel.Margin = new System.Windows.Forms.Padding(2);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(69, 32);
            this.cmdCancel.TabIndex = 7;
            this.cmdCancel.Text = "退出";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdProcess
            // 
            this.cmdProcess.Location = new System.Drawing.Point(456, 226);
            this.cmdProcess.Margin = new System.Windows.Forms.Padding(2);
            this.cmdProcess.Name = "cmdProcess";
            this.cmdProcess.Size = new System.Drawing.Size(69, 32);
            this.cmdProcess.TabIndex = 6;
            this.cmdProcess.Text = "开始处理";
            this.cmdProcess.UseVisualStyleBackColor = true;
            this.cmdProcess.Click += new System.EventHandler(this.cmdProcess_Click);
            // 
            // buttonConfig
            // 
            this.buttonConfig.Location = new System.Drawing.Point(9, 226);
            this.buttonConfig.Margin = new System.Windows.Forms.Padding(2);
            this.buttonConfig.Name = "buttonConfig";
            this.buttonConfig.Size = new System.Drawing.Size(82, 32);
            this.buttonConfig.TabIndex = 5;
            this.buttonConfig.Text = "只建顶";
            this.buttonConfig.UseVisualStyleBackColor = true;
            this.buttonConfig.Click += new System.EventHandler(this.buttonConfig_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 156);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 49;
            this.label2.Text = "并发线程数";
            // 
            // textThread
            // 
            this.textThread.Location = new System.Drawing.Point(79, 152);
            this.textThread.Name = "textThread";
            this.textThread.Size = new System.Drawing.Size(36, 21);
            this.textThread.TabIndex = 3;
            this.textThread.Text = "4";
            // 
            // checkBuildTop
            // 
            this.checkBuildTop.AutoSize = true;
            this.checkBuildTop.Checked = true;
            this.checkBuildTop.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBuildTop.Location = new System.Drawing.Point(148, 156);
            this.checkBuildTop.Name = "checkBuildTop";
            this.checkBuildTop.Size = new System.Drawing.Size(132, 16);
            this.checkBuildTop.TabIndex = 51;
            this.checkBuildTop.TabStop = false;
            this.checkBuildTop.Text = "超过目录数自动建顶";
            this.checkBuildTop.UseVisualStyleBackColor = true;
            // 
            // textMinDirCount
            // 
            this.textMinDirCount.Location = new System.Drawing.Point(281, 152);
            this.textMinDirCount.Name = "textMinDirCount";
            this.textMinDirCount.Size = new System.Drawing.Size(53, 21);
            this.textMinDirCount.TabIndex = 4;
            this.textMinDirCount.Text = "32";
            // 
            // checkAutoShutDown
            // 
            this.checkAutoShutDown.AutoSize = true;
            this.checkAutoShutDown.Location = new System.Drawing.Point(485, 156);
            this.checkAutoShutDown.Name = "checkAutoShutDown";
            this.checkAutoShutDown.Size = new System.Drawing.Size(120, 16);
            this.checkAutoShutDown.TabIndex = 53;
            this.checkAutoShutDown.TabStop = false;
            this.checkAutoShutDown.Text = "处理结束自动关机";
            this.checkAutoShutDown.UseVisualStyleBackColor = true;
            // 
            // buttonExtractOsgb
            // 
            this.buttonExtractOsgb.Location = new System.Drawing.Point(230, 226);
            this.buttonExtractOsgb.Margin = new System.Windows.Forms.Padding(2);
            this.buttonExtractOsgb.Name = "buttonExtractOsgb";
            this.buttonExtractOsgb.Size = new System.Drawing.Size(82, 32);
            this.buttonExtractOsgb.TabIndex = 54;
            this.buttonExtractOsgb.Text = "Texture";
            this.buttonExtractOsgb.UseVisualStyleBackColor = true;
            this.buttonExtractOsgb.Visible = false;
            this.buttonExtractOsgb.Click += new System.EventHandler(this.buttonExtractOsgb_Click);
            // 
            // textMaxLevel
            // 
            this.textMaxLevel.Location = new System.Drawing.Point(79, 189);
            this.textMaxLevel.Name = "textMaxLevel";
            this.textMaxLevel.Size = new System.Drawing.Size(36, 21);
            this.textMaxLevel.TabIndex = 56;
            // 
            // labelMaxLevel
            // 
            this.labelMaxLevel.AutoSize = true;
            this.labelMaxLevel.Location = new System.Drawing.Point(10, 193);
            this.labelMaxLevel.Name = "labelMaxLevel";
            this.labelMaxLevel.Size = new System.Drawing.Size(53, 12);
            this.labelMaxLevel.TabIndex = 55;
            this.labelMaxLevel.Text = "最大层级";
            // 
            // tabDataSource
            // 
            this.tabDataSource.Controls.Add(this.tabItemDirectory);
            this.tabDataSource.Controls.Add(this.tabItemBatch);
            this.tabDataSource.Location = new System.Drawing.Point(6, 8);
            this.tabDataSource.Name = "tabDataSource";
            this.tabDataSource.SelectedIndex = 0;
            this.tabDataSource.Size = new System.Drawing.Size(624, 130);
            this.tabDataSource.TabIndex = 3;
            this.tabDataSource.TabStop = false;
            // 
            // tabItemDirectory
            // 
            this.tabItemDirectory.BackColor = System.Drawing.Color.Transparent;
            this.tabItemDirectory.Controls.Add(this.cmdResultDir);
            this.tabItemDirectory.Controls.Add(this.cmdSrcDir);
            this.tabItemDirectory.Controls.Add(this.label3);
            this.tabItemDirectory.Controls.Add(this.label1);
            this.tabItemDirectory.Controls.Add(this.textResultDir);
            this.tabItemDirectory.Controls.Add(this.textSrcDir);
            this.tabItemDirectory.Location = new System.Drawing.Point(4, 22);
            this.tabItemDirectory.Name = "tabItemDirectory";
            this.tabItemDirectory.Padding = new System.Windows.Forms.Padding(3);
            this.tabItemDirectory.Size = new System.Drawing.Size(616, 104);
            this.tabItemDirectory.TabIndex = 0;
            this.tabItemDirectory.Text = "目录";
            // 
            // cmdResultDir
            // 
            this.cmdResultDir.Location = new System.Drawing.Point(593, 59);
            this.cmdResultDir.Margin = new System.Windows.Forms.Padding(2);
            this.cmdResultDir.Name = "cmdResultDir";
            this.cmdResultDir.Size = new System.Drawing.Size(14, 18);
            this.cmdResultDir.TabIndex = 41;
            this.cmdResultDir.TabStop = false;
            this.cmdResultDir.Text = "*";
            this.cmdResultDir.UseVisualStyleBackColor = true;
            this.cmdResultDir.Click += new System.EventHandler(this.cmdResultDir_Click);
            // 
            // cmdSrcDir
            // 
            this.cmdSrcDir.Location = new System.Drawing.Point(593, 18);
            this.cmdSrcDir.Margin = new System.Windows.Forms.Padding(2);
            this.cmdSrcDir.Name = "cmdSrcDir";
            this.cmdSrcDir.Size = new System.Drawing.Size(14, 18);
            this.cmdSrcDir.TabIndex = 40;
            this.cmdSrcDir.TabStop = false;
            this.cmdSrcDir.Text = "*";
            this.cmdSrcDir.UseVisualStyleBackColor = true;
            this.cmdSrcDir.Click += new System.EventHandler(this.cmdSrcDir_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 61);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 38;
            this.label3.Text = "结果目录：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 21);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 37;
            this.label1.Text = "源目录：";
            // 
            // textResultDir
            // 
            this.textResultDir.Location = new System.Drawing.Point(71, 58);
            this.textResultDir.Margin = new System.Windows.Forms.Padding(2);
            this.textResultDir.Name = "textResultDir";
            this.textResultDir.Size = new System.Drawing.Size(518, 21);
            this.textResultDir.TabIndex = 2;
            this.textResultDir.Text = "E:\\web_demodata\\osgb\\hunan1ce\\0407";
            // 
            // textSrcDir
            // 
            this.textSrcDir.Location = new System.Drawing.Point(71, 17);
            this.textSrcDir.Margin = new System.Windows.Forms.Padding(2);
            this.textSrcDir.Name = "textSrcDir";
            this.textSrcDir.Size = new System.Drawing.Size(518, 21);
            this.textSrcDir.TabIndex = 1;
            this.textSrcDir.Text = "M:\\Data_Projects\\2024\\03261ce\\0407";
            // 
            // tabItemBatch
            // 
            this.tabItemBatch.BackColor = System.Drawing.Color.Transparent;
            this.tabItemBatch.Controls.Add(this.textBatch);
            this.tabItemBatch.Location = new System.Drawing.Point(4, 22);
            this.tabItemBatch.Name = "tabItemBatch";
            this.tabItemBatch.Padding = new System.Windows.Forms.Padding(3);
            this.tabItemBatch.Size = new System.Drawing.Size(616, 104);
            this.tabItemBatch.TabIndex = 1;
            this.tabItemBatch.Text = "批量";
            // 
            // textBatch
            // 
            this.textBatch.Location = new System.Drawing.Point(7, 7);
            this.textBatch.Multiline = true;
            this.textBatch.Name = "textBatch";
            this.textBatch.Size = new System.Drawing.Size(603, 90);
            this.textBatch.TabIndex = 0;
            // 
            // checkUseHighQuality
            // 
            this.checkUseHighQuality.AutoSize = true;
            this.checkUseHighQuality.Location = new System.Drawing.Point(148, 194);
            this.checkUseHighQuality.Name = "checkUseHighQuality";
            this.checkUseHighQuality.Size = new System.Drawing.Size(108, 16);
            this.checkUseHighQuality.TabIndex = 57;
            this.checkUseHighQuality.TabStop = false;
            this.checkUseHighQuality.Text = "保持高清分辨率";
            this.checkUseHighQuality.UseVisualStyleBackColor = true;
            // 
            // OsgbProcessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 295);
            this.Controls.Add(this.checkUseHighQuality);
            this.Controls.Add(this.tabDataSource);
            this.Controls.Add(this.textMaxLevel);
            this.Controls.Add(this.labelMaxLevel);
            this.Controls.Add(this.buttonExtractOsgb);
            this.Controls.Add(this.checkAutoShutDown);
            this.Controls.Add(this.textMinDirCount);
            this.Controls.Add(this.checkBuildTop);
            this.Controls.Add(this.textThread);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonConfig);
            this.Controls.Add(this.lblConvertCount);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdProcess);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OsgbProcessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ralrarix Osgb工具";
            this.Load += new System.EventHandler(this.OsgbProcessForm_Load);
            this.tabDataSource.ResumeLayout(false);
            this.tabItemDirectory.ResumeLayout(false);
            this.tabItemDirectory.PerformLayout();
            this.tabItemBatch.ResumeLayout(false);
            this.tabItemBatch.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblConvertCount;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdProcess;
        private System.Windows.Forms.Button buttonConfig;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textThread;
        private System.Windows.Forms.CheckBox checkBuildTop;
        private System.Windows.Forms.TextBox textMinDirCount;
        private System.Windows.Forms.CheckBox checkAutoShutDown;
        private System.Windows.Forms.Button buttonExtractOsgb;
        private System.Windows.Forms.TextBox textMaxLevel;
        private System.Windows.Forms.Label labelMaxLevel;
        private System.Windows.Forms.TabControl tabDataSource;
        private System.Windows.Forms.TabPage tabItemDirectory;
        private System.Windows.Forms.Button cmdResultDir;
        private System.Windows.Forms.Button cmdSrcDir;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textResultDir;
        private System.Windows.Forms.TextBox textSrcDir;
        private System.Windows.Forms.TabPage tabItemBatch;
        private System.Windows.Forms.TextBox textBatch;
        private System.Windows.Forms.CheckBox checkUseHighQuality;

        private Ralrarix.ToolLib.LongTaskTimeHelper _timeHelper = new Ralrarix.ToolLib.LongTaskTimeHelper();
    }
}
