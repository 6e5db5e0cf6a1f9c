/*
 * A modal dialog that asks for an application token. The constructor stores the application name,
 * which is used both in the prompt and in the check, and InitializeComponent lays out the
 * controls. OK passes the trimmed token to SV.Vtk, and the dialog closes with DialogResult.OK only
 * when that call returns true. Otherwise it stays open and shows an error message; Cancel or Esc
 * closes it with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Ralrarix.Kernel.Safe;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 应用授权令牌输入对话框
    /// 输入的令牌交给SV.Vtk校验，校验通过时由它写入注册表；对话框本身不保存任何内容
    /// </summary>
    public class AppTokenRegisterForm : Form
    {
        private string _appName;

        private Label _promptLabel;
        private TextBox _tokenTextBox;
        private Label _resultLabel;
        private Button _okButton;
        private Button _cancelButton;

        public AppTokenRegisterForm(string appName)
        {
            _appName = appName;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            _promptLabel = new Label();
            _tokenTextBox = new TextBox();
            _resultLabel = new Label();
            _okButton = new Button();
            _cancelButton = new Button();

            _promptLabel.Location = new Point(12, 12);
            _promptLabel.Size = new Size(420, 20);
            _promptLabel.Text = "请输入 " + _appName + " 的授权令牌：";

            _tokenTextBox.Location = new Point(12, 36);
            _tokenTextBox.Size = new Size(420, 21);

            _resultLabel.Location = new Point(12, 64);
            _resultLabel.Size = new Size(260, 20);
            _resultLabel.ForeColor = Color.Red;

            _okButton.Location = new Point(276, 62);
            _okButton.Size = new Size(75, 23);
            _okButton.Text = "确定";
            _okButton.Click += new EventHandler(OkButton_Click);

            _cancelButton.Location = new Point(357, 62);
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.Text = "取消";
            _cancelButton.DialogResult = DialogResult.Cancel;

            this.AcceptButton = _okButton;
            this.CancelButton = _cancelButton;
            this.ClientSize = new Size(444, 96);
            this.Controls.Add(_promptLabel);
            this.Controls.Add(_tokenTextBox);
            this.Controls.Add(_resultLabel);
            this.Controls.Add(_okButton);
            this.Controls.Add(_cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "授权";
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            string token = _tokenTextBox.Text.Trim();
            // An empty entry does nothing: no check is made and no message is shown.
            if (token == "")
                return;

            // 校验通过时SV.Vtk把令牌写入注册表
            if (SV.Vtk(_appName, token))
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            _resultLabel.Text = "令牌无效";
        }
    }
}
