/*
 * Turns a design-template YAML file into a JObject, picks backup zips for given syncpoints out of
 * a folder, and walks a syncpoint's folder tree on the server to save the design template of each
 * folder that has one as a zip. BuildJsonObjectFromYamlFile converts the YAML tree through the
 * recursive ToJToken and then checks whether the layout image exists among the resources.
 * AnalyzeContentTree starts the recursive AnalyzeFolder at the root content id. The zips it writes
 * use the syncpointId_contentId.zip pattern, which GetTargetBackupList later matches when it
 * selects files to restore.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace SYNCNELClientCore {
    /// <summary>
    /// デザインテンプレートの読み込み、バックアップ対象の列挙、サーバ上のフォルダツリーの走査
    /// </summary>
    public static class SYNCNELDesignTemplateUtil {
        // バックアップファイル名 : syncpointId_contentId.zip
        private static readonly Regex BackupFileName = new Regex(@"^(\d+)_(\d+)\.zip$");

        /// <summary>
        /// YAMLファイルを読み込み、DesignTemplate.Deserializeに渡すJObjectを作成する。
        /// changed : layout.image が resources フォルダにないとき true（旧ツールの書式）
        /// </summary>
        public static JObject BuildJsonObjectFromYamlFile(string yamlPath, out bool changed) {
            var yamlStream = new YamlStream();
            using (var reader = new StreamReader(yamlPath)) {
                yamlStream.Load(reader);
            }
            // Only the first YAML document is read; a file with no document throws, and a root
            // that is not a mapping fails the JObject cast.
            var root = (JObject)ToJToken(yamlStream.Documents[0].RootNode);

            // root\devices\ipad\landscape.yaml から3階層上が root
            var resources = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(yamlPath))), "resources");
            // SelectToken returns null when layout or image is absent, and the string cast keeps
            // it null.
            var image = (string)root.SelectToken("layout.image");
            // Example: for C:\t\devices\ipad\landscape.yaml with image bg.png, changed is false
            // only if C:\t\resources\bg.png exists; a missing or empty image also gives true.
            changed = string.IsNullOrEmpty(image) || !File.Exists(Path.Combine(resources, image));
            return root;
        }

        /// <summary>
        /// Converts a YAML node recursively: mappings become JObjects, sequences become JArrays,
        /// and plain scalars are typed by trying null, boolean, integer and floating point in that
        /// order, with string as the fallback.
        /// </summary>
        private static JToken ToJToken(YamlNode node) {
            var mapping = node as YamlMappingNode;
            if (mapping != null) {
                var obj = new JObject();
                foreach (var child in mapping.Children) {
                    // Keys must be scalars or the cast throws; if two keys share the same text,
                    // the later assignment replaces the earlier property.
                    obj[((YamlScalarNode)child.Key).Value] = ToJToken(child.Value);
                }
                return obj;
            }
            var sequence = node as YamlSequenceNode;
            if (sequence != null) {
                // Items keep their YAML order.
                return new JArray(sequence.Children.Select(ToJToken));
            }
            var scalar = (YamlScalarNode)node;
            var value = scalar.Value;
            // 引用符付きの値は文字列のまま
            if (scalar.Style != ScalarStyle.Plain) {
                return new JValue(value);
            }
            // An empty plain scalar, such as "image:" with nothing after it, becomes JSON null.
            if (value == "" || value == "~" || value == "null") {
                return JValue.CreateNull();
            }
            // Only these lower-case spellings count as booleans; "Yes" or "TRUE" fall through and
            // end as strings.
            if (value == "yes" || value == "true") {
                return new JValue(true);
            }
            if (value == "no" || value == "false") {
                return new JValue(false);
            }
            long integer;
            // Only a leading sign is allowed, so "-7" and "+7" become longs and "1,000" does not;
            // digits beyond the long range fall through to the double parse.
            if (long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer)) {
                return new JValue(integer);
            }
            double number;
            // NumberStyles.Float accepts decimals and exponents, so "1.5" gives 1.5 and "1e3"
            // gives 1000.0, both as doubles.
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                return new JValue(number);
            }
            // Anything else, such as "landscape", stays as the raw text.
            return new JValue(value);
        }

        /// <summary>
        /// folder 直下のバックアップファイル（指定syncpointのもの）のフルパスを名前順に返す
        /// </summary>
        public static List<string> GetTargetBackupList(string folder, Syncpoint[] syncpoints) {
            // Ids are formatted with the invariant culture so they compare exactly with the digits
            // captured from file names; a leading zero, as in "01_5.zip", therefore does not match
            // syncpoint 1.
            var ids = new HashSet<string>(syncpoints.Select(sp => sp.id.ToString(CultureInfo.InvariantCulture)));
            // Only files directly inside the folder are examined. The ordinal name sort compares
            // text, not numbers, so "10_1.zip" comes before "2_1.zip".
            return Directory.GetFiles(folder)
                .Where(path => {
                    var match = BackupFileName.Match(Path.GetFileName(path));
                    return match.Success && ids.Contains(match.Groups[1].Value);
                })
                .OrderBy(path => Path.GetFileName(path), StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// syncpoint のフォルダツリーを contents_root_id から辿り、デザインテンプレートを
        /// backupFolder\syncpointId_contentId.zip に保存する。
        /// 取得に失敗したら false
        /// </summary>
        public static bool AnalyzeContentTree(Syncpoint syncpoint, string backupFolder,
            Action<Content> onEachContents, Action<Content> onEachValidFolders) {
            // The walk starts at contents_root_id, so the root folder is reported too, and it is
            // saved like any other folder when it has a template.
            return AnalyzeFolder(syncpoint.id, syncpoint.contents_root_id, backupFolder, onEachContents, onEachValidFolders);
        }

        /// <summary>
        /// Depth-first pre-order walk: each folder is reported to onEachContents before its
        /// template is fetched and before its subfolders, so the test tree yields 10, 11, 13, 14.
        /// The first failed server call returns false up the whole recursion and stops the walk,
        /// and zips already written stay on disk.
        /// </summary>
        private static bool AnalyzeFolder(long syncpointId, long contentId, string backupFolder,
            Action<Content> onEachContents, Action<Content> onEachValidFolders) {
            var restApi = RestApi.Instance;
            var content = restApi.GetSyncpointContents(syncpointId, contentId);
            if (content == null) {
                return false;
            }
            onEachContents(content);

            if (content.design_template != null) {
                var template = restApi.GetContentsDesignTemplate(syncpointId, content.id);
                if (template == null) {
                    return false;
                }
                // The folder is created only once a template is found, so a walk that finds no
                // templates creates no folder.
                Directory.CreateDirectory(backupFolder);
                // The name is built from content.syncpoint_id and content.id, in the pattern
                // GetTargetBackupList reads back; an existing file of that name is overwritten.
                File.WriteAllBytes(Path.Combine(backupFolder, content.syncpoint_id + "_" + content.id + ".zip"), template);
                // onEachValidFolders runs only after the zip has been written.
                onEachValidFolders(content);
            }

            // Null children count as none; only items of type "folder" are descended into, and
            // files are skipped.
            foreach (var child in content.children ?? new Content[0]) {
                if (child.content_type == "folder"
                    && !AnalyzeFolder(syncpointId, child.id, backupFolder, onEachContents, onEachValidFolders)) {
                    return false;
                }
            }
            return true;
        }
    }
}
