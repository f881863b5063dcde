/*
 * Holds display settings for icon cells (icon size, label font size and color, item counts per
 * direction, scroll, label and command layout) plus derived measurements, all as properties that
 * notify on change. The constructor fills in defaults, partly through setters and partly by
 * writing fields directly. Each setter skips an unchanged value and otherwise raises
 * PropertyChanged with its property name. Equals compares the settings one by one and Clone copies
 * them into a new instance; both leave out IconSizes, so a clone's list of choices comes from its
 * constructor.
 */
using System;
using System.ComponentModel;

namespace ZenneNix.Model
{
    public class BasicSettingVM : INotifyPropertyChanged
    {
        /// <summary>
        /// IconSizes lists the choices for IconSize as strings; nothing here checks that IconSize
        /// is one of them.
        /// </summary>
        private string[] _iconSizes;
        private string _iconSize;

        /// <summary>
        /// These two fields are public, so outside code can change them without raising
        /// PropertyChanged; only assignments through NeedLabel and Scroll notify.
        /// </summary>
        public bool _needLabel;
        public Scroll _scroll;
        /// <summary>
        /// The constructor never sets _commandPosition, so a new instance holds the enum's zero
        /// value until CommandPosition is assigned.
        /// </summary>
        private CoomandLayout _commandPosition;
        private LabelLayout _labelPosition;
        private string _color;
        private int _fontSize;
        private int _horizontalItems;
        private int _verticalItems;
        private int _commandAreaWidth;
        /// <summary>
        /// The Derived fields stay zero after construction; nothing in this class computes them
        /// from the other settings, so a caller must assign them.
        /// </summary>
        private int _derivedCellWidth;
        private int _derivedCellHeight;
        private int _derivedIconLeft;
        private int _derivedIconTop;
        private int _derivedLabelWidth;
        private int _derivedLabelHeight;


        public string[] IconSizes
        {
            get => _iconSizes;
            set
            {
                // With two arguments, Equals resolves to object.Equals(object, object), which
                // compares arrays by reference: assigning a new array with the same sizes raises
                // an event, while reassigning the same array does not.
                if (Equals(_iconSizes, value)) return;
                _iconSizes = value;
                OnPropertyChanged(nameof(IconSizes));
            }
        }

        /// <summary>
        /// アイコンサイズ
        /// </summary>
        public string IconSize
        {
            get => _iconSize;
            set
            {
                if (string.Equals(_iconSize, value, StringComparison.Ordinal)) return;
                _iconSize = value;
                OnPropertyChanged(nameof(IconSize));
            }
        }

        public BasicSettingVM()
        {
            IconSizes = new string[] { "16", "32", "64", "128", "256", "512", "1024", "2048" };
            // The default "128" is one of the listed sizes; IconSize is compared as text, so "128"
            // and "0128" would count as different sizes.
            IconSize = "128";
            // These four defaults go straight to their fields, bypassing the setters; no handler
            // can be attached while the constructor runs, so the result matches using the setters.
            _color = "#404040";
            FontSize = 16;
            HorizontalItems = 4;
            VerticalItems = 3;
            CommandAreaWidth = 100;
            _scroll = Scroll.Yes;
            _labelPosition = LabelLayout.Bottom;
            _needLabel = true;
        }

        /// <summary>
        /// タイトルの有無
        /// </summary>
        public bool NeedLabel
        {
            get => _needLabel;
            set
            {
                if (_needLabel == value) return;
                _needLabel = value;
                OnPropertyChanged(nameof(NeedLabel));
            }
        }
        /// <summary>
        /// 必要なスクロールバー
        /// </summary>
        public Scroll Scroll
        {
            get => _scroll;
            set
            {
                if (_scroll == value) return;
                _scroll = value;
                OnPropertyChanged(nameof(Scroll));
            }
        }
        /// <summary>
        /// 集中エリアの位置
        /// </summary>
        public CoomandLayout CommandPosition
        {
            get => _commandPosition;
            set
            {
                if (_commandPosition == value) return;
                _commandPosition = value;
                OnPropertyChanged(nameof(CommandPosition));
            }
        }
        /// <summary>
        /// ラベルの位置
        /// </summary>
        public LabelLayout LabelPosition
        {
            get => _labelPosition;
            set
            {
                if (_labelPosition == value) return;
                _labelPosition = value;
                OnPropertyChanged(nameof(LabelPosition));
            }
        }
        /// <summary>
        /// 文字色
        /// </summary>
        public string Color
        {
            get => _color;
            set
            {
                // Here Equals resolves to object.Equals(object, object), which calls string
                // equality, so two separately built "#404040" strings count as equal and raise
                // nothing.
                if (Equals(_color, value)) return;
                _color = value;
                OnPropertyChanged(nameof(Color));
            }
        }
        /// <summary>
        /// ボタンのラベルの文字サイズ
        /// </summary>
        public int FontSize
        {
            get => _fontSize;
            set
            {
                if (_fontSize == value) return;
                _fontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        /// <summary>
        /// セルの横方向のアイコンの数
        /// </summary>
        public int HorizontalItems
        {
            get { return _horizontalItems; }
            set
            {
                if (_horizontalItems == value) return;
                _horizontalItems = value;
                OnPropertyChanged(nameof(HorizontalItems));
            }
        }
        /// <summary>
        /// セルの縦方向のアイコンの数
        /// </summary>
        public int VerticalItems
        {
            get { return _verticalItems; }
            set
            {
                if (_verticalItems == value) return;
                _verticalItems = value;
                OnPropertyChanged(nameof(VerticalItems));
            }
        }
        /// <summary>
        /// 集中エリアの幅
        /// </summary>
        public int CommandAreaWidth
        {
            get { return _commandAreaWidth; }
            set
            {
                if (_commandAreaWidth == value) return;
                _commandAreaWidth = value;
                OnPropertyChanged(nameof(CommandAreaWidth));
            }
        }
        /// <summary>
        /// 実行領域を除いたセルの幅
        /// </summary>
        public int DerivedCellWidth
        {
            get { return _derivedCellWidth; }
            set
            {
                if (_derivedCellWidth == value) return;
                _derivedCellWidth = value;
                OnPropertyChanged(nameof(DerivedCellWidth));
            }
        }
        /// <summary>
        /// 実行領域を除いたセルの高さ
        /// </summary>
        public int DerivedCellHeight
        {
            get { return _derivedCellHeight; }
            set
            {
                if (_derivedCellHeight == value) return;
                _derivedCellHeight = value;
                OnPropertyChanged(nameof(DerivedCellHeight));
            }
        }
        /// <summary>
        /// アイコンの左位置
        /// </summary>
        public int DerivedIconLeft
        {
            get { return _derivedIconLeft; }
            set
            {
                if (_derivedIconLeft == value) return;
                _derivedIconLeft = value;
                OnPropertyChanged(nameof(DerivedIconLeft));
            }
        }
        /// <summary>
        /// アイコンの上位置
        /// </summary>
        public int DerivedIconTop
        {
            get { return _derivedIconTop; }
            set
            {
                if (_derivedIconTop == value) return;
                _derivedIconTop = value;
                OnPropertyChanged(nameof(DerivedIconTop));
            }
        }
        /// <summary>
        /// ラベルの幅
        /// </summary>
        public int DerivedLabelWidth
        {
            get { return _derivedLabelWidth; }
            set
            {
                if (_derivedLabelWidth == value) return;
                _derivedLabelWidth = value;
                OnPropertyChanged(nameof(DerivedLabelWidth));
            }
        }
        /// <summary>
        /// ラベルの高さ
        /// </summary>
        public int DerivedLabelHeight
        {
            get { return _derivedLabelHeight; }
            set
            {
                if (_derivedLabelHeight == value) return;
                _derivedLabelHeight = value;
                OnPropertyChanged(nameof(DerivedLabelHeight));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips the call when no handler is attached, so raising a change on an
        /// unobserved instance does not throw.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Compares every setting except IconSizes, so two instances differing only in that count
        /// as equal. Throws NullReferenceException when obj is null.
        /// </summary>
        public bool Equals(BasicSettingVM obj)
        {
            // Checks run in a fixed order and the first mismatch returns false; the result does
            // not depend on that order.
            if (FontSize != obj.FontSize) return false;
            // String != compares text ordinally, so "#abcdef" and "#ABCDEF" count as different
            // colors even though both name the same color.
            if (_color != obj._color) return false;
            if (CommandPosition != obj.CommandPosition) return false;
            if (DerivedCellHeight != obj.DerivedCellHeight) return false;
            if (DerivedCellWidth != obj.DerivedCellWidth) return false;
            if (DerivedIconLeft != obj.DerivedIconLeft) return false;
            if (DerivedIconTop != obj.DerivedIconTop) return false;
            if (DerivedLabelHeight != obj.DerivedLabelHeight) return false;
            if (DerivedLabelWidth != obj.DerivedLabelWidth) return false;
            if (HorizontalItems != obj.HorizontalItems) return false;
            // IconSize is compared as text, so a size stored as "128" does not equal one stored as
            // "0128".
            if (IconSize != obj.IconSize) return false;
            if (LabelPosition != obj.LabelPosition) return false;
            if (VerticalItems != obj.VerticalItems) return false;
            if (CommandAreaWidth != obj.CommandAreaWidth) return false;
            if (NeedLabel != obj.NeedLabel) return false;
            if (Scroll != obj.Scroll) return false;
            return true;
        }
        /// <summary>
        /// The copy keeps the constructor's own IconSizes array, not the source's, and gets none of
        /// the source's event subscribers. Because Equals skips IconSizes too, comparing the clone
        /// with its source returns true even when their size lists differ.
        /// </summary>
        public BasicSettingVM Clone()
        {
            // The constructor runs first and sets its defaults, then the initializer overwrites
            // them.
            return new BasicSettingVM()
            {
                FontSize = FontSize,
                _color = _color,
                CommandPosition = CommandPosition,
                DerivedCellHeight = DerivedCellHeight,
                DerivedCellWidth = DerivedCellWidth,
                DerivedIconLeft = DerivedIconLeft,
                DerivedIconTop = DerivedIconTop,
                DerivedLabelHeight = DerivedLabelHeight,
                DerivedLabelWidth = DerivedLabelWidth,
                HorizontalItems = HorizontalItems,
                IconSize = IconSize,
                LabelPosition = LabelPosition,
                VerticalItems = VerticalItems,
                CommandAreaWidth = CommandAreaWidth,
                NeedLabel = NeedLabel,
                Scroll = Scroll
            };
        }
    }
}
