/*
 * Swaps the button's text colour by coercing Foreground: a coerce callback registered on the
 * class's Foreground metadata returns the pressed brush, else the hover brush, else the value that
 * was set. Every event that can change that choice runs the coercion again: brush changes, mouse
 * enter and leave, and IsPressed changes all call CoerceValue. The shown colour therefore follows
 * the button's state without the class storing any colour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BririRia.customize
{
    /// <summary>
    /// A button whose text takes another colour under the mouse and while pressed.
    /// </summary>
    public class ByButton : Button
    {
        /// <summary>
        /// Both brush properties coerce Foreground again when they change, so a new brush shows at
        /// once if the button is already hovered or pressed.
        /// </summary>
        public static readonly DependencyProperty MouseOverForegroundProperty = DependencyProperty.Register(
            nameof(MouseOverForeground), typeof(Brush), typeof(ByButton), new PropertyMetadata(null, OnStateChanged));

        public static readonly DependencyProperty MousePressedForegroundProperty = DependencyProperty.Register(
            nameof(MousePressedForeground), typeof(Brush), typeof(ByButton), new PropertyMetadata(null, OnStateChanged));

        static ByButton()
        {
            // The hover and pressed colours are laid over the Foreground that is set, so setting
            // Foreground in code still works and shows again when the mouse leaves.
            ForegroundProperty.OverrideMetadata(typeof(ByButton),
                new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits, null, CoerceForeground));
        }

        public Brush MouseOverForeground
        {
            get => (Brush)GetValue(MouseOverForegroundProperty);
            set => SetValue(MouseOverForegroundProperty, value);
        }

        public Brush MousePressedForeground
        {
            get => (Brush)GetValue(MousePressedForegroundProperty);
            set => SetValue(MousePressedForegroundProperty, value);
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ForegroundProperty);
        }

        private static object CoerceForeground(DependencyObject d, object baseValue)
        {
            var button = (ByButton)d;
            // Pressed wins over hover. Pressed and hovered with both brushes set gives
            // MousePressedForeground; pressed with no pressed brush falls through to the hover
            // brush; a null brush never replaces the set colour.
            if (button.IsPressed && button.MousePressedForeground != null)
            {
                return button.MousePressedForeground;
            }
            if (button.IsMouseOver && button.MouseOverForeground != null)
            {
                return button.MouseOverForeground;
            }
            return baseValue;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            CoerceValue(ForegroundProperty);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            CoerceValue(ForegroundProperty);
        }

        protected override void OnIsPressedChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsPressedChanged(e);
            CoerceValue(ForegroundProperty);
        }
    }
}
