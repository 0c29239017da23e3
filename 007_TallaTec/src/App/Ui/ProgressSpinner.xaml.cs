/*
 * Draws a progress arc whose gap widens as Phase grows, sized from Radius. A change to either
 * dependency property re-runs UpdateArc, which recomputes the path geometry and the background
 * circle; the constructor calls it once because default values raise no change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
	public sealed partial class ProgressSpinner : UserControl
	{
        public ProgressSpinner()
		{
			this.InitializeComponent();
			UpdateArc();
		}

		public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register(
            "Phase", typeof(double), typeof(ProgressSpinner), 
            new PropertyMetadata(0.0, OnArcPropertyChanged));

		public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(int), typeof(ProgressSpinner), 
            new PropertyMetadata(25, OnArcPropertyChanged));

		public int Radius
		{
			get => (int)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

		public double Phase
		{
			get => (double)GetValue(PhaseProperty);
            set => SetValue(PhaseProperty, value);
        }

		private static void OnArcPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var wheel = d as ProgressSpinner;
			wheel.UpdateArc();
		}

        public void UpdateArc()
        {
            // Integer division: Radius 25 gives offset 12 and stroke 24, so the path is 48 wide
            // with a 24 margin and the circle 50 across.
            var offset = Radius / 2;
			var stroke = offset * 2;
			// Phase 0 gives 360 degrees, a full arc; 0.25 gives 270; 1 gives 0.
			var endPhase = (1 - Phase) * 360;

			var startPoint = new Point(offset, 0);
			var endPoint = GetArcPoint(endPhase, offset);
			endPoint.X += offset;
			endPoint.Y += offset;

			arcPath.Width = offset * 2 + stroke;
			arcPath.Height = offset * 2 + stroke;
			arcPath.Margin = new Thickness(stroke, stroke, 0, 0);
			arcPath.StrokeThickness = stroke;

			var lg = endPhase > 180;
			var size = new Size(offset, offset);

			arcFigure.StartPoint = startPoint;
			// At 0 or 360 degrees the end meets the start; e.g. Phase 0 puts the end at (12,0),
			// the same as the start, and an arc with identical endpoints draws nothing, so the end
			// is nudged by 0.01.
			if (startPoint.X == Math.Round(endPoint.X) && 
                startPoint.Y == Math.Round(endPoint.Y))
			{
				endPoint.X -= 0.01;
			}
			arcSegment.Point = endPoint;
			arcSegment.Size = size;
			arcSegment.IsLargeArc = lg;

			circleShape.Height = circleShape.Width = Radius * 2;
		}

		private Point GetArcPoint(double angle, double radius)
		{
            // Subtracting 90 puts angle 0 at the top; with WPF's downward y axis, growing angles
            // run clockwise.
            var rad = ((Math.PI / 180) * (angle - 90));
			var pX = radius * Math.Cos(rad);
			var pY = radius * Math.Sin(rad);
			return new Point(pX, pY);
		}
	}
}
