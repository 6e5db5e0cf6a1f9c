/*
 * A four-channel colour editor control that keeps a SelectedColor dependency property and four
 * byte properties A, R, G and B in step. It also keeps four gradient brushes that show, for each
 * channel, the range of colours that channel could give. Setting SelectedColor splits it into the
 * channels, and setting a channel rebuilds SelectedColor through SelectColor. One shared flag,
 * _ignoreChanged, stops each of these writes from bouncing back through the other property's
 * change callback. After a change to R, G, B or SelectedColor, SetStopColors recolours the brushes
 * from the current R, G and B.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ralrarix.Kernel.UI
{
    public class ARGBColorPickerPart : Control
    {
        public ARGBColorPickerPart()
        {
            DefaultStyleKey = typeof(ARGBColorPickerPart);

            // Each brush starts with two stops at offsets 0 and 1. SetStopColors later overwrites
            // only the colours of stops 0 and 1, so each collection needs at least these two
            // stops.
            ABrush = new LinearGradientBrush();
            ABrush.GradientStops = new GradientStopCollection
            {
                new GradientStop(),
                new GradientStop { Offset = 1.0 }
            };

            RBrush = new LinearGradientBrush();
            RBrush.GradientStops = new GradientStopCollection
            {
                new GradientStop(),
                new GradientStop { Offset = 1.0 }
            };

            GBrush = new LinearGradientBrush();
            GBrush.GradientStops = new GradientStopCollection
            {
                new GradientStop(),
                new GradientStop { Offset = 1.0 }
            };

            BBrush = new LinearGradientBrush();
            BBrush.GradientStops = new GradientStopCollection
            {
                new GradientStop(),
                new GradientStop { Offset = 1.0 }
            };
        }

        /// <summary>
        /// Set just before this control writes one of its own dependency properties, so the
        /// callback raised by that write returns at once and clears the flag instead of passing the
        /// change on again. It is a single bool shared by SelectedColor and all four channels, so
        /// it marks one suppressed write at a time.
        /// </summary>
        private bool _ignoreChanged = false;

        /// <summary>
        /// Combines the four current channel values into SelectedColor. Callers set _ignoreChanged
        /// first, so OnSelectedColorChanged does not split the colour back into the channels.
        /// </summary>
        private void SelectColor()
        {
            SelectedColor = Color.FromArgb(A, R, G, B);
        }

        #region SelectedColor

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor",
                typeof(Color), typeof(ARGBColorPickerPart), new PropertyMetadata(Colors.White, OnSelectedColorChanged));

        /// <summary>
        /// Handles a SelectedColor change from outside by copying each component into A, R, G and
        /// B, then recolouring the brushes. Example: changing white to (128, 10, 20, 30) writes
        /// A=128, R=10, G=20 and B=30, and each of those channel callbacks finds the guard set,
        /// clears it and returns without calling SelectColor.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ARGBColorPickerPart;
            // The flag is true when this change came from SelectColor inside a channel callback.
            // It is consumed here, so the next outside change is handled normally.
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            Color newValue = (Color)e.NewValue;
            // The guard is set again before each channel write because each channel callback
            // clears it, so none of them writes SelectedColor back. A channel that already holds
            // its value raises no callback, so the guard is cleared after the last write.
            target._ignoreChanged = true;
            target.A = newValue.A;
            target._ignoreChanged = true;
            target.R = newValue.R;
            target._ignoreChanged = true;
            target.G = newValue.G;
            target._ignoreChanged = true;
            target.B = newValue.B;
            target._ignoreChanged = false;

            // The channel callbacks were suppressed, so the brushes are recoloured here once for
            // the new R, G and B.
            target.SetStopColors();
        }

        #endregion

        #region A Color value

        public byte A
        {
            get
            {
                return (byte)GetValue(AProperty);
            }
            set
            {
                SetValue(AProperty, value);
            }
        }

        public static readonly DependencyProperty AProperty =
            DependencyProperty.Register("A",
                typeof(byte), typeof(ARGBColorPickerPart), new PropertyMetadata((byte)255, OnAChanged));

        /// <summary>
        /// Unless this is a write from OnSelectedColorChanged, rebuilds SelectedColor from the
        /// channels. The guard is set before SelectColor, so the resulting SelectedColor callback
        /// clears it and returns without rewriting the channels. SetStopColors is not called here
        /// because no stop colour depends on A.
        /// </summary>
        private static void OnAChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ARGBColorPickerPart;
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            target._ignoreChanged = true;
            byte newA = (byte)e.NewValue;

            if (newA < 0 || newA > 255)
            {
                target.A = (byte)e.OldValue;
                return;
            }

            target.SelectColor();
        }

        #endregion

        #region R Color value

        public byte R
        {
            get
            {
                return (byte)GetValue(RProperty);
            }
            set
            {
                SetValue(RProperty, value);
            }
        }

        public static readonly DependencyProperty RProperty =
            DependencyProperty.Register("R",
                typeof(byte), typeof(ARGBColorPickerPart), new PropertyMetadata((byte)255, OnRChanged));

        /// <summary>
        /// Same flow as OnAChanged. R appears in the stops of ABrush, GBrush and BBrush, so the
        /// brushes are recoloured after SelectedColor is rebuilt.
        /// </summary>
        private static void OnRChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ARGBColorPickerPart;
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            target._ignoreChanged = true;
            byte newR = (byte)e.NewValue;

            if (newR < 0 || newR > 255)
            {
                target.R = (byte)e.OldValue;
                return;
            }
            target.SelectColor();
            target.SetStopColors();
        }

        #endregion

        #region G Color value

        public byte G
        {
            get
            {
                return (byte)GetValue(GProperty);
            }
            set
            {
                SetValue(GProperty, value);
            }
        }

        public static readonly DependencyProperty GProperty =
            DependencyProperty.Register("G",
                typeof(byte), typeof(ARGBColorPickerPart), new PropertyMetadata((byte)255, OnGChanged));

        /// <summary>
        /// Same flow as OnRChanged; G appears in the stops of ABrush, RBrush and BBrush.
        /// </summary>
        private static void OnGChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ARGBColorPickerPart;
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            target._ignoreChanged = true;
            byte newG = (byte)e.NewValue;

            if (newG < 0 || newG > 255)
            {
                target.G = (byte)e.OldValue;
                return;
            }
            target.SelectColor();
            target.SetStopColors();
        }

        #endregion

        #region B Color value

        public byte B
        {
            get
            {
                return (byte)GetValue(BProperty);
            }
            set
            {
                SetValue(BProperty, value);
            }
        }

        public static readonly DependencyProperty BProperty =
            DependencyProperty.Register("B",
                typeof(byte), typeof(ARGBColorPickerPart), new PropertyMetadata((byte)255, OnBChanged));

        /// <summary>
        /// Same flow as OnRChanged; B appears in the stops of ABrush, RBrush and GBrush.
        /// </summary>
        private static void OnBChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as ARGBColorPickerPart;
            if (target._ignoreChanged)
            {
                target._ignoreChanged = false;
                return;
            }

            target._ignoreChanged = true;
            byte newB = (byte)e.NewValue;

            if (newB < 0 || newB > 255)
            {
                target.B = (byte)e.OldValue;
                return;
            }

            target.SelectColor();
            target.SetStopColors();
        }

        #endregion

        #region ABrush dependency property holder

        /// <summary>
        /// Holds the alpha brush made in the constructor. The property has no change callback, so a
        /// replacement brush keeps its own colours until the next SetStopColors, which indexes
        /// stops 0 and 1.
        /// </summary>
        internal LinearGradientBrush ABrush
        {
            get { return (LinearGradientBrush)GetValue(ABrushProperty); }
            set { SetValue(ABrushProperty, value); }
        }

        internal static readonly DependencyProperty ABrushProperty =
            DependencyProperty.Register("ABrush",
                typeof(LinearGradientBrush), typeof(ARGBColorPickerPart));

        #endregion

        #region RBrush dependency property holder

        internal LinearGradientBrush RBrush
        {
            get { return (LinearGradientBrush)GetValue(RBrushProperty); }
            set { SetValue(RBrushProperty, value); }
        }

        internal static readonly DependencyProperty RBrushProperty =
            DependencyProperty.Register("RBrush",
                typeof(LinearGradientBrush), typeof(ARGBColorPickerPart));

        #endregion

        #region GBrush dependency property holder

        internal LinearGradientBrush GBrush
        {
            get { return (LinearGradientBrush)GetValue(GBrushProperty); }
            set { SetValue(GBrushProperty, value); }
        }

        internal static readonly DependencyProperty GBrushProperty =
            DependencyProperty.Register("GBrush",
                typeof(LinearGradientBrush), typeof(ARGBColorPickerPart));

        #endregion

        #region BBrush dependency property holder

        internal LinearGradientBrush BBrush
        {
            get { return (LinearGradientBrush)GetValue(BBrushProperty); }
            set { SetValue(BBrushProperty, value); }
        }

        internal static readonly DependencyProperty BBrushProperty =
            DependencyProperty.Register("BBrush",
                typeof(LinearGradientBrush), typeof(ARGBColorPickerPart));

        #endregion

        /// <summary>
        /// Makes each channel brush run from that channel at 0 to that channel at 255, with the
        /// other components fixed at their current values. ABrush runs from transparent to opaque
        /// in the current RGB. Example: with R=200, G=100, B=50, RBrush goes from (255,0,100,50) to
        /// (255,255,100,50) and ABrush from (0,200,100,50) to (255,200,100,50). Every stop in the
        /// R, G and B brushes is fully opaque, so A never affects them.
        /// </summary>
        private void SetStopColors()
        {
            var red = R;
            var green = G;
            var blue = B;

            ABrush.GradientStops[0].Color = Color.FromArgb((byte)0, red, green, blue);
            ABrush.GradientStops[1].Color = Color.FromArgb((byte)255, red, green, blue);

            RBrush.GradientStops[0].Color = Color.FromArgb((byte)255, (byte)0, green, blue);
            RBrush.GradientStops[1].Color = Color.FromArgb((byte)255, (byte)255, green, blue);

            GBrush.GradientStops[0].Color = Color.FromArgb((byte)255, red, (byte)0, blue);
            GBrush.GradientStops[1].Color = Color.FromArgb((byte)255, red, (byte)255, blue);

            BBrush.GradientStops[0].Color = Color.FromArgb((byte)255, red, green, (byte)0);
            BBrush.GradientStops[1].Color = Color.FromArgb((byte)255, red, green, (byte)255);
        }
    }
}
