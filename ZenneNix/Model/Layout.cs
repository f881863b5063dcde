/*
 * Describes a design's screen layout, using lower-case property names that match the JSON keys
 * DesignTemplate reads and writes. Layout raises PropertyChanged when one of its own properties
 * receives a different value. Name and Icon are plain holders that notify nothing.
 */
using System;
using System.ComponentModel;

namespace ZenneNix.Model
{
    [Serializable]
    public class Layout : INotifyPropertyChanged
	{
        bool _statusbar_visible;
        public event PropertyChangedEventHandler PropertyChanged;
        public bool statusbar_visible
        {
            get { return _statusbar_visible; }
            set
            {
                if (_statusbar_visible == value)
                    return;
                _statusbar_visible = value;
                OnPropertyChanged("statusbar_visible");
            }

        }
        string _image;
        public string image
        {
            get { return _image; }
            set
            {
                if (string.Equals(_image, value, StringComparison.Ordinal))
                    return;
                _image = value;
                OnPropertyChanged("image");
            }
        }
        Cell _cell;

        public Cell cell {
            get { return _cell; }
            set
            {
                if (Equals(_cell, value))
                    return;
                _cell = value;
                OnPropertyChanged("cell");
            }
        }

        Icon _icon;

        public Icon icon
        {
            get { return _icon; }
            set
            {
                // Icon does not override Equals, so only a different instance counts as a change;
                // editing fields of the current Icon, as DesignTemplate.Swap does, raises no
                // notification.
                if (Equals(_icon, value))
                    return;
                _icon = value;
                OnPropertyChanged("icon");
            }
        }

        Name _name;

        public Name name
        {
            get { return _name; }
            set
            {
                // Name is compared by reference in the same way, so in-place edits to its fields
                // go unnoticed here.
                if (Equals(_name, value))
                    return;
                _name = value;
                OnPropertyChanged("name");
            }
        }

        string _scroll_position;
        public string scroll_position
        {
            get { return _scroll_position; }
            set
            {
                if (string.Equals(_scroll_position, value, StringComparison.Ordinal))
                    return;
                _scroll_position = value;
                OnPropertyChanged("scroll_position");
            }
        }
        int _scroll_size;
        public int scroll_size
        {
            get { return _scroll_size; }
            set
            {
                if (_scroll_size == value)
                    return;
                _scroll_size = value;
                OnPropertyChanged("scroll_size");
            }
        }

		

        /* EVENT FUNCS */
        public void OnPropertyChanged(string propertyName)
        {
            // Reading the handler into a local avoids calling null if the last subscriber leaves
            // between the check and the call.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
	/// <summary>
	/// Placement, size and text style for the name element; DesignTemplate.Swap exchanges its x/y
	/// and width/height by these exact names and leaves font_size and color alone.
	/// </summary>
	[Serializable]
	public class Name
	{
        public int position_x { get; set; }
        public int position_y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int font_size {
            get;
            set;
        }
        public string color { get; set; }
	}
}
