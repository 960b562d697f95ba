/*
 * Paints a grey hint over an empty text box through an adorner that the Loaded handler attaches to
 * the box's adorner layer. Changes to PlaceHolder or to the text invalidate the adorner, and its
 * OnRender then draws the hint or skips it. Before Loaded the adorner is null, and both
 * invalidations are skipped by the null check.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BririRia.customize
{
    /// <summary>
    /// A text box that shows a grey hint while it is empty.
    /// </summary>
    public class ByTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceHolderProperty = DependencyProperty.Register(
            nameof(PlaceHolder), typeof(string), typeof(ByTextBox), new PropertyMetadata(null, (d, e) => ((ByTextBox)d)._hint?.InvalidateVisual()));

        private PlaceHolderAdorner _hint;

        public ByTextBox()
        {
            Loaded += (sender, args) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                // Loaded can fire more than once, so the _hint check keeps a single adorner; when
                // no adorner layer is found, nothing is added and no hint shows.
                if (layer != null && _hint == null)
                {
                    _hint = new PlaceHolderAdorner(this);
                    layer.Add(_hint);
                }
            };
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            _hint?.InvalidateVisual();
        }

        /// <summary>
        /// Draws the hint above the text box, where its template does not paint over it.
        /// </summary>
        private sealed class PlaceHolderAdorner : Adorner
        {
            private readonly ByTextBox _textBox;

            public PlaceHolderAdorner(ByTextBox textBox) : base(textBox)
            {
                _textBox = textBox;
                // Clicks pass through the hint to the text box beneath.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                if (!string.IsNullOrEmpty(_textBox.Text) || string.IsNullOrEmpty(_textBox.PlaceHolder) || !_textBox.IsVisible)
                {
                    return;
                }
                var text = new FormattedText(_textBox.PlaceHolder, CultureInfo.CurrentCulture, _textBox.FlowDirection,
                    new Typeface(_textBox.FontFamily, _textBox.FontStyle, _textBox.FontWeight, _textBox.FontStretch),
                    _textBox.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(_textBox).PixelsPerDip);
                // The left edge sits inside the border and padding, plus 2. The hint is centred
                // vertically: a height of 30 with text 16 high gives y = 7.
                drawingContext.DrawText(text, new Point(_textBox.Padding.Left + _textBox.BorderThickness.Left + 2,
                    (_textBox.ActualHeight - text.Height) / 2));
            }
        }
    }
}
