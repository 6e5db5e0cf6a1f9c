/*
 * Shows a caller-supplied control in a modal window with OK and Cancel buttons, or with one
 * centred close button when isYesNo is false. The constructor stores the control and an optional
 * close callback, puts the control into ContentRoot, then hooks Closing. Show blocks until the
 * window closes, after which IsYes reads the result. The callback runs on each close attempt and
 * can stop it by returning false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    public partial class CommonContainerDialog : Window
    {
        private Control _contentControl = null;
        private Func<CommonContainerDialog, bool> _beforeDialogCloseCallback = null;

        /// <summary>
        /// beforeDialogCloseCallback may be null; then closing is never blocked.
        /// </summary>
        public CommonContainerDialog(string title, bool isYesNo, Control contentControl, Func<CommonContainerDialog, bool> beforeDialogCloseCallback = null)
        {
            InitializeComponent();

            _contentControl = contentControl;
            _beforeDialogCloseCallback = beforeDialogCloseCallback;

            InitUI(title, isYesNo, contentControl);

            this.Closing += CommonContainerDialog_Closing;
        }

        /// <summary>
        /// This hides Window.Show and calls ShowDialog instead, so the caller waits until the
        /// dialog closes.
        /// </summary>
        public void Show()
        {
            this.ShowDialog();    
        }

        private void CommonContainerDialog_Closing(object sender, CancelEventArgs e)
        {
            if (null != _beforeDialogCloseCallback)
            {
                // Returning false cancels the close and keeps the dialog open.
                if (!_beforeDialogCloseCallback(this))
                {
                    e.Cancel = true;
                }
            }
        }

        public Control ContentControl
        {
            get
            {
                return _contentControl;
            }
        }

        /// <summary>
        /// Returns false when no result was set, for example when the window is closed from its
        /// title bar.
        /// </summary>
        public bool IsYes
        {
            get
            {
                if (!this.DialogResult.HasValue)
                {
                    return false;
                }

                return this.DialogResult.Value;
            }
        }

        private void InitUI(string title, bool isYesNo, Control contentControl)
        {
            this.Title = title;
            
            // An alpha of 0 makes the control's background fully transparent, so the window's
            // background shows through.
            contentControl.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            contentControl.HorizontalAlignment = HorizontalAlignment.Center;
            contentControl.VerticalAlignment = VerticalAlignment.Center;
            
            ContentRoot.Children.Clear();
            ContentRoot.Children.Add(contentControl);
            ContentRoot.UpdateLayout();

            if (false == isYesNo)
            {
                OKButton.Visibility = Visibility.Collapsed;
                CancelButton.Content = "关闭";
                CancelButton.HorizontalAlignment = HorizontalAlignment.Center;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, which raises Closing and so runs
            // the callback.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
