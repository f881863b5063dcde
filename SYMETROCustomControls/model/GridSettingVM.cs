/*
 * Holds grid display settings for binding, raising change notifications only for Origin and Color.
 * It also holds a plain data object for a widget's content, image, position and document.
 */
using System;

namespace SYMETROCustomControls.model
{
    public enum GridOrigin {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom,
        Center
    }

    public class GridSettingVM : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Public field backing Origin; assigning it directly skips the change notification.
        /// </summary>
        public GridOrigin _origin;

        public GridOrigin Origin
        {
            get { return _origin; }
            set
            {
                // Unchanged values return early so bindings are not notified needlessly.
                if (object.Equals(_origin, value))
                {
                    return;
                }

                _origin = value;
                this.OnPropertyChanged("Origin");
            }
        }
        /// <summary>
        /// GridWidth, MainLineCount and Opacity are auto-properties and raise no PropertyChanged.
        /// </summary>
        public int GridWidth { get; set; }
        public int MainLineCount { get; set; }
        private string _color;

        public string Color
        {
            get { return _color; }
            set
            {
                if (object.Equals(_color, value))
                {
                    return;
                }

                _color = value;
                this.OnPropertyChanged("Color");
            }
        }

        public double Opacity { get; set; }
        /// <summary>
        /// Defaults are a left-top origin, width 15, 20 main lines, and colour #808080 at 0.8
        /// opacity.
        /// </summary>
        public GridSettingVM()
        {
            this._origin = GridOrigin.LeftTop;
            this.GridWidth = 15;
            this.MainLineCount = 20;
            this._color = "#808080";
            this.Opacity = 0.8;

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so a subscriber removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }

    public class WidgetInfo
    {
        public string content { get; set; }
        public string image { get; set; }
        public int position_x { get; set; }
        public int position_y { get; set; }
        public dynamic document { get; set; }
    }
}
