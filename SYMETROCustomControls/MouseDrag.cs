/*
 * Turns a control's mouse events into Rx observables and combines them into a drag stream. Each
 * left-button press starts a sequence of moves that ends at the next left-button release, with the
 * mouse captured in between so moves keep arriving outside the control. Pointer positions are
 * taken relative to the visual root via GetPosition(null).
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SYMETROCustomControls
{
    /// <summary>
    /// Carries one drag step: OriginLocation holds the control's top-left Margin, while the other
    /// three are pointer positions relative to the visual root.
    /// </summary>
    public class MouseDragEventArgs : EventArgs
    {
        public Point OriginLocation { get; set; }
        public Point StartLocation { get; set; }
        public Point LastLocation { get; set; }
        public Point Location { get; set; }
        public MouseDragEventArgs(Point origin, Point startLocation, Point lastLocation, Point Location)
        {
            StartLocation = startLocation;
            LastLocation = lastLocation;
            this.Location = Location;
            OriginLocation = origin;
        }
    }

    public static class Extentsions
    {
        /// <summary>
        /// Drops the sender and passes only the args on; the handler is attached for each
        /// subscription and detached when that subscription is disposed.
        /// </summary>
        public static IObservable<MouseEventArgs> MouseDownAsObservable(this UIElement control)
        {
            return Observable.FromEvent<MouseButtonEventHandler, MouseEventArgs>(
                h => (o,e)=> h(e),
                h => control.MouseDown += h,
                h => control.MouseDown -= h);
        }
     
        public static IObservable<MouseEventArgs> MouseMoveAsObservable(this UIElement control)
        {
            return Observable.FromEvent<MouseEventHandler, MouseEventArgs>(
                h => (object o,MouseEventArgs e) => h(e),
                h => control.MouseMove += h,
                h => control.MouseMove -= h);
        }
     
        public static IObservable<MouseEventArgs> MouseUpAsObservable(this UIElement control)
        {
     
            return Observable.FromEvent<MouseButtonEventHandler, MouseEventArgs>(
                h => (o, e) => h(e),
                h => control.MouseUp += h,
                h => control.MouseUp -= h);
        }

        /// <summary>
        /// MouseDownしてからMouseUpするまでの間ドラッグした時の位置を通知するメソッド
        /// </summary>
        public static IObservable<MouseDragEventArgs> MouseDragAsObservable(this Control control, MouseButton mouseButton, Action dropCompleted, Action dragStart)
        {
            // Checks the left button's state at the time of the event, not which button changed;
            // the start callback runs before the mouse is captured.
            var dragStartEvent = control.MouseDownAsObservable()
                .Where(e => e.LeftButton == MouseButtonState.Pressed)
                .Do(_ =>
                {
                    dragStart?.Invoke();
                    control.CaptureMouse();
                });

            // For each press, every move gets the press point as both start and last; Scan then
            // feeds the previous Location into LastLocation and keeps the first move's origin and
            // start. E.g. a press at (10,10) with moves to (12,15) and (20,18) gives last/current
            // (10,10)/(12,15), then (12,15)/(20,18).
            var move = control.MouseMoveAsObservable();

            // Any mouse-up seen with the left button released ends the current move sequence
            // through TakeUntil, and capture is released before the drop callback runs.
            var Up = control.MouseUpAsObservable()
                .Where(e => e.LeftButton == MouseButtonState.Released)
                .Do(_ => 
                {
                    control.ReleaseMouseCapture();
                    dropCompleted?.Invoke();
                });

            // Down を受けるごとに Move - Up を作成
            return dragStartEvent.SelectMany(e0 =>
                move.TakeUntil(Up)
                    .Select(e => new MouseDragEventArgs(new Point(control.Margin.Left, control.Margin.Top), e0.GetPosition(null), e0.GetPosition(null), e.GetPosition(null)))
                    .Scan((e1, e2) => new MouseDragEventArgs(e1.OriginLocation, e1.StartLocation, e1.Location, e2.Location)));
        }

        public static IObservable<MouseDragEventArgs> MouseDragAsObservable(this System.Windows.Controls.Grid control, MouseButton mouseButton, Action dropCompleted)
        {
            var dragStartEvent = control.MouseDownAsObservable()
                .Where(e => e.LeftButton == MouseButtonState.Pressed)
                .Do(e =>
                {
                    control.CaptureMouse();
                    // Marks the press handled so the routed MouseDown stops bubbling to the Grid's
                    // ancestors; this overload has no start callback.
                    e.Handled = true;
                });

            var move = control.MouseMoveAsObservable();

            var Up = control.MouseUpAsObservable()
                .Where(e => e.LeftButton == MouseButtonState.Released)
                .Do(_ =>
                {
                    control.ReleaseMouseCapture();
                    dropCompleted?.Invoke();
                });

            // Down を受けるごとに Move - Up を作成
            return dragStartEvent.SelectMany(e0 =>
                move.TakeUntil(Up)
                    .Select(e => new MouseDragEventArgs(new Point(control.Margin.Left, control.Margin.Top), e0.GetPosition(null), e0.GetPosition(null), e.GetPosition(null)))
                    .Scan((e1, e2) => new MouseDragEventArgs(e1.OriginLocation, e1.StartLocation, e1.Location, e2.Location)));
        }
    }
}
