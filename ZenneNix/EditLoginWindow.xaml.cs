/*
 * Collects a landscape and a portrait background image, picked by dialog or dropped as a single
 * file, and on OK packs them with a generated login.yaml into a zip on the desktop. OnOK checks
 * both files exist, writes devices/ipad/login.yaml and a resources folder under the temporary
 * folder, and copies each image plus any @2x or plain counterpart beside it. It then zips that
 * folder, copies the zip to an unused desktop name, deletes the intermediate zip and passes the
 * temporary folder to ClearDirectory.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ZenneNix.Helper;

namespace ZenneNix
{
    /// <summary>
    /// Interaction logic for EditLoginWindow.xaml
    /// </summary>
    public partial class EditLoginWindow : Window
    {
        public EditLoginWindow()
        {
            InitializeComponent();
        }

        private void TextBox_DragOver(object sender, DragEventArgs e)
        {
            // Only a drag carrying exactly one file gets the copy effect; data that is not a file
            // list yields null, so the length check fails then too.
            if ((e.Data.GetData(DataFormats.FileDrop) as string[])?.Length != 1)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = ResourceService.Current.GetString("String2047");
            // ShowDialog returns a nullable bool, which is true only when a file was chosen.
            if ((bool)dialog.ShowDialog())
            {
                this.LandsacpeBackground.Text = dialog.FileName;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = ResourceService.Current.GetString("String2047");
            if ((bool)dialog.ShowDialog())
            {
                this.PortraitBackground.Text = dialog.FileName;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            string landscape = this.LandsacpeBackground.Text.Trim();
            // Checked after trimming, so surrounding spaces are allowed; a missing file shows an
            // error, focuses the box and keeps the dialog open.
            if (!File.Exists(landscape))
            {
                MessageBox.Show(this, ResourceService.Current.GetString("String2096"),
                    ResourceService.Current.GetString("String2097"), MessageBoxButton.OK, MessageBoxImage.Error);
                this.LandsacpeBackground.Focus();
                e.Handled = true;
                return;
            }
            string portrait = this.PortraitBackground.Text.Trim();
            if (!File.Exists(portrait))
            {
                MessageBox.Show(this, ResourceService.Current.GetString("String2096"),
                    ResourceService.Current.GetString("String2097"), MessageBoxButton.OK, MessageBoxImage.Error);
                this.PortraitBackground.Focus();
                e.Handled = true;
                return;
            }

            // Everything that ends up in the zip is staged under this folder.
            string temporaryDirectory = FileUtil.GetTemporaryFolder();
            const string deviceDir = "devices";
            const string resourceDir = "resources";

            string dirNameDevices = Path.Combine(temporaryDirectory, deviceDir, "ipad");
            Directory.CreateDirectory(dirNameDevices);
            string loginYaml = Path.Combine(temporaryDirectory, deviceDir, "ipad", "login.yaml");

            var resources = Path.Combine(temporaryDirectory, resourceDir);
            Directory.CreateDirectory(resources);
            StringBuilder sb = new StringBuilder();

            // Produces version: 1, a background: key with indented landscape and portrait entries,
            // and browser_mode. Only file names are written, since the images are copied into
            // resources.
            sb.AppendLine("version: 1");
            sb.AppendLine("background: ");
            sb.AppendLine("  landscape: " + Path.GetFileName(landscape));
            sb.AppendLine("  portrait: " + Path.GetFileName(portrait));
            sb.Append("browser_mode: ");
            // browser_mode is icon or list from the matching option, and selectable when neither
            // is checked.
            if (icon.IsChecked.Value)
            {
                sb.AppendLine("icon");
            }
            else if (list.IsChecked.Value)
            {
                sb.AppendLine("list");
            }
            else
            {
                sb.AppendLine("selectable");
            }

            File.WriteAllText(loginYaml, sb.ToString());
            // A name that already exists in resources, such as the same image picked for both
            // orientations, is overwritten.
            File.Copy(landscape, Path.Combine(resources, Path.GetFileName(landscape)), true);
            DuplicateRetinaImage(landscape, resources);
            File.Copy(portrait, Path.Combine(resources, Path.GetFileName(portrait)), true);
            DuplicateRetinaImage(portrait, resources);

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string retZip = ZipUtil.Zip(temporaryDirectory);
            string path = desktop;
            // The desktop folder itself exists, so the loop runs at least once, building a name
            // from a resource string and the current time to the second; it repeats while that
            // name is taken.
            while (File.Exists(path) || Directory.Exists(path))
            {
                path = Path.Combine(desktop, ResourceService.Current.GetString("String2098") +
                    DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            }
            // The zip is copied to the chosen name and the intermediate one deleted.
            File.Copy(retZip, path, true);
            File.Delete(retZip);
            FileUtil.ClearDirectory(temporaryDirectory, false);

            // Shows a resource message followed by only the zip's file name.
            MessageBox.Show(ResourceService.Current.GetString("String2187") + "\n\n" + System.IO.Path.GetFileName(path));
            DialogResult = true;
            Close();
        }

        void DuplicateRetinaImage(string name, string resources)
        {
            if (IsRetina(name))
            {
                var newPath = ToNonRetinaFileName(name);
                if (System.IO.File.Exists(newPath))
                {
                    System.IO.File.Copy(newPath, Path.Combine(resources, Path.GetFileName(newPath)), true);
                }
            }
            else
            {
                var newPath = ToRetinaFileName(name);
                if (System.IO.File.Exists(newPath))
                {
                    System.IO.File.Copy(newPath, Path.Combine(resources, Path.GetFileName(newPath)), true);
                }
            }
        }

        bool IsRetina(string path)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            return fileName.EndsWith("@2x");
        }

        string ToNonRetinaFileName(string retinaPath)
        {
            var dir = Path.GetDirectoryName(retinaPath);
            string fileName = Path.GetFileNameWithoutExtension(retinaPath);
            string ext = Path.GetExtension(retinaPath);
            fileName = fileName.Substring(0, fileName.Length - "@2x".Length);
            return Path.Combine(dir, fileName + ext);
        }

        string ToRetinaFileName(string nonRetinaPath)
        {
            var dir = Path.GetDirectoryName(nonRetinaPath);
            string fileName = Path.GetFileNameWithoutExtension(nonRetinaPath);
            string ext = Path.GetExtension(nonRetinaPath);
            fileName = fileName + "@2x";
            return Path.Combine(dir, fileName + ext);
        }

        private void LandsacpeBackground_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Tunneling preview events reach this before the TextBox's own drag handling, and
            // marking them handled stops that handling from replacing the effect.
            if ((e.Data.GetData(DataFormats.FileDrop) as string[])?.Length != 1)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void PortraitBackground_PreviewDragOver(object sender, DragEventArgs e)
        {
            if ((e.Data.GetData(DataFormats.FileDrop) as string[])?.Length != 1)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void PortraitBackground_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if ((e.Data.GetData(DataFormats.FileDrop) as string[])?.Length != 1)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void PortraitBackground_PreviewDrop(object sender, DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Takes the first dropped path; the drag handlers give the copy effect only when
            // exactly one file is dragged.
            this.PortraitBackground.Text = data.First();
            e.Handled = true;
        }

        private void LandsacpeBackground_PreviewDragEnter(object sender, DragEventArgs e)
        {
            if ((e.Data.GetData(DataFormats.FileDrop) as string[])?.Length != 1)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void LandsacpeBackground_PreviewDrop(object sender, DragEventArgs e)
        {
            var data = e.Data.GetData(DataFormats.FileDrop) as string[];
            this.LandsacpeBackground.Text = data.First();
            e.Handled = true;
        }
    }
}
