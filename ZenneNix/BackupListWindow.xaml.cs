/*
 * Shows the backup folders found under BackupBaseFolder and returns the one the user picks. When
 * the window loads, a background task scans the subfolders in descending name order. For each
 * subfolder it asks SYNCNELDesignTemplateUtil.GetTargetBackupList for the files that belong to
 * Syncpoints. Folders whose name is exactly 14 characters and that hold at least one such file
 * become BackupFolderInfoVM rows, which are added to Backups on the UI thread. Picking a row
 * stores its path in BackupFolder and closes the dialog with a true result, so BackupBaseFolder
 * and Syncpoints must be set before the window loads.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SYMETROCustomControls;
using SYNCNELClientCore;
using ZenneNix.Helper;

namespace ZenneNix
{
    /// <summary>
    /// BackupListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupListWindow : Window
    {
        /// <summary>
        /// バックアップ本体フォルダパスを設定します
        /// </summary>
        public string BackupBaseFolder { private get; set; }
        /// <summary>
        /// ダイアログで選択されたバックアップフォルダのパスを返します
        /// </summary>
        public string BackupFolder { get; private set; }

        public Syncpoint[] Syncpoints { get; set; }
        /// <summary>
        /// Bound as the DataContext, so it is only changed through UIDispatch on the UI thread.
        /// </summary>
        ObservableCollection<BackupFolderInfoVM> Backups = new ObservableCollection<BackupFolderInfoVM>();

        public BackupListWindow()
        {
            InitializeComponent();
            Loaded += BackupListWindow_Loaded;
            DataContext = Backups;
        }

        private void BackupListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                // For names of the form yyyyMMddHHmmss, descending string order puts the newest
                // backup first.
                foreach (var backupFolder in Directory.GetDirectories(BackupBaseFolder).OrderByDescending(s => s).ToArray())
                {
                    var files = SYNCNELDesignTemplateUtil.GetTargetBackupList(backupFolder, Syncpoints);
                    var fileName = Path.GetFileNameWithoutExtension(backupFolder);
                    // The length is the only check: the name is cut at offsets 0, 4, 6, 8, 10 and
                    // 12, and the digits are not verified.
                    if (fileName.Length == 14 && files.Count > 0)
                    {
                        var yyyy = fileName.Substring(0, 4);
                        var mm = fileName.Substring(4, 2);
                        var dd = fileName.Substring(6, 2);
                        var hh = fileName.Substring(8, 2);
                        var min = fileName.Substring(10, 2);
                        var ss = fileName.Substring(12, 2);
                        var bi = new BackupFolderInfoVM()
                        {
                            BackupPath = backupFolder,
                            DateDesc = yyyy + "-" + mm + "-" + dd + " " + hh + ":" + min + ":" + ss,
                            TemplateCount = files.Count,
                        };
                        // Dispatcher.Invoke is synchronous, so rows appear in scan order.
                        UIDispatch(() =>
                        {
                            Backups.Add(bi);
                        });
                    }
                }
            });
        }

        private void UIDispatch(Action method)
        {
            App.Current.Dispatcher.Invoke(method);
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
            {
                return;
            }
            // SelectedIndex is -1 when the selection is cleared, so no folder is chosen.
            if (listBox.SelectedIndex == -1)
            {
                return;
            }

            var vm = listBox.SelectedItem as BackupFolderInfoVM;
            BackupFolder = vm.BackupPath;

            // Setting DialogResult requires the window to have been shown with ShowDialog.
            DialogResult = true;
            Close();
        }
    }

    public class BackupFolderInfoVM
    {
        public string BackupPath { get; set; }
        public string DateDesc { get; set; }
        public int TemplateCount { get; set; }
    }
}
