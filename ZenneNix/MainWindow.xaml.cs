/*
 * Drives the template editor window. On load it signs in and opens a design template zip into a
 * SYMETRODataModel, then draws the widgets of the current orientation as draggable frames over a
 * background and grid. Each edit pushes an item built by ToUndoItem before the model changes, and
 * undo puts the popped item's model back and redraws. The selection is either one frame or a
 * band-selected group whose frame moves its members by the change in its margin. Server menu items
 * fetch syncpoints and pass them on to the backup, restore and repair windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SYMETROCustomControls;
using SYMETROCustomControls.model;
using SYNCNELClientCore;
using ZenneNix.Helper;
using ZenneNix.Model;
using ZenneNix.Properties;
using Line = System.Windows.Shapes.Line;

namespace ZenneNix
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// サインイン、デザインテンプレートの編集、各ウィンドウの起動
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// サインインしたパスワード（LoginWindow が設定する）
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Template being edited; it is set only after OpenTemplate succeeds, and the editing
        /// handlers dereference it.
        /// </summary>
        private SYMETRODataModel _model;
        /// <summary>
        /// Items pushed before each change, with the most recent state to return to on top; the
        /// stack is cleared when another template is opened.
        /// </summary>
        private readonly Stack<UndoItem> _undo = new Stack<UndoItem>();
        /// <summary>
        /// Shared with GridSettingWindow, which edits this same instance.
        /// </summary>
        private readonly GridSettingVM _grid = new GridSettingVM();

        /// <summary>
        /// The single selected frame; null when nothing is selected or when a group is selected.
        /// </summary>
        private WidgetFrame _selected;
        /// <summary>
        /// Group frame from a band selection, or null; it sits in Frames next to the widget frames
        /// until ClearSelection removes it.
        /// </summary>
        private WidgetGroupFrame _group;
        private readonly List<WidgetFrame> _groupMembers = new List<WidgetFrame>();
        /// <summary>
        /// Group margin at the last member move, so that MoveGroupMembers applies only the newest
        /// delta.
        /// </summary>
        private Thickness _groupMargin;
        /// <summary>
        /// Current band in Screen coordinates; it is Rect.Empty when the pointer has not moved
        /// since the last drop.
        /// </summary>
        private Rect _band = Rect.Empty;

        // WidgetFrame の枠の幅（画像は Margin からこの分だけ内側に描かれる）
        private const int FrameBorder = 5;

        public MainWindow()
        {
            InitializeComponent();
            // 背面のレイヤーでドラッグすると範囲選択
            BandLayer.MouseDragAsObservable(MouseButton.Left, OnBandDropped).Subscribe(OnBandMove);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings.Upgrade copies values from an earlier version's settings; the flag makes
            // this happen once per installed version.
            if (!Settings.Default.IsUpgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.IsUpgraded = true;
                Settings.Default.Save();
            }

            // The login dialog appears only when the remembered sign-in fails; cancelling it
            // closes the window before any template is loaded.
            if (!SignInWithRememberedPassword() && !ShowLogin())
            {
                Close();
                return;
            }
            // Starts with the default template, the same one OnNew opens.
            OpenTemplate(FileUtil.GetDefaultDesignTemplatePath());
        }

        /// <summary>
        /// 保存されたパスワードでサインインする（LoginWindow.OnOK と同じ手順）
        /// </summary>
        private bool SignInWithRememberedPassword()
        {
            // When Item6 holds no remembered value, the silent sign-in is skipped.
            var remembered = Settings.Default.Item6;
            if (string.IsNullOrWhiteSpace(remembered) || remembered.Equals(CryptHelper.CasualCrypt("")))
            {
                return false;
            }
            // Any exception from decryption or from the connection counts as a failed sign-in, so
            // the login dialog is shown instead.
            try
            {
                var password = CryptHelper.CasualDecrypt(Settings.Default.Item5);
                var restApi = RestApi.Instance;
                restApi.SetConnectionInfo(Settings.Default.Server, Settings.Default.LastUser, password, Settings.Default.UseProxy,
                    CryptHelper.CasualDecrypt(Settings.Default.Item1), CryptHelper.CasualDecrypt(Settings.Default.Item2));
                if (!restApi.CreateUserSession(password))
                {
                    return false;
                }
                // Password is set only once the session has been created.
                Password = password;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool ShowLogin()
        {
            // Any result other than OK, including closing the dialog, counts as a failed sign-in.
            if (new LoginWindow { Owner = this }.ShowDialog() != true)
            {
                return false;
            }
            // LoginWindow は設定をメモリ上で変更するだけなので、ここで保存する
            Settings.Default.Save();
            return true;
        }

        #region template

        /// <summary>
        /// Unpacks and checks the zip in a new temporary folder. On failure it shows an alert,
        /// opens the error report if one was written, and leaves the current model in place.
        /// </summary>
        private void OpenTemplate(string zipFile)
        {
            var folder = FileUtil.GetTemporaryFolder();
            var result = SYMETRODataUtil.ValidateZipFile(zipFile, folder);
            if (result != DesignTemplateValidation.Success)
            {
                UIHelper.AlertLoadDesignTemplateError(result);
                var report = SYMETRODataUtil.GetTemporaryErrorReportFilePath();
                if (File.Exists(report))
                {
                    // Process.Start with a file path opens the file in the program associated with
                    // its type.
                    Process.Start(report);
                }
                return;
            }
            // null のときはメッセージ表示済み、開いていたテンプレートのまま
            var model = SYMETRODataUtil.LoadDocument(folder);
            if (model == null)
            {
                return;
            }
            // The undo stack is cleared because its items belong to the previous template.
            _model = model;
            _undo.Clear();
            Draw();
        }

        /// <summary>
        /// Callers run this before changing the model, so the item is taken from the state that
        /// undo should return to.
        /// </summary>
        private void PushUndo()
        {
            _undo.Push(SYMETRODataUtil.ToUndoItem(_model));
        }

        private void OnNew(object sender, RoutedEventArgs e)
        {
            OpenTemplate(FileUtil.GetDefaultDesignTemplatePath());
        }

        private void OnOpen(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Design template (*.zip)|*.zip" };
            if (dialog.ShowDialog(this) == true)
            {
                OpenTemplate(dialog.FileName);
            }
        }

        private void OnSaveAs(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Filter = "Design template (*.zip)|*.zip", DefaultExt = ".zip" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            // Zips the work folder of the item ToUndoItem builds from the model, copies that zip
            // over the chosen file, and then deletes the temporary zip.
            var zipFile = ZipUtil.Zip(SYMETRODataUtil.ToUndoItem(_model).Model.WorkFolder);
            File.Copy(zipFile, dialog.FileName, true);
            File.Delete(zipFile);
        }

        private void OnUndo(object sender, RoutedEventArgs e)
        {
            // Nothing happens on an empty stack; there is no redo, so a popped item is gone.
            if (_undo.Count == 0)
            {
                return;
            }
            _model = _undo.Pop().Model;
            Draw();
        }

        private void OnBackgroundImage(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Image (*.png;*.jpg;*.bmp)|*.png;*.jpg;*.bmp" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            // The image is added to the template's resources and referenced by file name only,
            // because Draw resolves layout.image against the resource folder.
            PushUndo();
            _model.AddResource(dialog.FileName);
            _model.Current.layout.image = Path.GetFileName(dialog.FileName);
            Draw();
        }

        private void OnLandscape(object sender, RoutedEventArgs e)
        {
            // Switching orientation is not pushed as an undoable change.
            _model.Current = _model.Landscape;
            Draw();
        }

        private void OnPortrait(object sender, RoutedEventArgs e)
        {
            // The first switch builds the portrait layout from a deep copy of landscape with Swap
            // applied; undo is pushed first, so undo removes the portrait it creates.
            if (_model.Portrait == null)
            {
                PushUndo();
                _model.Portrait = _model.Landscape.CloneDeep();
                _model.Portrait.Swap();
            }
            _model.Current = _model.Portrait;
            Draw();
        }

        private void OnGeneralSettings(object sender, RoutedEventArgs e)
        {
            PushUndo();
            // The window receives the layout objects themselves; the portrait layout is null when
            // no portrait exists.
            var window = new GeneralSettingWindow { Owner = this, layout = _model.Landscape.layout, layoutV = _model.Portrait?.layout };
            if (window.ShowDialog() != true)
            {
                // A cancelled dialog discards the item pushed above, leaving the undo stack as it
                // was.
                _undo.Pop();
                return;
            }
            Draw();
        }

        private void OnBasicSettings(object sender, RoutedEventArgs e)
        {
            PushUndo();
            var window = new BasicSettingWindow { Owner = this };
            if (window.ShowDialog() != true)
            {
                _undo.Pop();
                return;
            }
            ApplyBasicSetting(window._vmLandscape, _model.Landscape.layout);
            if (window._vmPortrait != null)
            {
                // Portrait values first create the portrait layout when none exists, the same way
                // OnPortrait does.
                if (_model.Portrait == null)
                {
                    _model.Portrait = _model.Landscape.CloneDeep();
                    _model.Portrait.Swap();
                }
                ApplyBasicSetting(window._vmPortrait, _model.Portrait.layout);
            }
            // The view switches to portrait only when the dialog ended on portrait and a portrait
            // exists; otherwise the current orientation stays.
            if (window.IsPortrait && _model.Portrait != null)
            {
                _model.Current = _model.Portrait;
            }
            Draw();
        }

        /// <summary>
        /// Copies the dialog values into one layout. Icons are square, so IconSize sets both sides
        /// and must be integer text, or int.Parse throws.
        /// </summary>
        private static void ApplyBasicSetting(BasicSettingVM vm, Layout layout)
        {
            layout.cell.width = vm.DerivedCellWidth;
            layout.cell.height = vm.DerivedCellHeight;
            layout.icon.width = int.Parse(vm.IconSize);
            layout.icon.height = int.Parse(vm.IconSize);
            // A layout with no name section gets no font or colour values.
            if (layout.name != null)
            {
                layout.name.font_size = vm.FontSize;
                layout.name.color = vm.Color;
            }
        }

        private void OnGridSettings(object sender, RoutedEventArgs e)
        {
            // Only the grid layer is redrawn; frames and the selection stay as they are.
            if (new GridSettingWindow { Owner = this, VM = _grid }.ShowDialog() == true)
            {
                DrawGrid();
            }
        }

        private void OnViewYaml(object sender, RoutedEventArgs e)
        {
            // The portrait source is null when the template has no portrait.
            new ViewYAMLCodeWindow
            {
                Owner = this,
                LandscapeSource = _model.Landscape.Serialize(),
                PortraitSource = _model.Portrait?.Serialize()
            }.ShowDialog();
        }

        #endregion template

        #region server

        private void OnSignIn(object sender, RoutedEventArgs e)
        {
            ShowLogin();
        }

        private void OnEditLoginScreen(object sender, RoutedEventArgs e)
        {
            new EditLoginWindow { Owner = this }.ShowDialog();
        }

        private void OnUploadLoginScreen(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Login screen (*.zip)|*.zip" };
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }
            // A null result means the upload failed; any other text is shown as it was returned.
            var result = RestApi.Instance.UploadUserLoginScreen(Settings.Default.LastUser, dialog.FileName);
            MessageBox.Show(this, result ?? "Failed to upload the login screen.");
        }

        /// <summary>
        /// Shows a message and returns null on failure; each caller stops on null.
        /// </summary>
        private Syncpoint[] GetSyncpoints()
        {
            var syncpoints = RestApi.Instance.GetUserSyncpoints();
            if (syncpoints == null)
            {
                MessageBox.Show(this, "Failed to get the syncpoints.");
            }
            return syncpoints;
        }

        /// <summary>
        /// バックアップはデバッグログの隣の backup フォルダに置く
        /// </summary>
        private static string GetBackupBaseFolder()
        {
            // CreateDirectory also returns the folder when it already exists, so every call yields
            // the same path.
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galahad", "backup")).FullName;
        }

        private static string NewBackupFolder()
        {
            // Each backup gets a timestamped subfolder, and the names sort in time order as text;
            // two calls within the same second return the same folder.
            return Directory.CreateDirectory(Path.Combine(GetBackupBaseFolder(), DateTime.Now.ToString("yyyyMMddHHmmss"))).FullName;
        }

        private void OnBackup(object sender, RoutedEventArgs e)
        {
            var syncpoints = GetSyncpoints();
            if (syncpoints == null)
            {
                return;
            }
            new BackupRestoreWindow { Owner = this, IsRestore = false, BackupFolder = NewBackupFolder(), Syncpoints = syncpoints, WindowTitle = "Backup" }.ShowDialog();
        }

        private void OnRestore(object sender, RoutedEventArgs e)
        {
            var syncpoints = GetSyncpoints();
            if (syncpoints == null)
            {
                return;
            }
            // The list window chooses which folder under the base to restore from; cancelling it
            // ends the restore.
            var list = new BackupListWindow { Owner = this, BackupBaseFolder = GetBackupBaseFolder(), Syncpoints = syncpoints };
            if (list.ShowDialog() != true)
            {
                return;
            }
            new BackupRestoreWindow { Owner = this, IsRestore = true, BackupFolder = list.BackupFolder, Syncpoints = syncpoints, WindowTitle = "Restore" }.ShowDialog();
        }

        private void OnFixAll(object sender, RoutedEventArgs e)
        {
            var syncpoints = GetSyncpoints();
            if (syncpoints == null)
            {
                return;
            }
            // Repair also gets a fresh timestamped folder under the backup base.
            new FixDesignTemplateBatch { Owner = this, Syncpoints = syncpoints, BackupFolder = NewBackupFolder() }.ShowDialog();
        }

        #endregion server

        #region canvas

        /// <summary>
        /// Rebuilds the canvas from the current layout. The selection is cleared first because the
        /// old frames and group frame are discarded; then the screen size, background, frames and
        /// grid are set in turn.
        /// </summary>
        private void Draw()
        {
            ClearSelection();
            var template = _model.Current;
            // Portrait gives a 768 by 1024 screen and landscape 1024 by 768; DrawGrid reads these
            // sizes, so they must be set before it runs.
            Screen.Width = _model.IsPortrait() ? 768 : 1024;
            Screen.Height = _model.IsPortrait() ? 1024 : 768;

            var image = _model.GetResourceFullPath(template.layout.image);
            // A missing image file leaves the background empty instead of failing.
            BackgroundImage.Source = File.Exists(image) ? WidgetFrame.GetBitmapImage(File.ReadAllBytes(image)) : null;

            Frames.Children.Clear();
            // Actions are added before contents, so where they overlap, content frames are drawn
            // above action frames.
            foreach (var item in template.actions)
            {
                AddFrame(item.Key, item.Value.image, item.Value, item.Value.position_x, item.Value.position_y);
            }
            foreach (var item in template.contents)
            {
                AddFrame(item.Key, item.Value.image, item.Value, item.Value.position_x, item.Value.position_y);
            }
            DrawGrid();
        }

        /// <summary>
        /// Frames are shifted out by FrameBorder so the image inside the border lands on the stored
        /// position: position_x 100 gives Margin.Left 95.
        /// </summary>
        private void AddFrame(string key, string image, object item, int x, int y)
        {
            var frame = new WidgetFrame
            {
                ImagePath = _model.GetResourceFullPath(image),
                AdHocTitle = key,
                Model = item,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(x - FrameBorder, y - FrameBorder, 0, 0),
                DragStart = (f, origin, start) =>
                {
                    Select(f);
                    return true;
                },
                DragMove = (f, origin, start, last, current) =>
                {
                    // The new margin is the drag-start margin plus the pointer's total travel:
                    // origin 95, start 200 and current 240 give 135.
                    f.Margin = new Thickness(origin.X + current.X - start.X, origin.Y + current.Y - start.Y, 0, 0);
                    return true;
                },
                DragCompleted = (f, from, to) =>
                {
                    // クリックだけ、動かないキー操作では Undo を積まない
                    if (f.Margin.Left != from.X || f.Margin.Top != from.Y)
                    {
                        // Undo is pushed before WritePosition, while the model still holds the old
                        // position, so undo returns the frame to where it started.
                        PushUndo();
                        WritePosition(f);
                    }
                    return true;
                }
            };
            Frames.Children.Add(frame);
            frame.CreateImage();
        }

        /// <summary>
        /// Reverses AddFrame's offset: Margin.Left 135 stores position_x 140, and the cast
        /// truncates, so 135.7 also stores 140. Writing through dynamic accepts any item with
        /// position_x and position_y; any other item throws at run time.
        /// </summary>
        private static void WritePosition(WidgetFrame frame)
        {
            dynamic item = frame.Model;
            item.position_x = (int)frame.Margin.Left + FrameBorder;
            item.position_y = (int)frame.Margin.Top + FrameBorder;
        }

        private void Select(WidgetFrame frame)
        {
            // Clearing first keeps at most one kind of selection active.
            ClearSelection();
            frame.IsSelected = true;
            _selected = frame;
        }

        private void ClearSelection()
        {
            if (_selected != null)
            {
                _selected.IsSelected = false;
                _selected = null;
            }
            if (_group != null)
            {
                // Members lose their group mark and the group frame is taken off the canvas.
                _groupMembers.ForEach(member => member.IsGroupSelected = false);
                _groupMembers.Clear();
                Frames.Children.Remove(_group);
                _group = null;
            }
        }

        private void OnBandMove(MouseDragEventArgs e)
        {
            // Both points are translated into Screen coordinates, and the two-point Rect
            // constructor normalises direction, so a drag up or to the left still gives a positive
            // size.
            _band = new Rect(TranslatePoint(e.StartLocation, Screen), TranslatePoint(e.Location, Screen));
            Band.Margin = new Thickness(_band.Left, _band.Top, 0, 0);
            Band.Width = _band.Width;
            Band.Height = _band.Height;
            Band.Visibility = Visibility.Visible;
        }

        private void OnBandDropped()
        {
            // The band is copied and reset first so the next drag starts from Rect.Empty; a click
            // with no movement leaves it empty and only clears the selection.
            var band = _band;
            _band = Rect.Empty;
            Band.Visibility = Visibility.Collapsed;
            ClearSelection();
            if (band.IsEmpty)
            {
                return;
            }

            // A frame counts as touched when its box, taken from its margin and size, overlaps the
            // band at all, not only when it lies fully inside.
            var touched = Frames.Children.OfType<WidgetFrame>()
                .Where(f => band.IntersectsWith(new Rect(f.Margin.Left, f.Margin.Top, f.GetWidth(), f.GetHeight())))
                .ToList();
            // One hit selects that frame, two or more form a group, and no hit leaves nothing
            // selected.
            if (touched.Count == 1)
            {
                Select(touched[0]);
            }
            else if (touched.Count > 1)
            {
                MakeGroup(touched);
            }
        }

        /// <summary>
        /// The group frame is the members' bounding box: members at (10,20) sized 50x40 and at
        /// (100,5) sized 30x30 give margin (10,5), width 130-10=120 and height 60-5=55.
        /// </summary>
        private void MakeGroup(List<WidgetFrame> members)
        {
            var left = members.Min(f => f.Margin.Left);
            var top = members.Min(f => f.Margin.Top);
            var group = new WidgetGroupFrame
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(left, top, 0, 0),
                Width = members.Max(f => f.Margin.Left + f.GetWidth()) - left,
                Height = members.Max(f => f.Margin.Top + f.GetHeight()) - top,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.DodgerBlue,
                BorderThickness = new Thickness(2),
                AdjustEdge = MoveGroupMembers,
                DragCompleted = (g, from, to) =>
                {
                    CommitGroupMove();
                    return true;
                }
            };
            // A mouse drag moves the group frame and MoveGroupMembers then shifts the members by
            // the same amount; positions reach the model only when the drag completes.
            group.MouseDragAsObservable(MouseButton.Left, CommitGroupMove, null).Subscribe(e =>
            {
                group.Margin = new Thickness(e.OriginLocation.X + e.Location.X - e.StartLocation.X, e.OriginLocation.Y + e.Location.Y - e.StartLocation.Y, 0, 0);
                MoveGroupMembers(group);
            });

            members.ForEach(member => member.IsGroupSelected = true);
            _groupMembers.AddRange(members);
            // Records the starting margin that MoveGroupMembers measures against.
            _groupMargin = group.Margin;
            _group = group;
            Frames.Children.Add(group);
        }

        /// <summary>
        /// グループの Margin の変化分だけメンバーを移動する
        /// </summary>
        private void MoveGroupMembers(WidgetGroupFrame group)
        {
            // Example: a group moved from Left 10 to 25 moves every member 15 to the right;
            // storing the new margin means the next call measures from 25.
            var dx = group.Margin.Left - _groupMargin.Left;
            var dy = group.Margin.Top - _groupMargin.Top;
            _groupMembers.ForEach(member => member.Margin = new Thickness(member.Margin.Left + dx, member.Margin.Top + dy, 0, 0));
            _groupMargin = group.Margin;
        }

        private void CommitGroupMove()
        {
            // Pushing before writing keeps the members' old positions in the undo item; every
            // member is written, moved or not.
            PushUndo();
            _groupMembers.ForEach(WritePosition);
        }

        /// <summary>
        /// 矢印キーはキャンバスへ（メニュー操作中を除く）
        /// </summary>
        private static bool IsArrowKey(KeyEventArgs e)
        {
            // While a menu item has focus, arrow keys navigate the menu and are not passed on.
            return (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
                && !(e.OriginalSource is MenuItem);
        }

        /// <summary>
        /// Preview handlers see arrow keys before the focused control does. A group takes
        /// precedence over a single frame, and with no selection the keys pass through untouched.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsArrowKey(e))
            {
                return;
            }
            if (_group != null)
            {
                _group.OnArrowKeyDown(e);
            }
            else if (_selected != null)
            {
                _selected.OnArrowKeyDown(e);
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Key up goes to the same target as key down.
            if (!IsArrowKey(e))
            {
                return;
            }
            if (_group != null)
            {
                _group.OnArrowKeyUp(e);
            }
            else if (_selected != null)
            {
                _selected.OnArrowKeyUp(e);
            }
        }

        /// <summary>
        /// GridSettingVM のグリッド線（Origin から GridWidth 毎、MainLineCount 本毎に太線）
        /// </summary>
        private void DrawGrid()
        {
            // Every call removes all lines and draws them again.
            GridLayer.Children.Clear();
            GridLayer.Opacity = _grid.Opacity;
            // The colour is text that BrushConverter must parse, or it throws.
            var brush = (Brush)new BrushConverter().ConvertFrom(_grid.Color);
            var width = Screen.Width;
            var height = Screen.Height;
            // Center puts the origin in the middle of the screen; right-side origins use the right
            // edge, bottom origins use the bottom edge, and the rest use the left and top edges.
            var originX = _grid.Origin == GridOrigin.Center ? width / 2
                : _grid.Origin == GridOrigin.RightTop || _grid.Origin == GridOrigin.RightBottom ? width : 0;
            var originY = _grid.Origin == GridOrigin.Center ? height / 2
                : _grid.Origin == GridOrigin.LeftBottom || _grid.Origin == GridOrigin.RightBottom ? height : 0;

            // count spans the longer side in both directions from any origin: width 1024, height
            // 768 and GridWidth 50 give 21, so i runs from -21 to 21.
            var count = (int)(Math.Max(width, height) / _grid.GridWidth) + 1;
            for (var i = -count; i <= count; i++)
            {
                // Every MainLineCount-th line from the origin is 2 wide: with 5, i = -10, -5, 0, 5
                // are thick; with 0 or less, all lines are thin.
                var thickness = _grid.MainLineCount > 0 && i % _grid.MainLineCount == 0 ? 2 : 1;
                var x = originX + i * _grid.GridWidth;
                var y = originY + i * _grid.GridWidth;
                // Lines outside the screen are skipped: an origin of 512 with GridWidth 50 keeps x
                // from 12 to 1012.
                if (x >= 0 && x <= width)
                {
                    GridLayer.Children.Add(new Line { X1 = x, Y1 = 0, X2 = x, Y2 = height, Stroke = brush, StrokeThickness = thickness });
                }
                if (y >= 0 && y <= height)
                {
                    GridLayer.Children.Add(new Line { X1 = 0, Y1 = y, X2 = width, Y2 = y, Stroke = brush, StrokeThickness = thickness });
                }
            }
        }

        #endregion canvas
    }
}
