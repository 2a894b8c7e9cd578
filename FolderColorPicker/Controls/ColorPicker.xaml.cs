using ColorConversion;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;

namespace FolderColorPicker.Controls
{
  /// <summary>
  /// Interaction logic for ColorPicker.xaml
  /// </summary>
  public sealed partial class ColorPicker : UserControl, INotifyPropertyChanged
  {
    #region Members
    private BitmapSource colorPaletteSource;
    private System.Drawing.Bitmap colorPaletteDrawingBmp;
    
    // Used to skip MouseMove events if MouseClick is not triggered.
    private bool isPaletteColorPick = false;

    // Used to skip MouseMove events if MouseClick is not triggered.
    private bool isValueSlider = false;

    // Common property changed event used for binding purposes
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Dependency Propeties
    public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(System.Drawing.Color), typeof(ColorPicker), new FrameworkPropertyMetadata(System.Drawing.Color.White) { });

    public static readonly DependencyProperty SelectedHsvColorProperty = DependencyProperty.Register("SelectedHsvColor", typeof(HsvColor), typeof(ColorPicker), new FrameworkPropertyMetadata(new HsvColor(0, 0, 100), OnSelectedHsvColorChanged));

    public System.Drawing.Color SelectedColor
    {
      get { return (System.Drawing.Color)GetValue(SelectedColorProperty); }
      set { SetValue(SelectedColorProperty, value); }
    }

    public HsvColor SelectedHsvColor
    {
      get { return (HsvColor)GetValue(SelectedHsvColorProperty); }
      set { SetValue(SelectedHsvColorProperty, value); }
    }
    
    // Handles updation of UI when SelectedHsvColor is changed
    public static void OnSelectedHsvColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      // Sender should always be the ColorPicker control
      var colorPicker = sender as ColorPicker;
      // The property is registered on ColorPicker, so other senders are ignored.
      if (colorPicker == null) { return; }
      
      HsvColor newColor = (HsvColor)e.NewValue;
      HsvColor oldColor = (HsvColor)e.OldValue;

      colorPicker.HandleSelectedHsvColorChanged(newColor, oldColor);
    }
    #endregion
    #region Handle Visual Changes
    // Updates the visual indicators when the selected color is changed
    void HandleSelectedHsvColorChanged(HsvColor newColor, HsvColor oldColor)
    {
      // UI calculations
      double radius = Math.Min(66, 66);
      // Only hue and saturation move the wheel selector. Value only moves the bar marker.
      double hueAngle = newColor.Hue * 2 * Math.PI / 360;
      double saturation = newColor.Saturation / 100;

      // Hue 0 points right and hue 90 points down, because screen Y grows downward. The distance
      // from the centre is saturation times 65. For example, hue 0 at 50% gives x = 0.5 * 65 + 66
      // = 98.5. The margin then subtracts 3 to centre the 6 px ring.
      double x = ((saturation) * (radius - 1) * Math.Cos(hueAngle)) + radius;
      double y = ((saturation) * (radius - 1) * Math.Sin(hueAngle)) + radius;
      // Marker offset maps Value 20..100 onto 0..122 px, plus 1 below 100. For example, v = 60
      // gives 40 / 80 * 122 + 1 = 62.
      double v = newColor.Value;

      // Update the selected color indicator position
      selectorGrid.Margin = new Thickness(x - 3, y - 3, 0, 0);

      // Update the value indicator position
      valueMarker.Margin = new Thickness((v - 20) / (80) * 122 + (v < 100 ? 1 : 0), 0, 0, 0);
    }
    #endregion
    #region Constructors
    public ColorPicker()
    {
      InitializeComponent();
      // Bindings in the XAML resolve against this control's own properties.
      this.DataContext = this;
    }
    #endregion
    #region Hex Color code

    private string hexColor = "FFFFFF";
    public string HexColor
    {
      get
      {
        return hexColor;
      }
      set
      {
        // Only six hex digits get through here. IsValidColor would also pass six-letter colour
        // names, which cannot be parsed after a "#".
        if (value == null || !System.Text.RegularExpressions.Regex.IsMatch(value, @"^[0-9a-fA-F]{6}$"))
          return;

        System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml("#" + value);

        // A colour whose R, G and B are all 50 or less is not applied and raises no change
        // notification; hexColor keeps the last applied colour.
        if (c.R <= 50 && c.G <= 50 && c.B <= 50)
          return;
        
        hexColor = value;
        
        SelectedColor = c;
        // This recomputes HSV from the rounded RGB, so the stored HSV can differ slightly from the
        // HSV that produced this hex.
        SelectedHsvColor = HsvColor.FromColor(c);

        UpdateValueGradientImage(); // Update the value range

        OnPropertyChanged("HexColor");
      }
    }

    // Checks if a valid hex or a valid known color name is passed
    static bool IsValidColor(string colorString)
    {
      if (System.Text.RegularExpressions.Regex.Match(colorString, @"^(?:[0-9a-fA-F]{3}){1,2}$").Success)
        return true;

      return System.Drawing.Color.FromName(colorString).IsKnownColor;
    }
    #endregion
    #region Methods
    
    // Used to notify changed properties
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    // Function to convert R,G,B values to RGB encoding
    int ConvertToRGBEncoding(int redValue, int greenValue, int blueValue)
    {
      // Packs the channels as 0xRRGGBB with red highest. For example, (1, 2, 3) gives 65536 + 512
      // + 3 = 66051.
      return 65536 * redValue + 256 * greenValue + blueValue;
    }

    // Generates a color palette
    public void RenderHueWheel()
    {
      colorPaletteDrawingBmp = new System.Drawing.Bitmap(134, 134, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      System.Drawing.Graphics drawingBrush = System.Drawing.Graphics.FromImage(colorPaletteDrawingBmp);

      double maxValue = Math.Min(67, 67);
      
      System.Drawing.Color[] Colors = new System.Drawing.Color[60];
      for (int x = 0; x < 60; x++)
      {
        // The 60 surround colours step 6 degrees of hue each, so x = 10 gives hue 60. Each colour
        // must line up with the vertex of the same index.
        int hue = x * (360) / 60;
        Colors[x] = HsvColor.ToColor(hue, 100, 100);
      }

      System.Drawing.PointF[] vertices = new System.Drawing.PointF[60];
      for (int x = 0; x < 60; x++)
      {
        double angle = x * (2 * Math.PI / 60);
        double tempX = (maxValue - 1) * Math.Cos(angle);
        double tempY = (maxValue - 1) * Math.Sin(angle);
        // The vertices sit on a radius of 66 around the centre (67, 67), one pixel inside the 134
        // px bitmap.
        vertices[x] = new System.Drawing.PointF((float)(tempX + maxValue), (float)(tempY + maxValue));
      }

      System.Drawing.Drawing2D.PathGradientBrush pBrush = new System.Drawing.Drawing2D.PathGradientBrush(vertices) 
      {
        CenterColor = HsvColor.ToColor(0, 0, 100),
        CenterPoint = new System.Drawing.PointF((float)maxValue, (float)maxValue),
        SurroundColors = Colors
      };
      drawingBrush.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
      // Smoothing is off for the fill and on for the rim, so the rim covers the hard outer edge.
      drawingBrush.FillEllipse(pBrush, 0, 0, (float)maxValue * 2, (float)maxValue * 2);
      
      // Dispose brush object
      pBrush.Dispose();

      drawingBrush.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
      System.Drawing.Drawing2D.LinearGradientBrush linGrBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Point(14, 0), new System.Drawing.Point(134, 134), System.Drawing.ColorTranslator.FromHtml("#4b4c4c"), System.Drawing.ColorTranslator.FromHtml("#282a30"));
      // The 3 px rim is drawn after the fill so it lies on top of it.
      drawingBrush.DrawEllipse(new System.Drawing.Pen(linGrBrush, 3), 1, 1, 131, 131);
      
      // Convert Bitmap to Bitmap source
      System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, colorPaletteDrawingBmp.Width, colorPaletteDrawingBmp.Height);
      System.Drawing.Imaging.BitmapData bitmapData = colorPaletteDrawingBmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, colorPaletteDrawingBmp.PixelFormat);
      int stride = bitmapData.Stride;
      int bmpSize = stride * colorPaletteDrawingBmp.Height;

      // Bgra32 matches the in-memory byte order of Format32bppArgb. Create copies the pixels, so
      // unlocking afterwards leaves the source intact.
      colorPaletteSource = BitmapSource.Create(134, 134, 96, 96,
                                System.Windows.Media.PixelFormats.Bgra32, null, bitmapData.Scan0, bmpSize, stride);

      // Unlock the bitmap data
      colorPaletteDrawingBmp.UnlockBits(bitmapData);
    }


    private void UpdateValueGradientImage()
    {
      colorPaletteDrawingBmp = new System.Drawing.Bitmap(128, 5, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      HsvColor c = SelectedHsvColor;

      GradientStopCollection gsc = new GradientStopCollection(); // The gradients/graident stops

      // The bar spans Value 20 to 100 at the current hue and saturation. This matches the range
      // the slider handlers produce.
      System.Drawing.Color startColor = HsvColor.ToColor(c.Hue, c.Saturation, 20), endColor = HsvColor.ToColor(c.Hue, c.Saturation, 100); // Start and end color

      // Add a gradient stop to the gradient
      gsc.Add(new GradientStop(System.Windows.Media.Color.FromRgb(startColor.R, startColor.G, startColor.B), 0));
      gsc.Add(new GradientStop(System.Windows.Media.Color.FromRgb(endColor.R, endColor.G, endColor.B), 1));

      // Create a linear gradient brush
      LinearGradientBrush lgb = new LinearGradientBrush()
      {
        StartPoint = new Point(0 /* Left aligned */, 0),
        EndPoint = new Point(1 /* Right aligned */, 0),
        GradientStops = gsc
      };

      valueSlider.Width = 128;
      valueSlider.Height = 5;

      Rectangle rekt = new Rectangle()
      {
        Width = 128,
        Height = 5,
        Fill = lgb,
        RadiusX = 2,
        RadiusY = 2
      };

      // And measure/arrange once more or else there will be a blank space for the image to be inserted later on
      Size frameSize = new Size(128,5);
      // Without a layout pass the detached rectangle has no size and renders empty.
      rekt.Measure(frameSize);
      rekt.Arrange(new Rect(frameSize));

           // Convert the rectangle to a bitmap source
      RenderTargetBitmap rtb = new RenderTargetBitmap(128, 5, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
      rtb.Render(rekt);

      // Create a bitmap encoder
      BmpBitmapEncoder encoder = new BmpBitmapEncoder();
      encoder.Frames.Add(BitmapFrame.Create(rtb));

      valueSlider.Source = encoder.Frames[0];
    }
    #endregion
    private void ucColorPicker_Loaded(object sender, RoutedEventArgs e)
    {
      // The wheel must exist before a random colour is picked, and the gradient depends on the
      // colour picked.
      RenderHueWheel();
      paletteImage.Source = colorPaletteSource;

      // Generate a random color
      RandomizeColor();

      // Generate initial gradient image
      UpdateValueGradientImage();
    }

    public void RandomizeColor()
    {
      Random rand = new Random();

      // Value is fixed at 100 and saturation falls in 0..99. The resulting colour always has one
      // channel at 255, so the dark check never rejects it.
      SelectedHsvColor = new HsvColor(rand.Next(360), rand.Next(100), 100);
      SelectedColor = HsvColor.ToColor(SelectedHsvColor);
      HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
    }

    #region Palette Events
    private void imgPalette_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      isPaletteColorPick = true;
      // Capture keeps MouseMove and the button-up event arriving while the drag leaves the image.
      paletteImage.CaptureMouse();

      // Find the nearest pixel position(if it catches a event position which is outside the colorpelette, detect the angle and radius on the edge of the circle)
      System.Windows.Point positionOnPalette = e.GetPosition(paletteImage);
      PickPaletteColor(positionOnPalette);
    }

    private void imgPalette_MouseMove(object sender, MouseEventArgs e)
    {
      if (!isPaletteColorPick)
        return;

      // Find the nearest pixel position(if it catches a event position which is outside the colorpelette, detect the angle and radius on the edge of the circle)
      System.Windows.Point positionOnPalette = e.GetPosition(paletteImage);
      PickPaletteColor(positionOnPalette);
    }

    void PickPaletteColor(System.Windows.Point newPoint)
    {
      // Out X and Y components are measured from the center and not the top-left
      double x = newPoint.X - 67;
      double y = newPoint.Y - 67;

      // Find the angle from x and y
      double result = Math.Atan2(y, x);
      // Atan2 returns -π..π. Adding 2π maps the angle to 0..2π, so the hue is 0..360.
      if (result < 0)
        result = (2 * Math.PI) + result; // If the angle is in quadrants 3 and 4, add 2Π to normalize the angle

      double r = Math.Sqrt((x * x) + (y * y)); // Find the radius and convert to a percent
      double degrees = (result * 360) / (2 * Math.PI); // Convert to degrees from radian
      // Radius 67 is 100%, and clicks outside the wheel clamp to 100. For example, r = 33.5 gives
      // 50.
      double saturation = Math.Min(100, (r * 100) / 67);

      // Set the resulting color and change in hue
      SelectedHsvColor = new HsvColor(degrees, saturation, 100);
      SelectedColor = HsvColor.ToColor(SelectedHsvColor);
      // Assigning HexColor recomputes HSV from RGB and regenerates the gradient when the colour is
      // accepted.
      HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");

      UpdateValueGradientImage();
    }

    private void imgPalette_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      paletteImage.ReleaseMouseCapture();
      isPaletteColorPick = false;
    }
    #endregion

    #region Value Slider Events
    private void valueSlider_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Start color selison
      isValueSlider = true;
      valueSlider.CaptureMouse();

      System.Windows.Point p = e.GetPosition(valueSlider);
      double x = p.X;
      // Positions are taken relative to the slider image, including presses on the marker. For
      // example, x = 64 of 128 gives Value 60.
      x = ((x / valueSlider.ActualWidth) * 80) + 20;

      SelectedHsvColor = new HsvColor(SelectedHsvColor.Hue, SelectedHsvColor.Saturation, x);
      SelectedColor = HsvColor.ToColor(SelectedHsvColor);

      // This goes through the HexColor setter, so a result whose channels are all 50 or less is
      // not applied.
      HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
    }

    private void valueSlider_MouseMove(object sender, MouseEventArgs e)
    {
      if (!isValueSlider)
        return;

      System.Windows.Point p = e.GetPosition(valueSlider);
      double x = p.X;

      // The clamp keeps Value within 20..100 while dragging past either end.
      if (x < 0)
        x = 0;

      if (x > valueSlider.ActualWidth)
        x = valueSlider.ActualWidth;

      x = ((x / valueSlider.ActualWidth) * 80) + 20;

      SelectedHsvColor = new HsvColor(SelectedHsvColor.Hue, SelectedHsvColor.Saturation, x);
      SelectedColor = HsvColor.ToColor(SelectedHsvColor);

      HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
    }

    private void valueSlider_MouseUp(object sender, MouseButtonEventArgs e)
    {
      valueSlider.ReleaseMouseCapture();
      isValueSlider = false;
    }
    #endregion

    private void BtnPresetClick(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;
      // The button's Tag must hold six hex digits without '#'. Any other tag makes the click do
      // nothing.
      var hex = (sender is Button) ? button.Tag.ToString() : null;

      if(hex?.Length != 6 || !IsValidColor(hex))
      return;

      System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml("#" + hex);

        SelectedColor = c;
        // The gradient must be rebuilt after SelectedHsvColor changes, because it reads that
        // value.
        SelectedHsvColor = HsvColor.FromColor(c);

        UpdateValueGradientImage();
      HexColor = SelectedColor.R.ToString("X2") + SelectedColor.G.ToString("X2") + SelectedColor.B.ToString("X2");
        
      // Analytics
      IMeasurement analytics = new EventMeasurement(Uri.EscapeDataString(((App)App.Current).AppInfo.ProductName), "UI", Uri.EscapeDataString("Interaction with app"), Uri.EscapeDataString("Preset color: #" + c.Name), ((App)App.Current).AppInfo.ProductVersion);
      ((App)App.Current).TrackMeasurement(analytics);
    }
  }
}
