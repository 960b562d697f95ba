using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BririRia.customize
{
    /// <summary>
    /// A text box that shows a grey hint while it is empty.
    /// </summary>
    public class ByTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceHolderProperty = DependencyProperty.Register(
            nameof(PlaceHolder), typeof(string), typeof(ByTextBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (!string.IsNullOrEmpty(Text) || string.IsNullOrEmpty(PlaceHolder))
            {
                return;
            }
            var text = new FormattedText(PlaceHolder, System.Globalization.CultureInfo.CurrentCulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Gray);
            drawingContext.DrawText(text, new Point(Padding.Left + BorderThickness.Left + 2, (ActualHeight - text.Height) / 2));
        }
    }
}
