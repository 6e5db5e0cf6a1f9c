namespace BelviTec
{
    partial class BimProcessForm
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BimProcessForm));
            this.lblConvertCount = new System.Windows.Forms.Label();
            this.cmdResultDir = new System.Windows.Forms.Button();
            this.cmdSrcDir = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textResultDir = new System.Windows.Forms.TextBox();
            this.textSrcDir = new System.Windows.Forms.TextBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdProcess = new System.Windows.Forms.Button();
            this.radioCreateLayer = new System.Windows.Forms.RadioButton();
            this.radioMergeLayer = new System.Windows.Forms.RadioButton();
            this.textMergeName = new System.Windows.Forms.TextBox();
            this.checkOptimizeHighBuilding = new System.Windows.Forms.CheckBox();
            this.cmdMaterialGroupDir = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textMaterialGroupDir = new System.Windows.Forms.TextBox();
            this.cmdCreateMaterialGroup = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblConvertCount
            // 
            this.lblConvertCount.AutoSize = true;
            this.lblConvertCount.Location = new System.Drawing.Point(14, 202);
            this.lblConvertCount.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblConvertCount.Name = "lblConvertCount";
            this.lblConvertCount.Size = new System.Drawing.Size(0, 12);
            this.lblConvertCount.TabIndex = 37;
            // 
            // cmdResultDir
            // 
            this.cmdResultDir.Location = new System.Drawing.Point(604, 63);
            this.cmdResultDir.Margin = new System.Windows.Forms.Padding(2);
            this.cmdResultDir.Name = "cmdResultDir";
            this.cmdResultDir.Size = new System.Drawing.Size(14, 18);
            this.cmdResultDir.TabIndex = 47;
            this.cmdResultDir.TabStop = false;
            this.cmdResultDir.Text = "*";
            this.cmdResultDir.UseVisualStyleBackColor = true;
            this.cmdResultDir.Click += new System.EventHandler(this.cmdResultDir_Click);
            // 
            // cmdSrcDir
            // 
            this.cmdSrcDir.Location = new System.Drawing.Point(604, 26);
            this.cmdSrcDir.Margin = new System.Windows.Forms.Padding(2);
            this.cmdSrcDir.Name = "cmdSrcDir";
            this.cmdSrcDir.Size = new System.Drawing.Size(14, 18);
            this.cmdSrcDir.TabIndex = 46;
            this.cmdSrcDir.TabStop = false;
            this.cmdSrcDir.Text = "*";
            this.cmdSrcDir.UseVisualStyleBackColor = true;
            this.cmdSrcDir.Click += new System.EventHandler(this.cmdSrcDir_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(17, 65);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 12);
            this.label3.TabIndex = 45;
            this.label3.Text = "结果目录：";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 29);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 44;
            this.label1.Text = "源目录：";
            // 
            // textResultDir
            // 
            this.textResultDir.Location = new System.Drawing.Point(82, 62);
            this.textResultDir.Margin = new System.Windows.Forms.Padding(2);
            this.textResultDir.Name = "textResultDir";
            this.textResultDir.Size = new System.Drawing.Size(518, 21);
            this.textResultDir.TabIndex = 43;
            this.textResultDir.Text = "E:\\web_demodata\\bim";
            // 
            // textSrcDir
            // 
            this.textSrcDir.Location = new System.Drawing.Point(82, 25);
            this.textSrcDir.Margin = new System.Windows.Forms.Padding(2);
            this.textSrcDir.Name = "textSrcDir";
            this.textSrcDir.Size = new System.Drawing.Size(518, 21);
            this.textSrcDir.TabIndex = 42;
            this.textSrcDir.Text = "D:\\Temp\\bim\\test";
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(550, 180);
            this.cmdCancel.Margin = new System.Windows.Forms.Padding(2);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(69, 32);
            this.cmdCancel.TabIndex = 55;
            this.cmdCancel.Text = "退出";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdProcess
            // 
            this.cmdProcess.Location = new System.Drawing.Point(451, 180);
            this.cmdProcess.Margin = new System.Windows.Forms.Padding(2);
            this.cmdProcess.Name = "cmdProcess";
            this.cmdProcess.Size = new System.Drawing.Size(69, 32);
            this.cmdProcess.TabIndex = 54;
            this.cmdProcess.Text = "开始处理";
            this.cmdProcess.UseVisualStyleBackColor = true;
            this.cmdProcess.Click += new System.EventHandler(this.cmdProcess_Click);
            // 
            // radioCreateLayer
            // 
            this.radioCreateLayer.AutoSize = true;
            this.radioCreateLayer.Checked = true;
            this.radioCreateLayer.Location = new System.Drawing.Point(21, 105);
            this.radioCreateLayer.Name = "radioCreateLayer";
            this.radioCreateLayer.Size = new System.Drawing.Size(143, 16);
            this.radioCreateLayer.TabIndex = 56;
            this.radioCreateLayer.TabStop = true;
            this.radioCreateLayer.Text = "每个文件创建单独图层";
            this.radioCreateLayer.UseVisualStyleBackColor = true;
            this.radioCreateLayer.CheckedChanged += new System.EventHandler(this.radioCreateLayer_CheckedChanged);
            // 
            // radioMergeLayer
            // 
            this.radioMergeLayer.AutoSize = true;
            this.radioMergeLayer.Location = new System.Drawing.Point(195, 105);
            this.radioMergeLayer.Name = "radioMergeLayer";
            this.radioMergeLayer.Size = new System.Drawing.Size(107, 16);
            this.radioMergeLayer.TabIndex = 57;
            this.radioMergeLayer.Text = "合并到一个图层";
            this.radioMergeLayer.UseVisualStyleBackColor = true;
            this.radioMergeLayer.CheckedChanged += new System.EventHandler(this.radioMergeLayer_CheckedChanged);
            // 
            // textMergeName
            // 
            this.textMergeName.Location = new System.Drawing.Point(322, 102);
            this.textMergeName.Name = "textMergeName";
            this.textMergeName.Size = new System.Drawing.Size(278, 21);
            this.textMergeName.TabIndex = 58;
            this.textMergeName.Visible = false;
            // 
            // checkOptimizeHighBuilding
            // 
            this.checkOptimizeHighBuilding.AutoSize = true;
            this.checkOptimizeHighBuilding.Location = new System.Drawing.Point(21, 143);
            this.checkOptimizeHighBuilding.Name = "checkOptimizeHighBuilding";
            this.checkOptimizeHighBuilding.Size = new System.Drawing.Size(120, 16);
            this.checkOptimizeHighBuilding.TabIndex = 59;
            this.checkOptimizeHighBuilding.TabStop = false;
            this.checkOptimizeHighBuilding.Text = "优化城市高层建筑";
            this.checkOptimizeHighBuilding.UseVisualStyleBackColor = true;
            // 
            // cmdMaterialGroupDir
            // 
            this.cmdMaterialGroupDir.Location = new System.Drawing.Point(704, 58);
            this.cmdMaterialGroupDir.Margin = new System.Windows.Forms.Padding(2);
            this.cmdMaterialGroupDir.Name = "cmdMaterialGroupDir";
            this.cmdMaterialGroupDir.Size = new System.Drawing.Size(14, 18);
            this.cmdMaterialGroupDir.TabIndex = 62;
            this.cmdMaterialGroupDir.TabStop = false;
            this.cmdMaterialGroupDir.Text = "*";
            this.cmdMaterialGroupDir.UseVisualStyleBackColor = true;
            this.cmdMaterialGroupDir.Click += new System.EventHandler(this.cmdMaterialGroupDir_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(638, 28);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 61;
            this.label2.Text = "材质分组：";
            // 
            // textMaterialGroupDir
            // 
            this.textMaterialGroupDir.Location = new System.Drawing.Point(703, 25);
            this.textMaterialGroupDir.Margin = new System.Windows.Forms.Padding(2);
            this.textMaterialGroupDir.Name = "textMaterialGroupDir";
            this.textMaterialGroupDir.Size = new System.Drawing.Size(272, 21);
            this.textMaterialGroupDir.TabIndex = 60;
            // 
            // cmdCreateMaterialGroup
            // 
            this.cmdCreateMaterialGroup.Location = new System.Drawing.Point(729, 53);
            this.cmdCreateMaterialGroup.Margin = new System.Windows.Forms.Padding(2);
            this.cmdCreateMaterialGroup.Name = "cmdCreateMaterialGroup";
            this.cmdCreateMaterialGroup.Size = new System.Drawing.Size(69, 28);
            this.cmdCreateMaterialGroup.TabIndex = 63;
            this.cmdCreateMaterialGroup.Text = "生成分组";
            this.cmdCreateMaterialGroup.UseVisualStyleBackColor = true;
            this.cmdCreateMaterialGroup.Click += new System.EventHandler(this.cmdCreateMaterialGroup_Click);
            // 
            // BimProcessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(990, 229);
            this.Controls.Add(this.cmdCreateMaterialGroup);
            this.Controls.Add(this.cmdMaterialGroupDir);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textMaterialGroupDir);
            this.Controls.Add(this.checkOptimizeHighBuilding);
            this.Controls.Add(this.textMergeName);
            this.Controls.Add(this.radioMergeLayer);
            this.Controls.Add(this.radioCreateLayer);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdProcess);
            this.Controls.Add(this.cmdResultDir);
            this.Controls.Add(this.cmdSrcDir);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textResultDir);
            this.Controls.Add(this.textSrcDir);
            this.Controls.Add(this.lblConvertCount);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BimProcessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ToolTitle;
            this.Load += new System.EventHandler(this.BimProcessForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button cmdMaterialGroupDir;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textMaterialGroupDir;
        private System.Windows.Forms.Button cmdCreateMaterialGroup;
    }
}
