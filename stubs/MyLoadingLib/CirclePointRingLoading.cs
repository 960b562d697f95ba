// Stands in for the MyLoadingLib loading-animation library; written from the callers in src/
// (src/confirm/window/LoadingWindow.xaml places it without setting any property).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MyLoadingLib
{
    /// <summary>A ring of dots that turns continuously while the control is loaded.
    /// The dots are painted with <see cref="Control.Foreground"/>.</summary>
    public class CirclePointRingLoading : UserControl
    {
        private const int PointCount = 10;
        private const double RingSize = 60;     // diameter of the whole ring
        private const double PointSize = 9;     // diameter of the largest dot
        private static readonly Duration TurnDuration = new Duration(TimeSpan.FromSeconds(1.2));

        private readonly Ellipse[] _points = new Ellipse[PointCount];
        private readonly RotateTransform _rotation = new RotateTransform(0, RingSize / 2, RingSize / 2);

        public CirclePointRingLoading()
        {
            var canvas = new Canvas
            {
                Width = RingSize,
                Height = RingSize,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransform = _rotation
            };

            double radius = (RingSize - PointSize) / 2;
            for (int i = 0; i < PointCount; i++)
            {
                // Dots shrink and fade towards the tail so the turning direction is visible.
                double scale = 1.0 - 0.6 * i / PointCount;
                double size = PointSize * scale;
                double angle = -2 * Math.PI * i / PointCount - Math.PI / 2;
                var dot = new Ellipse { Width = size, Height = size, Opacity = scale };
                Canvas.SetLeft(dot, RingSize / 2 + radius * Math.Cos(angle) - size / 2);
                Canvas.SetTop(dot, RingSize / 2 + radius * Math.Sin(angle) - size / 2);
                _points[i] = dot;
                canvas.Children.Add(dot);
            }

            Foreground = new SolidColorBrush(Color.FromRgb(0x1E, 0x90, 0xFF));
            Background = Brushes.Transparent;
            Content = canvas;
            Loaded += (s, e) => Start();
            Unloaded += (s, e) => Stop();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ForegroundProperty) PaintPoints();
        }

        private void PaintPoints()
        {
            foreach (Ellipse dot in _points)
                if (dot != null) dot.Fill = Foreground;
        }

        private void Start()
        {
            var turn = new DoubleAnimation(0, 360, TurnDuration) { RepeatBehavior = RepeatBehavior.Forever };
            _rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        private void Stop()
        {
            _rotation.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
