/*
 * A user control that shows an image loaded from ImagePath, or a text placeholder, and reports
 * pointer and key movement to its host through the DragStart, DragMove, DragCompleted and
 * RightButtonClick callbacks, whose bool results are ignored. A drag begins on left button down
 * unless IsGroupSelected is set. It captures the mouse and records the Margin origin and the
 * cursor position. Each move then reports both the previous and the current cursor, and button up
 * releases the capture and reports the end. Arrow keys move the frame itself by one unit of Margin
 * and report the whole move on key up.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;

namespace SYMETROCustomControls;

public partial class WidgetFrame : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Position is held as Margin Left and Top, so this is the frame's place when the drag began.
    /// </summary>
    private System.Windows.Point _originPos;
    private System.Windows.Point _dragStartPos;
    /// <summary>
    /// Cursor at the previous move, or at the start, so a handler gets both the step and the total
    /// distance.
    /// </summary>
    private System.Windows.Point _lastMousePos;
    private bool _dragging;

    /// <summary>
    /// Arguments are the frame, origin margin, drag-start cursor, previous cursor and current
    /// cursor.
    /// </summary>
    public System.Func<WidgetFrame, System.Windows.Point, System.Windows.Point, System.Windows.Point, System.Windows.Point, bool>? DragMove;
    public System.Func<WidgetFrame, System.Windows.Point, System.Windows.Point, bool>? DragStart;
    public System.Func<WidgetFrame, System.Windows.Point, System.Windows.Point, bool>? DragCompleted;
    public System.Func<WidgetFrame, System.Windows.Point, bool>? RightButtonClick;

    /// <summary>
    /// Pixel size of the last loaded image, zero until CreateImage finds a file.
    /// </summary>
    private int _width;
    private int _height;
    
    // 状態プロパティ
    public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(WidgetFrame),
        new PropertyMetadata(false, (d, e) => ((WidgetFrame)d).BorderBrush = (bool)e.NewValue ? Brushes.DodgerBlue : null));

    /// <summary>
    /// Setting true paints the border DodgerBlue through the property callback, and false clears
    /// BorderBrush.
    /// </summary>
    public bool IsSelected
    {
        get { return (bool)GetValue(SelectedProperty);  }
        set { SetValue(SelectedProperty, value); }
    }

    public static readonly DependencyProperty FadedProperty = DependencyProperty.Register("IsFaded", typeof(bool), typeof(WidgetFrame));

    public bool IsFaded
    {
        get { return (bool)GetValue(FadedProperty); }
        set { SetValue(FadedProperty, value); }
    }

    /// <summary>
    /// Added on each side by GetWidth and GetHeight, for example a 200-pixel image gives 200 + 5 *
    /// 2 = 210.
    /// </summary>
    private double borderGap = 5;

    public bool IsGroupSelected { get; set; }
    public string ImagePath { get; set; }
    public string AdHocTitle { get; set; }
    public object Model { get; set; }

    public WidgetFrame()
    {
        this.InitializeComponent();
        // Bindings in the control's own XAML resolve against its properties.
        this.DataContext = this;
    }

    public int GetWidth()
    {
        return this._width + (int)this.borderGap * 2;
    }

    public int GetHeight()
    {
        return this._height + (int)this.borderGap * 2;
    }

    public static BitmapImage GetBitmapImage(byte[] imageBytes)
    {
        var bm = new BitmapImage();
        bm.BeginInit();
        bm.StreamSource = new System.IO.MemoryStream(imageBytes);
        bm.CacheOption = BitmapCacheOption.None;
        bm.EndInit();
        // Freezing makes the bitmap read-only so it can be used from other threads.
        bm.Freeze();
        return bm;
    }

    private BitmapImage LoadImage(string path)
    {
        // The whole file is read into memory and the stream closed, so the file is not held open
        // while the image is shown.
        var imageFile = new FileStream(path, FileMode.Open, FileAccess.Read);

        var bytes = new byte[imageFile.Length];
        imageFile.Read(bytes, 0, bytes.Length);
        imageFile.Close();

        return WidgetFrame.GetBitmapImage(bytes);
    }

    public void CreateImage()
    {
        // A missing or null path falls back to a text placeholder built from AdHocTitle, and the
        // stored width and height are left as they were.
        if (System.IO.File.Exists(this.ImagePath))
        {
                
            var image = new Image()
            {
                Source = this.LoadImage(this.ImagePath),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                SnapsToDevicePixels = true,
                Stretch = Stretch.Fill
            };

            this.SP.Children.Clear();
            this.SP.Children.Add(image);

            var bmp = (BitmapImage)image.Source;
            this._width = bmp.PixelWidth;
            this._height = bmp.PixelHeight;

            // Sizing to the pixel count shows the image at one device-independent unit per pixel,
            // whatever DPI the file declares.
            image.Width = this._width;
            image.Height = this._height;    
        }
        else
        {
            this.SP.Children.Clear();
            // The resource string is used as a format with AdHocTitle as its first argument.
            this.SP.Children.Add(new TextBlock() {Text = string.Format(ResourceService.Current.GetString("String11"),AdHocTitle) });
            
        }
    }


    public void NotifySelect()
    {
        var panel = this.Parent as Grid;

        System.Collections.IEnumerator e = panel.Children.GetEnumerator();


        while (e.MoveNext() == true)
        {

            var current = e.Current;
            if (current is WidgetFrame)
            {

            }


        }
    }



    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // No drag starts while group-selected, so later move and up events fail the _dragging
        // checks.
        if (this.IsGroupSelected)
        {
            return;
        }
        // Capture keeps move and up events coming here even after the cursor leaves the control.
        this.CaptureMouse();

        this._dragging = true;
        this._originPos = new Point(this.Margin.Left, this.Margin.Top);
        // Passing null gives positions relative to the window's root, the same frame used for
        // every later event.
        this._dragStartPos = e.GetPosition(null);
        this._lastMousePos = e.GetPosition(null);


        if (this.DragStart is not null)
        {
            this.DragStart(this, this._originPos, this._dragStartPos);
        }
    }

    private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (this._dragging)
        {
            this._dragging = false;
            this.ReleaseMouseCapture();

            if (this.DragCompleted is not null)
            {
                // The start is a margin but the end is a cursor position, so the handler must
                // combine them with _dragStartPos.
                this.DragCompleted(this, this._originPos, e.GetPosition(null));
            }
        }
    }
    private void UserControl_MouseMove(object sender, MouseEventArgs e)
    {
        if (this._dragging)
        {

            var cursorPos = e.GetPosition(null);

            if (this.DragMove is not null)
            {
                this.DragMove(this, this._originPos, this._dragStartPos, this._lastMousePos, cursorPos);
            }

            // Updated after the callback so the handler sees both points, for example a previous
            // (100,50) and a current (103,52) give a step of (3,2).
            this._lastMousePos = cursorPos;
        }
    }

    private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.RightButtonClick is not null)
        {
            this.RightButtonClick(this, e.GetPosition(null));
        }
    }

    /// <summary>
    /// A Thickness of -1 on all sides marks that no key-driven move is in progress.
    /// </summary>
    private System.Windows.Thickness _lastMargin = new System.Windows.Thickness(-1);
    public void OnArrowKeyDown(KeyEventArgs e)
    {
        if (this.IsGroupSelected)
        {
            return;
        }
        // Only the first key down of a run, auto-repeats included, records the start margin.
        if (this._lastMargin.Equals(new System.Windows.Thickness(-1)))
        {
            this._lastMargin = this.Margin;
        }

        var newMargin = this.Margin;

        // Three Down presses from Top 10 leave Top 13. Other keys keep the margin, but the event
        // is still marked handled.
        switch (e.Key)
        {
            case Key.Down:
                newMargin.Top += 1;
                break;
            case Key.Up:
                newMargin.Top -= 1;
                break;
            case Key.Left:
                newMargin.Left -= 1;
                break;
            case Key.Right:
                newMargin.Left += 1;
                break;
        }
        this.Margin = newMargin;
        e.Handled = true;
    }

    public void OnArrowKeyUp(KeyEventArgs e)
    {
        // Reports the move from the margin at the first key down to the current margin, when a key
        // down started one (none does while group-selected). Unlike the group version, it is
        // reported even when nothing moved.
        if (this.DragCompleted is not null && !this._lastMargin.Equals(new System.Windows.Thickness(-1)))
        {
            this.DragCompleted(this, new Point(this._lastMargin.Left, this._lastMargin.Top), new Point(this.Margin.Left, this.Margin.Top));
        }
        // Resetting to the marker makes the next key down start a new run.
        this._lastMargin = new System.Windows.Thickness(-1);
        e.Handled = true;
    }
   }
