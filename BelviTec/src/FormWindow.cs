/*
 * Main form: the create button has the file manager check every file object, and builds xz files
 * only when no error is reported.
 */
using System;
using System.Windows.Forms;

namespace BelviTec
{
    public partial class FormWindow : Form
    {
        /// <summary>
        /// 文件管理器
        /// </summary>
        FileObjectManager _fileMgr;
        public FormWindow()
        {
            InitializeComponent();
            MessageBoxHelper.Init();
            FileMessageAppendFormHelper.Init();
            _fileMgr = new FileObjectManager();
        }

        private void buttonCreateXz_Click(object sender, EventArgs e)
        {
            // CheckInvalid returns true only when the check reported no error.
            if(!CheckInvalid()) return;
            _fileMgr.CreateXzForFiles();
        }
        /// <summary>
        /// 有效性
        /// </summary>
        /// <returns></returns>
        bool CheckInvalid()
        {
            // Null means every file object passed; any other string is shown as an error and stops
            // the run.
            string error = _fileMgr.CheckAllFileObjectValidity();
            if (null != error)
            {
                string title = "有效性检查,错误";
                MessageBoxHelper.ShowError(error, title);
                return false;
            }
            return true;
        }
    }
}
