/*
 * Runs either a restore or a backup of design templates on a background task and reports progress
 * through a BackupRestoreInfoVM bound as the DataContext. IsRestore, BackupFolder, WindowTitle and
 * Syncpoints must be set before Loaded fires. A restore uploads each backup zip in BackupFolder to
 * the syncpoint and folder encoded in its name through RestApi. A backup walks each syncpoint's
 * content tree with SYNCNELDesignTemplateUtil.AnalyzeContentTree, which writes zips into
 * BackupFolder. Both stop at the first failure: they show an error, close the window and return
 * false; on success the caller shows a completion message and closes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SYMETROCustomControls;
using SYNCNELClientCore;
using ZenneNix.Helper;
using ZenneNix.Model;

namespace ZenneNix
{
    /// <summary>
    /// BackupRestoreWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class BackupRestoreWindow : Window
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// リストアする場合はTrueを設定します
        /// </summary>
        public bool IsRestore { get; set; }
        /// <summary>
        /// リストアを行う場合は、リストア元のバックアップフォルダのパスを設定します
        /// </summary>
        public string BackupFolder { get; set; }
        /// <summary>
        /// ウィンドウタイトルを設定します
        /// </summary>
        public string WindowTitle { get; set; }

        /// <summary>
        /// syncpointの一覧を設定します
        /// </summary>
        public Syncpoint[] Syncpoints { get; set; }

        /// <summary>
        /// Shared between the background task and the UI, and changed from the task only inside
        /// UIDispatch.
        /// </summary>
        BackupRestoreInfoVM vm = new BackupRestoreInfoVM();

        public BackupRestoreWindow()
        {
            this.InitializeComponent();
            this.DataContext = vm;
            Loaded += BackupRestoreWindow_Loaded;
        }

        /// <summary>
        /// Set when the window loads and read by UIDispatch to compute the elapsed time.
        /// </summary>
        private DateTime startTime;
        
        private void BackupRestoreWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Title = WindowTitle;
            if (IsRestore == true)
            {
                this.BackupPanel.Visibility = Visibility.Collapsed;
                this.RestorePanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.BackupPanel.Visibility = Visibility.Visible;
                this.RestorePanel.Visibility = Visibility.Collapsed;
            }

            // The main bar counts syncpoints and is advanced only by ProcessBackup; a successful
            // restore sets it to 1 of 1.
            vm.MainProgressMaximum = Syncpoints.Count();
            startTime = DateTime.Now;

            // The work runs off the UI thread so the progress bars can repaint, and each step
            // marshals back to the UI thread through UIDispatch.
            Task.Factory.StartNew(() =>
            {
                if (IsRestore == true)
                {
                    // 失敗時はエラーを表示して閉じたので、完了メッセージは出さない
                    if (ProcessRestore() == false)
                    {
                        return;
                    }
                    UIDispatch(() =>
                    {
                        MessageBox.Show(ResourceService.Current.GetString("String2139"));
                        this.Close();
                    });
                }
                else
                {
                    if (ProcessBackup() == false)
                    {
                        return;
                    }
                    UIDispatch(() =>
                    {
                        MessageBox.Show(ResourceService.Current.GetString("String2140"));
                        this.Close();
                    });
                }
            });
        }

        private bool ProcessRestore()
        {
            var restApi = RestApi.Instance;
            
            //バックアップフォルダの一覧を取得する
            var targetList = SYNCNELDesignTemplateUtil.GetTargetBackupList(BackupFolder, Syncpoints);
            // The sub bar counts zip files during a restore, advancing before each upload.
            UIDispatch(() =>
            {
                vm.SubProgressValue = 0;
                vm.SubProgressMaximum = targetList.Count;
            });
            foreach (var zipFile in targetList)
            {
                // Any exception inside the try leaves this false, so a parse error, lookup error
                // or upload error all end the restore the same way.
                var result = false;
                try
                {
                    var fileName = Path.GetFileNameWithoutExtension(zipFile);
                    // Backup files are named syncpointId_contentsFolderId; a name without two
                    // numeric parts makes Int64.Parse or the index throw, which fails the restore.
                    var fileParts = fileName.Split('_');
                    var syncpointId = Int64.Parse(fileParts[0]);
                    var contentsFolderId = Int64.Parse(fileParts[1]);

                    var contents = restApi.GetSyncpointContents(syncpointId, contentsFolderId);
                    UIDispatch(() =>
                    {
                        vm.SubProgressValue += 1;
                        // The contents lookup only feeds this message; a null result leaves the
                        // message null.
                        vm.SubMessage = contents?.content_path;
                    });

                    result = restApi.UploadFile(syncpointId, contentsFolderId, zipFile);
                }
                catch (Exception ex)
                {
                    logger.Debug(ex.ToString);
                }
                // On a failed upload the error is shown, the window is closed and the remaining
                // files are not uploaded.
                if (result == false)
                {
                    UIDispatch(() =>
                    {
                        MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2143") + ResourceService.Current.GetString("String2142"));
                        Close();
                    });
                    return false;
                }
            }
            // Forces every bar to full and shows the finished message.
            UIDispatch(() =>
            {
                vm.SubMessage = "";
                vm.MainMessage = ResourceService.Current.GetString("String2171");
                vm.SubProgressMaximum = 1;
                vm.SubProgressValue = 1;
                vm.MainProgressMaximum = 1;
                vm.MainProgressValue = 1;
            });
            return true;
        }

        /// <summary>
        /// For each syncpoint, resets the sub bar to its content_folder_count and calls
        /// AnalyzeContentTree with two callbacks. The first runs for each visited content and
        /// advances the sub bar. The second counts a backed-up template and logs its zip path,
        /// BackupFolder\syncpointId_id.zip, which is the name format ProcessRestore parses.
        /// </summary>
        private bool ProcessBackup()
        {
            logger.Debug("Start design template backup");
            foreach (var sp in Syncpoints)
            {
                UIDispatch(() =>
                {
                    vm.MainMessage = sp.name;
                    vm.SubProgressMaximum = sp.content_folder_count;
                    vm.SubMessage = "";
                    vm.SubProgressValue = 0;
                });
                try
                {
                    var result = SYNCNELDesignTemplateUtil.AnalyzeContentTree(sp, BackupFolder,
                        content =>
                        {
                            UIDispatch(() =>
                            {
                                vm.SubMessage = content.content_path;
                                vm.SubProgressValue++;
                            });
                        },
                        content =>
                        {
                            UIDispatch(() =>
                            {
                                vm.TotalDesigntemplatedFolderCount++;
                                logger.Debug("Backup [" + content.content_path + "] Design Templete to  [" + BackupFolder + "\\" + content.syncpoint_id + "_" + content.id + ".zip]");
                            });
                        });
                    // A false result from AnalyzeContentTree is handled the same way as an
                    // exception.
                    if (result == false)
                    {
                        UIDispatch(() =>
                        {
                            MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2172") + ResourceService.Current.GetString("String2142"));
                            Close();
                        });
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    //Exceptionが起こったらエラーを表示して閉じ、残りはバックアップしない
                    logger.Debug(ex.ToString);
                    UIDispatch(() =>
                    {
                        MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2172") + ResourceService.Current.GetString("String2142"));
                        Close();
                    });
                    return false;
                }
                UIDispatch(() =>
                {
                    // Advanced after each syncpoint that was backed up.
                    vm.MainProgressValue++;
                });
            }
            logger.Debug("End design template backup");
            return true;
        }
        /// <summary>
        /// Before each dispatched action it refreshes the elapsed time as hh:mm:ss, so 1 h 2 min 5
        /// s gives "01:02:05". The Hours component drops whole days. The clock only moves when
        /// progress is dispatched. Both Invoke calls block the background task until the UI thread
        /// has run them.
        /// </summary>
        private void UIDispatch(System.Action method)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var span = DateTime.Now - startTime;
                vm.ElappseTime = span.Hours.ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
            });
            Application.Current.Dispatcher.Invoke(method);
        }
    }
}
