/*
 * Edits the proxy user name and password. It shows the decrypted Item1 and Item2 values, then
 * writes them back trimmed and encrypted. Saving is left to the caller, which saves when the
 * dialog returns true.
 */
using System;
using System.Windows;
using Newtonsoft.Json.Linq;
using ZenneNix.Helper;
using ZenneNix.Properties;

namespace ZenneNix
{
    /// <summary>
    /// SetProxyAuthorizeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetProxyAuthorizeWindow : Window
    {
        public SetProxyAuthorizeWindow()
        {
            this.InitializeComponent();
            Loaded += this.SetProxyAuthorizeWindow_Loaded;
        }

        private void SetProxyAuthorizeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored values are encrypted, so they are decrypted before being shown.
            var user = CryptHelper.CasualDecrypt(Properties.Settings.Default.Item1);
            var password = CryptHelper.CasualDecrypt(Properties.Settings.Default.Item2);
            ProxyUser.Text = user;
            ProxyPassword.Password = password;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Only the in-memory settings change here; the opener calls Save.
            Properties.Settings.Default.Item1 = CryptHelper.CasualCrypt(ProxyUser.Text.Trim());
            Properties.Settings.Default.Item2 = CryptHelper.CasualCrypt(ProxyPassword.Password.Trim());
            DialogResult = true;
            Close();
        }
    }
}
