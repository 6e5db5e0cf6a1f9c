/*
 * Builds a modal text prompt entirely in code: a wrapping prompt, a text box and OK/Cancel buttons
 * stacked in a three-row grid. A caller sets the prompt and initial text with ShowText, or calls
 * Show, and reads DialogResult and ResultText after the window closes. OK sets DialogResult to
 * true, which closes the dialog; Cancel and Esc set it to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralrarix.Kernel.UI
{
    /// <summary>
    /// 输入框：提示 + 文本框 + 确定/取消。Show 和 ShowText 都是模态的
    /// </summary>
    public class InputBox : Window
    {
        private TextBlock _textPrompt;
        private TextBox _textInput;

        public InputBox()
        {
            this.Width = 320;
            // The width is fixed and the height follows the content, so a long wrapping prompt
            // makes the window taller.
            this.SizeToContent = SizeToContent.Height;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var layoutRoot = new Grid();
            layoutRoot.Margin = new Thickness(10);
            layoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layoutRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _textPrompt = new TextBlock();
            _textPrompt.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(_textPrompt, 0);
            layoutRoot.Children.Add(_textPrompt);

            _textInput = new TextBox();
            _textInput.Margin = new Thickness(0, 6, 0, 0);
            Grid.SetRow(_textInput, 1);
            layoutRoot.Children.Add(_textInput);

            // IsDefault makes Enter click this button from anywhere in the window.
            var okButton = new Button { Content = "确定", Width = 75, Height = 23, IsDefault = true };
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            // Both buttons are right-aligned in the same cell; OK's right margin of 79 is Cancel's
            // width of 75 plus a gap of 4, which puts OK just left of Cancel.
            okButton.Margin = new Thickness(0, 12, 79, 0);
            okButton.Click += OKButton_Click;
            Grid.SetRow(okButton, 2);
            layoutRoot.Children.Add(okButton);

            // IsCancel: 按Esc或点击时 DialogResult = false
            var cancelButton = new Button { Content = "取消", Width = 75, Height = 23, IsCancel = true };
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            cancelButton.Margin = new Thickness(0, 12, 0, 0);
            Grid.SetRow(cancelButton, 2);
            layoutRoot.Children.Add(cancelButton);

            this.Content = layoutRoot;
            // Focus and select-all run on Loaded, when the text box is in the visual tree, so
            // typing replaces the initial text at once.
            this.Loaded += (s, e) => { _textInput.Focus(); _textInput.SelectAll(); };
        }

        /// <summary>
        /// 文本框中的文字
        /// </summary>
        public string ResultText
        {
            get { return _textInput.Text; }
        }

        /// <summary>
        /// 显示提示和初始文本（模态）
        /// </summary>
        /// <param name="title">提示信息</param>
        /// <param name="text">初始文本</param>
        public void ShowText(string title, string text)
        {
            // The same string is used for both the window caption and the prompt above the text
            // box.
            this.Title = title;
            _textPrompt.Text = title;
            _textInput.Text = text;
            this.ShowDialog();
        }

        /// <summary>
        /// 模态显示，关闭后可读 DialogResult
        /// </summary>
        public new void Show()
        {
            // The new modifier hides Window.Show rather than overriding it, so a call made through
            // a Window reference still runs the non-modal base Show.
            this.ShowDialog();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, setting DialogResult closes it; ResultText can
            // still be read afterwards.
            this.DialogResult = true;
        }
    }
}
