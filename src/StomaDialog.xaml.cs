/*
 * Draws a polar chart of a stoma outline on canvas1: concentric rings every 10 units, twelve
 * spokes and axis labels form a grid, and a closed red Bézier curve through points parsed from the
 * product's StomaTrace is drawn over it. SetData must run after InitializeComponent has created
 * canvas1. It derives a pixels-per-unit scale from the canvas size, turns each radius into a point
 * at an evenly spaced angle, then adds shapes back to front so later ones paint over earlier ones.
 * Any exception during parsing or drawing is logged and shown in an error dialog.
 */
using ovp;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;

namespace CalraLix
{
    public partial class StomaDialog : AURDialog
    {
        public StomaDialog()
        {
            // Loads the XAML part of this dialog, which creates the canvas1 used by SetData.
            InitializeComponent();
        }

        /// <summary>
        /// Expects StomaTrace as comma-separated radii, optionally followed by ';' and an angle in
        /// radians, an X and a Y; a null or empty trace draws only the grid.
        /// </summary>
        public void SetData (Product p)
        {
            try
            {
                // find canvas size
                var size = new Size(canvas1.Width, canvas1.Height);
                // center point
                Point center = new Point(size.Width / 2, size.Height / 2);

                // measure scaled and shifted on real data
                Size realMaxSize = new Size(150, 150);
                // Grid rings are 10 units apart; with the 150-unit span this gives the 7 rings
                // drawn below.
                Size startStepSize = new Size(10, 10);
                // Pixels per real unit on each axis; a 300×300 canvas gives 2, so a radius of 10
                // becomes 20 pixels.
                Point stepMulty = new Point(size.Width / realMaxSize.Width, size.Height / realMaxSize.Height);

                Point realPoint = new Point(0, 0);
                // Offset added to every trace point and to the center marker; it stays zero unless
                // a non-zero X or Y is supplied.
                Vector shift = new Vector(0, 0);

                // parse stoma trace
                Point[] points = null;
                if (p.StomaTrace != null && p.StomaTrace != "")
                {
                    var dataList = p.StomaTrace.Split(';');
                    var data = dataList[0].Split(',');
                    double xangle = 0;
                    double value;

                    // Angle and position are read only when all three extra fields are present; a
                    // field that fails to parse keeps its default of zero.
                    if (dataList.Length >= 4)
                    {
                        if (Double.TryParse(dataList[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            xangle = value;
                        }
                        if (Double.TryParse(dataList[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            realPoint.X = value;
                        }
                        if (Double.TryParse(dataList[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            realPoint.Y = value;
                        }
                        // The supplied position is measured against the canvas center, so an X,Y
                        // equal to the center also gives no shift.
                        if(realPoint.X != 0 || realPoint.Y != 0)
                        {
                            shift = realPoint - center;
                        }
                    }
                    
                    var n = data.Length;
                    var coords = new double[n];
                    var angles = new double[n];

                    points = new Point[n];
                    for (int i = 0; i < n; i++)
                    {
                        // Unlike the optional fields, a malformed radius throws here, before any
                        // shape is added, and ends in the catch block.
                        coords[i] = Double.Parse(data[i], CultureInfo.InvariantCulture);
                        // Radii are spread evenly around the circle with the angle decreasing per
                        // point; with xangle 0 and four radii the angles are π/2, 0, -π/2 and -π.
                        angles[i] = Math.PI / 2 - xangle - i * 2 * Math.PI / n;

                        // Sin drives X and Cos drives Y, so angle π/2 points right of center and,
                        // since WPF's Y grows downward, angle 0 points below it, making the points
                        // run clockwise on screen.
                        points[i].X = center.X + coords[i] * Math.Sin(angles[i]) * stepMulty.X + shift.X;
                        points[i].Y = center.Y + coords[i] * Math.Cos(angles[i]) * stepMulty.Y + shift.Y;
                    }
                }

                // Ring count comes from the smaller span: 150 / 10 / 2 gives 7 rings of radius 10
                // to 70 units.
                var steps = (int)(realMaxSize.Width > realMaxSize.Height ? realMaxSize.Height / startStepSize.Height / 2 : realMaxSize.Width / startStepSize.Width / 2);
                // Rings are added largest first so each smaller one covers the middle of the
                // previous one, leaving alternating tinted and white bands with ring 1 tinted.
                for (int i = steps; i >= 1; i--)
                {
                    var rect = new System.Windows.Shapes.Ellipse();

                    rect.StrokeThickness = 1;
                    rect.Stroke = Brushes.Black;
                    rect.Fill = i % 2 == 1 ? (SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#d8ddf0")) : Brushes.White;

                    rect.Width = startStepSize.Width * stepMulty.X * i * 2;
                    rect.Height = startStepSize.Height * stepMulty.Y * i * 2;
                    // Margin sets the ellipse's top-left corner, one radius up and left of the
                    // center.
                    rect.Margin = new Thickness(center.X - startStepSize.Width * stepMulty.X * i, center.Y - startStepSize.Height * stepMulty.Y * i, 0, 0);

                    canvas1.Children.Add(rect);
                }

                // Twelve spokes, one every 30 degrees, each reaching from the center to the canvas
                // edge.
                for (int i = 0; i < 12; i++)
                {
                    var line = new System.Windows.Shapes.Line();

                    line.StrokeThickness = 1;
                    line.Stroke = Brushes.Black;

                    line.X1 = center.X;
                    line.Y1 = center.Y;

                    line.X2 = line.X1 + center.X * Math.Sin(i * 2 * Math.PI / 12);
                    line.Y2 = line.Y1 + center.Y * Math.Cos(i * 2 * Math.PI / 12);

                    canvas1.Children.Add(line);
                }

                // marks
                for (int i = 1; i <= steps; i++)
                {
                    // Each ring is labeled four times, where it crosses the axes right of, left
                    // of, below and above the center.
                    var label = new TextBlock();
                    label.Background = Brushes.White;
                    label.Text = (i * startStepSize.Width).ToString();
                    // Measuring with unbounded space fills DesiredSize before layout, so the label
                    // can be pulled back by two thirds of its size onto its ring crossing.
                    label.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    label.Margin = new Thickness(center.X + i * startStepSize.Width * stepMulty.X - label.DesiredSize.Width / 3 * 2, center.Y - label.DesiredSize.Height / 3 * 2, 0, 0);
                    canvas1.Children.Add(label);

                    var label2 = new TextBlock();
                    label2.Background = Brushes.White;
                    label2.Text = (i * startStepSize.Width).ToString();
                    label2.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    label2.Margin = new Thickness(center.X - i * startStepSize.Width * stepMulty.X - label2.DesiredSize.Width / 3 * 2, center.Y - label2.DesiredSize.Height / 3 * 2, 0, 0);
                    canvas1.Children.Add(label2);

                    var label3 = new TextBlock();
                    label3.Background = Brushes.White;
                    label3.Text = (i * startStepSize.Height).ToString();
                    label3.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    label3.Margin = new Thickness(center.X - label3.DesiredSize.Width / 3 * 2, center.Y + i * startStepSize.Height * stepMulty.Y - label3.DesiredSize.Height / 3 * 2, 0, 0);
                    canvas1.Children.Add(label3);

                    var label4 = new TextBlock();
                    label4.Background = Brushes.White;
                    label4.Text = (i * startStepSize.Height).ToString();
                    label4.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    label4.Margin = new Thickness(center.X - label4.DesiredSize.Width / 3 * 2, center.Y - i * startStepSize.Height * stepMulty.Y - label4.DesiredSize.Height / 3 * 2, 0, 0);
                    canvas1.Children.Add(label4);
                }
                  
                if (points != null)
                {
                    // evaluate control points
                    Point[] controlPointsA;
                    Point[] controlPointsB;
                    // The segment from points[i-1] to points[i] uses A[i-1] as its first control
                    // point and B[i] as its second; the closing segment below uses A[n-1] and
                    // B[0].
                    ClosedBezierSpline.GetCurveControlPoints(points, out controlPointsA, out controlPointsB);

                    // Invariant culture keeps '.' as the decimal separator, since commas in this
                    // path markup separate coordinates.
                    var strf = string.Format(CultureInfo.InvariantCulture, "M {0},{1} ", points[0].X, points[0].Y);
                    for (int i = 1; i < points.Length; i++)
                    {
                        strf += string.Format(CultureInfo.InvariantCulture, "C {0},{1}, {2},{3}, {4},{5} ",
                                controlPointsA[i - 1].X, controlPointsA[i - 1].Y,
                                controlPointsB[i].X, controlPointsB[i].Y,
                                points[i].X, points[i].Y);
                    }

                    // close loop
                    strf += string.Format(CultureInfo.InvariantCulture, "C {0},{1}, {2},{3}, {4},{5} ",
                                controlPointsA[points.Length - 1].X, controlPointsA[points.Length - 1].Y,
                                controlPointsB[0].X, controlPointsB[0].Y,
                                points[0].X, points[0].Y);

                    // show polyline
                    var path = new System.Windows.Shapes.Path();
                    path.Stroke = Brushes.Red;
                    path.StrokeThickness = 3;
                    // Geometry.Parse turns the move and cubic-curve commands built above into one
                    // closed path.
                    path.Data = Geometry.Parse(strf);

                    canvas1.Children.Add(path);

                    // show center
                    var centrPt = new System.Windows.Shapes.Ellipse();

                    centrPt.StrokeThickness = 0;
                    // Eight-digit hex colors put alpha first, so the center and point markers are
                    // partly transparent.
                    centrPt.Fill = (SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#bbff0000"));

                    centrPt.Width = 12;
                    centrPt.Height = 12;

                    // The 12-pixel marker is moved back by half its size, 6, to sit centered on
                    // the shifted center.
                    centrPt.Margin = new Thickness(center.X + shift.X - 6, center.Y + shift.Y - 6, 0, 0);

                    canvas1.Children.Add(centrPt);

                    // points
                    for (int i = 0; i < points.Length; i++)
                    {
                        var point = new System.Windows.Shapes.Ellipse();

                        point.StrokeThickness = 0;
                        point.Fill = (SolidColorBrush)(new System.Windows.Media.BrushConverter().ConvertFrom("#770077ff"));

                        point.Width = 12;
                        point.Height = 12;

                        point.Margin = new Thickness(points[i].X - 6, points[i].Y - 6, 0, 0);

                        canvas1.Children.Add(point);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure is logged and reported instead of reaching the caller; shapes already
                // added stay on the canvas.
                App.Logger.Trace(ex, "Error rendering stoma trace image");
                MessageDialog.Error("Error", "An error occured while rendering the stoma trace image.", ex.ToString(), MessageDialogButtons.OK);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands off to the base dialog's Reject.
            Reject();
        }
    }
}
