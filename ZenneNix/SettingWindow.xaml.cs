/*
 * Lets the user edit connection settings and log in with them. The server address is stripped of
 * its URL scheme and written back, then a session is opened through the shared RestApi instance.
 * On success the "remember password" choice is stored in Item5 and Item6, and the password is
 * exposed through Password for the caller, which saves the settings. The Loaded handler sets the
 * checkbox from Item6 in the same way as LoginWindow.
 */
using System;
using System.Windows;
using ZenneNix.Helper;
using ZenneNix.Properties;
using SYNCNELClientCore;

namespace ZenneNix
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// Set only after a successful login in OnOK, just before the dialog closes with true.
        /// </summary>
        public string Password { get; set; }

        public SettingWindow()
        {
            InitializeComponent();
            this.Loaded += this.SettingWindow_Loaded;
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // An Item6 that is blank or equal to the encrypted empty string written by OnOK means
            // the password was not remembered.
            if (Settings.Default.Item6.Equals(CryptHelper.CasualCrypt("")) || string.IsNullOrWhiteSpace(Settings.Default.Item6))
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

            var server = Settings.Default.Server;
            var lastUserName = Settings.Default.LastUser;
            var useProxy = Settings.Default.UseProxy;
            var proxyUser = CryptHelper.CasualDecrypt(Settings.Default.Item1);
            var proxyPassword = CryptHelper.CasualDecrypt(Settings.Default.Item2);

            if (server.StartsWith("http://"))
                server = server.Substring("http://".Length);
            if (server.StartsWith("https://"))
                server = server.Substring("https://".Length);

            // The stripped server is stored before the login attempt, so it stays in memory even
            // if the login fails.
            Settings.Default.Server = server;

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
                // A false result becomes an exception, so every failure reaches the same message
                // below.
                if (!restApi.CreateUserSession(password))
                {
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                // On failure the window stays open and Password is left unset.
                MessageBox.Show(this, ResourceService.Current.GetString("String2101"), ResourceService.Current.GetString("String2097"));
                return;
            }

            if (RemindPassword.IsChecked.GetValueOrDefault())
            {
                Properties.Settings.Default.Item5 = CryptHelper.CasualCrypt(password);
                Properties.Settings.Default.Item6 = CryptHelper.CasualCrypt(DateTime.Now.ToBinary().ToString());
            }
            else
            {
                // When unchecked, a fixed encrypted value replaces the password in Item5, and
                // Item6 gets the value that the Loaded handler reads as unchecked.
                Properties.Settings.Default.Item5 = CryptHelper.CasualCrypt("123456789");
                Properties.Settings.Default.Item6 = CryptHelper.CasualCrypt("");
            }

            this.Password = password;

            // A true result makes LoginWindow save the settings and read Password.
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
            // Proxy changes are saved at once, but only when that dialog returns true.
            var setProxySettingWindow = new SetProxyAuthorizeWindow {Owner = this};
            var result = setProxySettingWindow.ShowDialog();
            if (result != null && result.Value)
            {
                Properties.Settings.Default.Save();
            }
        }
    }
}
