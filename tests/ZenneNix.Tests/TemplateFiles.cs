/*
 * Builds throwaway design templates on disk. WriteFolder lays out devices/ipad/landscape.yaml and
 * a resources folder in a new temporary folder, and WriteZip zips such a folder with ZipUtil and
 * returns the zip's path.
 */
using System.IO;
using ZenneNix.Helper;

namespace ZenneNix.Tests
{
    /// <summary>
    /// Writes design template folders and zips for the tests.
    /// </summary>
    public static class TemplateFiles
    {
        /// <summary>
        /// Names background.png, system.png and shop.png, the three images WriteFolder writes by
        /// default, and leaves contents.shop.content empty.
        /// </summary>
        public const string Landscape = @"version: 1
layout:
  statusbar_visible: yes
  image: ""background.png""
  cell:
    width: 180
    height: 190
  icon:
    position_x: 26
    position_y: 13
    width: 128
    height: 128
    content_mode: ""scale_aspect_fit""
  name:
    position_x: 0
    position_y: 150
    width: 180
    height: 30
    font_size: 16
    color: ""#404040""
  scroll_position: ""none""
  scroll_size: 0
actions:
  system:
    image: ""system.png""
    position_x: 940
    position_y: 20
contents:
  shop:
    content: 
    image: ""shop.png""
    position_x: 100
    position_y: 200
";

        public static string NewFolder()
        {
            return FileUtil.GetTemporaryFolder();
        }

        /// <summary>
        /// root\devices\ipad\landscape.yaml and root\resources with the images the YAML names.
        /// </summary>
        public static string WriteFolder(string yaml = Landscape, params string[] images)
        {
            var root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "devices", "ipad"));
            Directory.CreateDirectory(Path.Combine(root, "resources"));
            // A null yaml leaves landscape.yaml out, which gives a template without its YAML.
            if (yaml != null)
            {
                File.WriteAllText(Path.Combine(root, "devices", "ipad", "landscape.yaml"), yaml);
            }
            // Any images given replace the default three rather than add to them. Each file holds
            // three bytes, not a decodable image.
            foreach (var image in images.Length == 0 ? new[] { "background.png", "system.png", "shop.png" } : images)
            {
                File.WriteAllBytes(Path.Combine(root, "resources", image), new byte[] { 1, 2, 3 });
            }
            return root;
        }

        /// <summary>
        /// The folder zipped by the program's own ZipUtil.
        /// </summary>
        public static string WriteZip(string yaml = Landscape, params string[] images)
        {
            // Both arguments are passed through, so callers can zip a template with its YAML or
            // some images missing.
            return ZipUtil.Zip(WriteFolder(yaml, images));
        }
    }
}
