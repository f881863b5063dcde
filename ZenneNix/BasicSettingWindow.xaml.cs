/*
 * Runs a settings dialog that previews a grid of icon cells on a 1024×768 landscape canvas and,
 * once the user opts in, a 768×1024 portrait one. A 50 ms dispatcher timer compares each view
 * model with a clone taken at its last redraw. When they differ, it clears the preview, splits the
 * canvas between command bar and scroll area with LayoutCommandAreaSize, then fills the wrap panel
 * with BuildVirtualItems. The portrait view model stays null until accepted on the second tab, and
 * the timer and OnOK skip portrait work while it is null.
 */
using System;
using System.CodeDom;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenneNix.Model;

namespace ZenneNix
{
    /// <summary>
    /// Interaction logic for BasicSettingWindow.xaml
    /// </summary>
    public partial class BasicSettingWindow : Window
    {
        /// <summary>
        /// Stays null until the user accepts the prompt on opening the portrait tab; null means
        /// portrait is not configured.
        /// </summary>
        public BasicSettingVM _vmPortrait;

        /// <summary>
        /// Runs on the window's dispatcher, so ticks and preview rebuilds happen on the UI thread.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        public BasicSettingWindow()
        {
            InitializeComponent();
            // Field initializers run before the constructor body, so _vmLandscape already holds a
            // view model here.
            this.LandscapeSetting.DataContext = _vmLandscape;
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            // The preview is polled every 50 ms rather than driven by change events; a tick costs
            // only an Equals call unless a setting changed.
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(50);
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Set by OnOK to whether the portrait tab was selected when OK was pressed.
        /// </summary>
        public bool IsPortrait
        {
            get;
            set;
        }
        public BasicSettingVM _vmLandscape = new BasicSettingVM();

        /// <summary>
        /// Resets a preview before it is rebuilt by removing the cells, the row and column
        /// definitions and command-bar StackPanels, leaving other children such as the scroll
        /// viewer in place.
        /// </summary>
        static void PrepareUpdateView(Grid virtualScreen, WrapPanel wp)
        {
            wp.Children.Clear();
            virtualScreen.RowDefinitions.Clear();
            virtualScreen.ColumnDefinitions.Clear();
            // Indexes from the end so a removal does not shift the lower indices still to be
            // checked.
            for (int i = 0; i < virtualScreen.Children.Count; i++)
            {
                int childIndex = virtualScreen.Children.Count - i - 1;
                if (virtualScreen.Children[childIndex] is StackPanel)
                {
                    virtualScreen.Children.RemoveAt(childIndex);
                }
            }
        }

        /// <summary>
        /// Clones of each view model as last drawn; a null snapshot forces the first draw.
        /// </summary>
        BasicSettingVM _lastLandVM;
        BasicSettingVM _lastPortVM;
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            UpdateLandscapeView();
            if (_vmPortrait != null)
            {
                UpdatePortraitView();
            }
        }

        private void UpdateLandscapeView()
        {
            if (_lastLandVM != null && _lastLandVM.Equals(_vmLandscape))
            {
                return;
            }
            // The snapshot is taken before BuildVirtualItems writes the derived sizes into the
            // live view model.
            _lastLandVM = _vmLandscape.Clone();
            PrepareUpdateView(this.VirtualScreenL, this.wp2L);
            // The landscape canvas is 1024 wide by 768 high; the portrait version swaps them.
            int maxWidth = 1024;
            int maxHeight = 768;
            int scrollWidth = 0;
            int scrollHeight = 0;
            LayoutCommandAreaSize(maxWidth, maxHeight, _vmLandscape, this.VirtualScreenL, this.wp2L, this.ScrollAreaL, ref scrollWidth, ref scrollHeight);
            BuildVirtualItems(scrollWidth, scrollHeight, _vmLandscape, this.wp2L);
        }


        /// <summary>
        /// Redraws the portrait preview without the change check, which Tab_SelectionChanged needs
        /// because it stores a fresh snapshot just before calling and UpdatePortraitView would then
        /// skip.
        /// </summary>
        private void UpdatePortraitViewForce()
        {
            _lastPortVM = _vmPortrait.Clone();
            PrepareUpdateView(this.VirtualScreen, this.wp2);
            int maxWidth = 768;
            int maxHeight = 1024;
            int scrollWidth = 0;
            int scrollHeight = 0;
            LayoutCommandAreaSize(maxWidth, maxHeight, _vmPortrait, this.VirtualScreen, this.wp2, this.ScrollArea, ref scrollWidth, ref scrollHeight);
            BuildVirtualItems(scrollWidth, scrollHeight, _vmPortrait, this.wp2);
        }

        private void UpdatePortraitView()
        {
            if (_lastPortVM != null && _lastPortVM.Equals(_vmPortrait))
            {
                return;
            }
            UpdatePortraitViewForce();
        }

        /// <summary>
        /// Fills the wrap panel with 500 numbered cells for a scroll area of the given size. Cell
        /// size is the area divided by the item counts with integer division, e.g. 1024 / 3 gives
        /// 341. These sizes and the measured label height are stored back into the view model.
        /// </summary>
        static void BuildVirtualItems(int scrollWidth, int scrollHeight, BasicSettingVM vm, WrapPanel wp)
        {
            // A grid count below 1, typed before OK validates it, leaves the preview empty.
            if (vm.HorizontalItems < 1 || vm.VerticalItems < 1)
            {
                return;
            }
            int xWidth = scrollWidth / vm.HorizontalItems;
            int xHeight = scrollHeight / vm.VerticalItems;

            vm.DerivedCellHeight = xHeight;
            vm.DerivedCellWidth = xWidth;
            for (int j = 0; j < 500; j++)
            {
                // IconSize is text parsed with int.Parse for the square icon placeholder, so it
                // must hold an integer.
                var grid1 = new Grid() { Background = Brushes.DarkSeaGreen, Width = int.Parse(vm.IconSize),
                    Height = int.Parse(vm.IconSize) };

                // NaN height lets the label grid size to its text, and its vertical alignment then
                // puts the label at the top, middle or bottom of the cell; any other LabelPosition
                // keeps the default Stretch.
                var grid2 = new Grid() { Width = xWidth, Height = Double.NaN };

                switch (vm.LabelPosition)
                {
                    case LabelLayout.Top:
                        grid2.VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case LabelLayout.Center:
                        grid2.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case LabelLayout.Bottom:
                        grid2.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                }

                // BrushConverter accepts strings such as the #RRGGBB form the color handlers
                // store; the cast expects a solid color result.
                var brush = ((SolidColorBrush)new BrushConverter().ConvertFrom(vm.Color));

                // The label is a resource string followed by the cell index, 0 to 499.
                var textBlock = new TextBlock() { FontSize = vm.FontSize, Foreground = brush,
                    Text = ResourceService.Current.GetString("String2091") + j,
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                grid2.Children.Add(textBlock);

                var border = new Border() { Width = xWidth, Height = xHeight, BorderBrush = Brushes.Silver,
                    BorderThickness = new Thickness(1), Background = Brushes.White
                };

                var grid3 = new Grid();
                border.Child = grid3;

                grid3.Children.Add(grid1);
                // The icon is always added; the label is added only when NeedLabel is set,
                // overlaying it in the same grid.
                if (vm.NeedLabel)
                {
                    grid3.Children.Add(grid2);
                }
                wp.Children.Add(border);

                // Label height is measured from a separate resource string with the label's font
                // family and size, then truncated to int.
                vm.DerivedLabelHeight = (int)MeasureString(ResourceService.Current.GetString("String2092"),
                    vm.FontSize, textBlock.FontFamily.ToString()).Height;
            }
        }

        /// <summary>
        /// Splits the canvas between command bar and scroll area and returns the scroll area's size
        /// through the refs. The bar's thickness is CommandAreaWidth both ways, so both sizes start
        /// reduced by it: landscape with 100 gives 924 by 668. Top and bottom bars then restore the
        /// full width, left and right bars the full height. Fill and any unlisted value keep both
        /// reductions and add no rows, columns or bar.
        /// </summary>
        static void LayoutCommandAreaSize(int maxWidth, int maxHeight, BasicSettingVM vm, Grid virtualScreen, 
            WrapPanel wp, ScrollViewer scr, ref int scrollWidth, ref int scrollHeight)
        {
            int cmdWidth = vm.CommandAreaWidth;
            int cmdHeight = cmdWidth;
            scrollWidth = maxWidth - cmdWidth;
            scrollHeight = maxHeight - cmdHeight;

            var command = vm.CommandPosition;
            switch (command)
            {
                default:
                case CoomandLayout.Fill:
                    break;
                // None sizes the wrap panel to the whole canvas but keeps the reduced scroll sizes
                // that BuildVirtualItems uses for cells.
                case CoomandLayout.None:
                    wp.Width = maxWidth;
                    wp.Height = maxHeight;
                    break;
                case CoomandLayout.Upper:
                    // The star bar row takes whatever the fixed scroll row leaves, and the bar
                    // lands in row 0 by default, so only the scroll viewer needs its row set.
                    virtualScreen.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(cmdHeight, GridUnitType.Star) });
                    virtualScreen.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(scrollHeight) });
                    wp.Width = maxWidth;
                    scrollWidth = maxWidth;
                    Grid.SetRow(scr, 1);
                    var p1 = GenerateHorizontalCommandArea();
                    virtualScreen.Children.Add(p1);
                    break;
                case CoomandLayout.Lower:
                    // Mirror of Upper: the star row holds the scroll viewer and the fixed row 1
                    // holds the bar, so here the bar must be placed explicitly.
                    virtualScreen.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(scrollHeight, GridUnitType.Star) });
                    virtualScreen.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(cmdHeight) });
                    wp.Width = maxWidth;
                    scrollWidth = maxWidth;
                    Grid.SetRow(scr, 0);
                    var p2 = GenerateHorizontalCommandArea();
                    virtualScreen.Children.Add(p2);
                    Grid.SetRow(p2, 1);
                    break;
                case CoomandLayout.Left:
                    // Left and right use columns the same way with vertical icon stacks, and the
                    // scroll viewer takes the column the bar does not.
                    virtualScreen.ColumnDefinitions.Add(new ColumnDefinition()
                        { Width = new GridLength(cmdWidth, GridUnitType.Star) });
                    virtualScreen.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(scrollWidth) });
                    wp.Width = scrollWidth;
                    wp.Height = maxHeight;
                    scrollHeight = maxHeight;
                    Grid.SetColumn(scr, 1);
                    var p3 = GenerateVerticalCommandArea();
                    virtualScreen.Children.Add(p3);
                    break;
                case CoomandLayout.Right:
                    virtualScreen.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(scrollWidth, GridUnitType.Star) });
                    virtualScreen.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(cmdWidth) });
                    wp.Width = scrollWidth;
                    wp.Height = maxHeight;
                    scrollHeight = maxHeight;
                    Grid.SetColumn(scr, 0);
                    var p4 = GenerateVerticalCommandArea();
                    virtualScreen.Children.Add(p4);
                    Grid.SetColumn(p4, 1);
                    break;
            }
        }

        static StackPanel GenerateHorizontalCommandArea()
        {
            return GenerateCommandArea(Orientation.Horizontal);
        }

        static StackPanel GenerateVerticalCommandArea()
        {
            return GenerateCommandArea(Orientation.Vertical);
        }

        /// <summary>
        /// Builds the command bar from seven fixed icons in the given orientation.
        /// </summary>
        static StackPanel GenerateCommandArea(Orientation orientation)
        {
            var stackPanel = new StackPanel() { Orientation = orientation,
                Children = { GetImage("icon_parent.png"), GetImage("icon_top.png"), GetImage("icon_reload.png"),
                    GetImage("icon_download.png"), GetImage("icon_file-search.png"), GetImage("icon_syncpoints.png"),
                    GetImage("icon_system.png") } };
            return stackPanel;
        }

        static Image GetImage(string name)
        {
            // Icons load from a relative resource/ path at natural size with a 20 unit margin on
            // every side, which sets how much room the bar takes.
            return new Image() { Source = new BitmapImage(new Uri("resource/" + name, UriKind.RelativeOrAbsolute)),
                Stretch = Stretch.None,
                Margin = new Thickness(20) };
        }

        /// <summary>
        /// Measures one line of text in the current culture with the given font family name and
        /// size; the brush does not affect the size.
        /// </summary>
        static Size MeasureString(string text, double fontSize, string typeFace)
        {
            var formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new System.Windows.Media.Typeface(typeFace),
                fontSize,
                Brushes.White);
            return new Size(formattedText.Width, formattedText.Height);
        }

        /// <summary>
        /// Stores the picked color as #RRGGBB hex with alpha dropped, e.g. R 255, G 128, B 0 gives
        /// #FF8000.
        /// </summary>
        private void OnColorChangeL(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var sysColor = colorDialog.Color;
                string colorName = string.Format("#{0:X2}{1:X2}{2:X2}", sysColor.R, sysColor.G, sysColor.B);
                this._vmLandscape.Color = colorName;
            }
        }

        /// <summary>
        /// Accepts trimmed text holding an integer from 1 to 2048 inclusive, so " 12 " passes while
        /// 0, 2049 or letters fail. On failure the text is selected and the box focused so the user
        /// sees which value to correct.
        /// </summary>
        bool ValidateInt(TextBox control)
        {
            string text = control.Text.Trim();
            int result = 0;
            if (!Int32.TryParse(text, out result))
            {
                control.SelectAll();
                control.Focus();
                return false;
            }
            if (result < 1 || result > 2048)
            {
                control.SelectAll();
                control.Focus();
                return false;
            }

            return true;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Read before the tab is changed below, since the checks switch tabs to show any box
            // that fails.
            this.IsPortrait = this.Tab.SelectedIndex == 1;
            // The landscape boxes live on tab 0, so it is shown first in case one must be focused.
            this.Tab.SelectedIndex = 0;
            if (!ValidateInt(this.commandAreaL))
            {
                // Marking the event handled and returning keeps the dialog open; checking stops at
                // the first failing box.
                e.Handled = true;
                return;
            }
            if (!ValidateInt(this.horzCountL))
            {
                e.Handled = true;
                return;
            }
            if (!ValidateInt(this.vertCountL))
            {
                e.Handled = true;
                return;
            }
            if (!ValidateInt(this.fontSizeL))
            {
                e.Handled = true;
                return;
            }
            // Portrait boxes are checked only once a portrait view model exists, with tab 1 shown
            // first for the same reason.
            if (this._vmPortrait != null)
            {
                this.Tab.SelectedIndex = 1;
                if (!ValidateInt(this.commandArea))
                {
                    e.Handled = true;
                    return;
                }
                if (!ValidateInt(this.horzCount))
                {
                    e.Handled = true;
                    return;
                }
                if (!ValidateInt(this.vertCount))
                {
                    e.Handled = true;
                    return;
                }
                if (!ValidateInt(this.fontSize))
                {
                    e.Handled = true;
                    return;
                }
            }

            // Reached only when every checked box passed.
            DialogResult = true;
            Close();
        }

        private void OnColorChange(object sender, RoutedEventArgs e)
        {
            // Portrait counterpart of OnColorChangeL, writing to _vmPortrait.
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var sysColor = colorDialog.Color;
                string colorName = string.Format("#{0:X2}{1:X2}{2:X2}", sysColor.R, sysColor.G, sysColor.B);
                this._vmPortrait.Color = colorName;
            }
        }

        /// <summary>
        /// Runs on every selection change, including those made by OnOK and the Cancel branch, but
        /// acts only when tab 1 is shown and portrait is not yet enabled.
        /// </summary>
        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_vmPortrait == null && this.Tab.SelectedIndex == 1)
            {
                if (MessageBox.Show(this, ResourceService.Current.GetString("String2093"), 
                    ResourceService.Current.GetString("String2094"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The new view model starts from BasicSettingVM's defaults.
                    _vmPortrait = new BasicSettingVM();
                    _lastPortVM = _vmPortrait.Clone();
                    this.PortraitSetting.DataContext = _vmPortrait;
                    UpdatePortraitViewForce();
                }
                else
                {
                    // Declining returns to the landscape tab; the resulting selection change does
                    // nothing because the index is 0.
                    this.Tab.SelectedIndex = 0;
                }
            }
        }
    }
}
