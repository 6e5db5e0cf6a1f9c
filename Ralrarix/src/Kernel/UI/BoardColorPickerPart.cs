/*
 * A colour picker control that lets the user edit a working colour, InternalColor, and copies it
 * to SelectedColor only when the template's ButtonDone is clicked. Setting SelectedColor from
 * outside resets InternalColor to match. The _ignoreChanged flag keeps that Done copy from being
 * written back into InternalColor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    public class BoardColorPickerPart : Control
    {
        public BoardColorPickerPart()
        {
            DefaultStyleKey = typeof(BoardColorPickerPart);
        }

        /// <summary>
        /// The applied template needs a Button named ButtonDone, because the result of
        /// GetTemplateChild is cast and its Click event hooked straight away.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _buttonDone = (Button)GetTemplateChild("ButtonDone");
            _buttonDone.Click += ButtonDone_Click;
        }

        private Button _buttonDone;

        /// <summary>
        /// Commits the working colour. The flag is cleared again afterwards because when
        /// InternalColor already equals SelectedColor, no callback runs to clear it.
        /// </summary>
        void ButtonDone_Click(object sender, RoutedEventArgs e)
        {
            _ignoreChanged = true;
            SelectedColor = InternalColor;
            _ignoreChanged = false;
        }

        private bool _ignoreChanged = false;

        #region SelectedColor

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor",
                typeof(Color), typeof(BoardColorPickerPart), new PropertyMetadata(Colors.White, OnSelectedColorChanged));

        /// <summary>
        /// A change from outside replaces the working colour, discarding any uncommitted edit.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as BoardColorPickerPart;
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            Color newValue = (Color)e.NewValue;
            target.InternalColor = newValue;
        }
        #endregion

        /// <summary>
        /// The working colour is reset from SelectedColor on each outside change and copied into it
        /// by ButtonDone. It has no change callback of its own.
        /// </summary>
        internal Color InternalColor
        {
            get
            {
                return (Color)GetValue(InternalColorProperty);
            }
            set
            {
                SetValue(InternalColorProperty, value);
            }
        }

        internal static readonly DependencyProperty InternalColorProperty =
            DependencyProperty.Register("InternalColor",
                typeof(Color), typeof(BoardColorPickerPart), new PropertyMetadata(Colors.White));
    }
}
