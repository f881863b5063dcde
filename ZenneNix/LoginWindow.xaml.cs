/*
 * Asks for the password and opens a user session through the shared RestApi instance, using the
 * server, user name and proxy credentials kept in application settings. After a successful login
 * it records the "remember password" choice in Item5 and Item6 and passes the password to the
 * owning MainWindow. The Loaded handler sets the checkbox from Item6. The settings button instead
 * runs SettingWindow, which logs in by itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenneNix.Helper;
using ZenneNix.Properties;
using SYNCNELClientCore;

namespace ZenneNix
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            this.InitializeComponent();
            // The checkbox is set from settings only once the XAML controls are loaded.
            Loaded += this.LoginWindow_Loaded;
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // OnOK stores an encrypted timestamp in Item6 when remembering and the encrypted empty
            // string otherwise, so that value or a blank setting means unchecked.
            if (Properties.Settings.Default.Item6.Equals(CryptHelper.CasualCrypt("")) || string.IsNullOrWhiteSpace(Properties.Settings.Default.Item6))
            {
                RemindPassword.IsChecked = false;
            }
            else if (!RemindPassword.IsChecked.GetValueOrDefault())
            {
                RemindPassword.IsChecked = true;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            var password = password1.Password;

            var server = Properties.Settings.Default.Server;
            var lastUserName = Properties.Settings.Default.LastUser;
            var useProxy = Properties.Settings.Default.UseProxy;
            // SetProxyAuthorizeWindow stores the proxy credentials encrypted in Item1 and Item2,
            // so they are decrypted before use.
            var proxyUser = CryptHelper.CasualDecrypt(Properties.Settings.Default.Item1);
            var proxyPassword = CryptHelper.CasualDecrypt(Properties.Settings.Default.Item2);

            try
            {
                if (string.IsNullOrEmpty(password))
                {
                    MessageBox.Show(this, ResourceService.Current.GetString("String2100"), ResourceService.Current.GetString("String2097"), MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                var restApi = RestApi.Instance;
                restApi.SetConnectionInfo(server, lastUserName, password, useProxy, proxyUser, proxyPassword);
                // A false result is turned into an exception so that a refused login and a thrown
                // error both reach the same message below.
                if (!restApi.CreateUserSession(password))
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // On any failure the dialog stays open and no setting is changed.
                MessageBox.Show(this, ResourceService.Current.GetString("String2101"), ResourceService.Current.GetString("String2097"));
                return;
            }

            // These settings are changed only after a successful login, and this method does not
            // save them.
            if (RemindPassword.IsChecked.GetValueOrDefault())
            {
                Properties.Settings.Default.Item5 = CryptHelper.CasualCrypt(password);
                Properties.Settings.Default.Item6 = CryptHelper.CasualCrypt(DateTime.Now.ToBinary().ToString());
            }
            else
            {
                // When the box is unchecked, Item5 gets a fixed encrypted value instead of the
                // password, and Item6 gets the value that the Loaded handler reads as unchecked.
                Properties.Settings.Default.Item5 = CryptHelper.CasualCrypt("123456789");
                Properties.Settings.Default.Item6 = CryptHelper.CasualCrypt("");
            }

            ((MainWindow)Owner).Password = password;

            // Owner must be a MainWindow for the cast above; DialogResult true tells the caller of
            // ShowDialog that login succeeded.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 代理设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProxySetting(object sender, RoutedEventArgs e)
        {
            // The proxy dialog edits Item1 and Item2, which are saved only when it closes with
            // true.
            var setProxySettingWindow = new SetProxyAuthorizeWindow {Owner = this};
            var result = setProxySettingWindow.ShowDialog();
            if (result != null && result.Value)
            {
                Properties.Settings.Default.Save();
            }
        }

        private void OnLoginSetting(object sender, RoutedEventArgs e)
        {
            var settingWindow = new SettingWindow {Owner = this, DataContext = Settings.Default};
            var result = settingWindow.ShowDialog();
            // Only an explicit false cancels. Otherwise the settings edited through the binding
            // are saved, and the password that SettingWindow logged in with is handed on.
            if (result != null && !result.Value)
            {
                return;
            }

            Settings.Default.Save();
            ((MainWindow)Owner).Password = settingWindow.Password;

            // SettingWindow has already logged in, so this dialog also closes as a success.
            DialogResult = true;
            Close();
        }
    }
}
