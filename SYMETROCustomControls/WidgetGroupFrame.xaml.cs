/*
 * A group frame that arrow keys move one unit of Margin per press, calling AdjustEdge after each
 * step. It reports the start and end to DragCompleted on key up, only when the margin changed.
 * Right clicks report the window-relative cursor, and drag-over events are answered with no
 * allowed drop effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYMETROCustomControls;

public partial class WidgetGroupFrame : UserControl
{
    public System.Func<WidgetGroupFrame, System.Windows.Point, System.Windows.Point, bool>? DragCompleted;
    public System.Action<WidgetGroupFrame>? AdjustEdge;
    public System.Func<WidgetGroupFrame, System.Windows.Point, bool>? RightButtonClick;

    public WidgetGroupFrame()
    {
        this.InitializeComponent();
    }

    private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.RightButtonClick is not null)
        {
            this.RightButtonClick(this, e.GetPosition(null));
        }
    }

    private void UserControl_DragOver(object sender, DragEventArgs e)
    {
        // Marking the event handled with no effects stops a drop onto the group.
        e.Effects = DragDropEffects.None;
        e.Handled = true;
    }

    private System.Windows.Thickness _lastMargin = new System.Windows.Thickness(-1);
    public void OnArrowKeyDown(KeyEventArgs e)
    {
        if (this._lastMargin.Equals(new System.Windows.Thickness(-1)))
        {
            this._lastMargin = this.Margin;
        }

        var newMargin = this.Margin;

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
        // Called after Margin is set, so the callback sees the new position.
        this.AdjustEdge?.Invoke(this);
        e.Handled = true;
    }

    public void OnArrowKeyUp(KeyEventArgs e)
    {
        // Thickness equality compares all four sides. Left 20 moved once to 19 reports (20,Top) to
        // (19,Top), while moving Left and back again reports nothing.
        if (!this._lastMargin.Equals(this.Margin))
        {
            this.DragCompleted?.Invoke(this, new Point(this._lastMargin.Left, this._lastMargin.Top), new Point(this.Margin.Left, this.Margin.Top));
        }
        this._lastMargin = new System.Windows.Thickness(-1);
        e.Handled = true;
    }
}
