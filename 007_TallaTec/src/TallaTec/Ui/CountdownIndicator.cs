/*
 * Draws a countdown as a circular arc whose sweep shrinks as Phase rises from 0 to 1. A change to
 * Phase or Radius through either dependency property calls Render, which recomputes the arc's end
 * point and sizes the path and border elements created by InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec.Ui
{
  public partial class CountdownIndicator : UserControl
  {
    public static readonly DependencyProperty PhaseProperty =
      DependencyProperty.Register(nameof(Phase), typeof(double), typeof(CountdownIndicator),
        new PropertyMetadata((double) 0, OnPropertyChanged));
        
    public static readonly DependencyProperty RadiusProperty =
      DependencyProperty.Register(nameof(Radius), typeof(int), typeof(CountdownIndicator),
        new PropertyMetadata(25, OnPropertyChanged));

    public CountdownIndicator()
    {
      InitializeComponent();
      // Render touches named elements, so it must come after InitializeComponent; this call draws
      // the default state, Phase 0 with Radius 25.
      Render();
    }

    public int Radius
    {
      get => (int) GetValue(RadiusProperty);
      set => SetValue(RadiusProperty, value);
    }

    public double Phase
    {
      get => (double) GetValue(PhaseProperty);
      set => SetValue(PhaseProperty, value);
    }

    private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      (sender as CountdownIndicator)?.Render();
    }

    public void Render()
    {
      // Integer division: Radius 25 gives radius 12 and width 24, so the path box is 48 wide and
      // the border 50.
      var radius = Radius / 2;
      var width = radius * 2;
      // Phase 0 gives 360 degrees, a full sweep; Phase 0.25 gives 270.
      var angle = (1 - Phase) * 360;

      var startPoint = new Point(radius, 0);
      var endPoint = ComputeCartesianCoordinate(angle, radius);

      endPoint.X += radius;
      endPoint.Y += radius;

      _pathRoot.Width = (radius * 2 + width);
      _pathRoot.Height = (radius * 2 + width);
      _pathRoot.Margin = new Thickness(width, width, 0d, 0d);
      _pathRoot.StrokeThickness = width;

      var large = angle > 180;
      var outerArcSize = new Size(radius, radius);

      _pathFigure.StartPoint = startPoint;
      // At Phase 0 or 1 the end point lands back on the start, (12, 0) for radius 12, and rounding
      // absorbs floating error; the nudge keeps the two points apart so the arc is still drawn,
      // nearly full at 360 because IsLargeArc is true, nearly empty at 0.
      if (startPoint.X == Math.Round(endPoint.X) && startPoint.Y == Math.Round(endPoint.Y))
      {
        endPoint.X -= 0.01;
      }

      _arcSegment.Point = endPoint;
      _arcSegment.Size = outerArcSize;
      _arcSegment.IsLargeArc = large;

      _border.Width = _border.Height = Radius * 2;
    }

    private Point ComputeCartesianCoordinate(double angle, double radius)
    {
      // Subtracting 90 makes angle 0 point to the top; with Y growing downward, larger angles move
      // clockwise.
      var angleRad = (Math.PI / 180.0) * (angle - 90);

      var x = radius * Math.Cos(angleRad);
      var y = radius * Math.Sin(angleRad);

      return new Point(x, y);
    }
  }
}
