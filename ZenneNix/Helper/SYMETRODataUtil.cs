/*
 * Validates, loads and snapshots design templates laid out as devices\ipad with a required
 * landscape.yaml and an optional portrait.yaml, plus a resources folder of images. ValidateZipFile
 * unzips an archive, checks the folder tree and the required YAML tags, and appends one line per
 * problem to a temp text file whose path sits in a static field read through
 * GetTemporaryErrorReportFilePath. LoadDocument and LoadDocumentSilent turn the YAML files into a
 * model's landscape and portrait templates. ToUndoItem copies a model and the resource files it
 * references into a new temp folder. Because the log path is static, it reflects only the most
 * recent validation.
 */
using SYNCNELClientCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;



namespace ZenneNix.Helper
{
    public class SYMETRODataUtil
    {


        /// <summary>
        /// These paths are relative to an unpacked template root and use backslash separators, so
        /// they combine as Windows paths.
        /// </summary>
        private const String Devices = "devices";
        private const String Resources = "resources";
        private const String DevicesIpad = "devices\\ipad";
        private const String LandscapeYaml = "devices\\ipad\\landscape.yaml";
        private const String PortraitYaml = "devices\\ipad\\portrait.yaml";

        /// <summary>
        /// Each ValidateZipFile call sets this to a new temp .txt path, and LogError and
        /// LogTagError append to it. It stays null until the first validation runs.
        /// </summary>
        private static string _tempLoggerFile;

        /// <summary>
        /// デザインバリデート（データ成型の文言を含むエラーログのファイル取得）
        /// </summary>
        /// <returns></returns>
        public static string GetTemporaryErrorReportFilePath()
        {
            return _tempLoggerFile;
        }
        /**
         * <summary>
         *  zipファイルのバイナリオブジェクトから、デザインテンプレートのファイルにアンパックすることができるかどうかを判定する。
         * </summary>
         */
        public static DesignTemplateValidation ValidateZipImage(byte[] buff, string extractToFolder)
        {
            // The bytes go through a temp file because the validation reads the archive from a
            // path. The temp file is deleted once validation returns or throws.
            var tempPath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempPath, buff);
                return ValidateZipFile(tempPath, extractToFolder);
            }
            finally
            {
                File.Delete(tempPath);
            }
        }

        /**
         * <summary>
         *  zipファイルの状態チェック
         * </summary>
         */
        public static DesignTemplateValidation ValidateZipFile(string zipFileName, string extractToFolder)
        {

            // Every validation gets a new log path, so the report holds only this run's messages.
            // The file appears only when the first line is appended, so a run with no problems
            // leaves no file at that path.
            _tempLoggerFile = FileUtil.GetTemporaryTextFile();

            try
            {
                // Unzip empties the target folder first and throws on a damaged archive or on an
                // entry that would land outside the folder. Every such exception is reported as
                // UnzipError.
                ZipUtil.Unzip(zipFileName, extractToFolder);
            }
            catch (Exception)
            {
                LogError("Failed to unzip :" + zipFileName);
                return DesignTemplateValidation.UnzipError;
            }

            // The stages run in a fixed order and stop at the first one that fails, so the
            // returned code names only the first kind of problem. Within a single YAML file,
            // however, the format check logs every missing tag.
            if (!ValidateDataTree(extractToFolder, zipFileName))
            {
                return DesignTemplateValidation.DataTreeError;
            }

            //  LandscapeYaml(タブレット用)は必須
            if (!IsExistLandscapeYaml(extractToFolder))
            {
                LogError("No landscape.yaml file: " + zipFileName);
                return DesignTemplateValidation.NoYamlError;
            }
            // Only top-level files in resources go through NormalizeFileName, and this happens
            // before the YAML checks look up images there, so those lookups see the files after
            // this call.
            String[] files = Directory.GetFiles(Path.Combine(extractToFolder, Resources), "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                // 大文字⇒小文字に変換する
                EncodingUtil.NormalizeFileName(file);
            }

            if (!ValidateYamlFormat(Path.Combine(extractToFolder, LandscapeYaml), zipFileName))
            {
                return DesignTemplateValidation.FormatError;
            }

            // PortraitYamlが含まれていた場合だけチェック
            if (!IsExistPortraitYaml(extractToFolder))
            {
                return DesignTemplateValidation.Success;
            }
            // A FormatError can come from either orientation, and the log line names the YAML file
            // that failed.
            if (!ValidateYamlFormat(Path.Combine(extractToFolder, PortraitYaml), zipFileName))
            {
                return DesignTemplateValidation.FormatError;
            }

            return DesignTemplateValidation.Success;
        }


        private static void LogTagError(String msg, String fileName, String zipFileName)
        {
            var line = String.Format("{0} in {1}({2})", msg, fileName, zipFileName);
            // Each line ends in CRLF. For example, msg "No version tag", file landscape.yaml and
            // zip C:\t.zip give "No version tag in landscape.yaml(C:\t.zip)".
            File.AppendAllText(_tempLoggerFile, line + "\r\n");
        }

        private static void LogError(String msg)
        {
            File.AppendAllText(_tempLoggerFile, msg + "\r\n");
        }
        
        /// <summary>
        /// Parses one YAML file and checks the tags a template needs: version; layout with image,
        /// statusbar_visible and scroll_position; and actions.system.image. Every check runs and
        /// logs its own message, so one call can report several problems, and the result is true
        /// only if all of them pass.
        /// </summary>
        private static Boolean ValidateYamlFormat(String yamlFullPath, String zipFileName)
        {
            String file = Path.GetFileName(yamlFullPath);
            // Three levels up from ...\devices\ipad\x.yaml is the template root, so resources is a
            // sibling of devices. For example, C:\t\devices\ipad\landscape.yaml gives
            // C:\t\resources.
            String resources = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(yamlFullPath))), Resources);
            var file_content = File.ReadAllText(yamlFullPath);
            StringReader yamlInput = new StringReader(file_content);
            var yamlStream = new YamlStream();
            try
            {
                yamlStream.Load(yamlInput);

            }
            catch (YamlException e)
            {
                LogError(e.Message + " in " + yamlFullPath);
                return false;
            }

            // A file with no YAML documents is rejected. When there are several documents, only
            // the first is checked.
            if (yamlStream.Documents.Count == 0)
            {
                LogError(String.Format("{0}({1}) is empty", file, zipFileName));
                return false;
            }

            // A scalar or sequence root holds none of the tags checked below.
            YamlMappingNode root = yamlStream.Documents[0].RootNode as YamlMappingNode;
            if (root == null)
            {
                LogError(String.Format("{0}({1}) is not a mapping", file, zipFileName));
                return false;
            }

            // Nested mappings become nested dictionaries and every other node becomes its string
            // form, which is why the checks below test values with "as Dictionary" or "as String".
            Dictionary<String, Object> rootMappings = new Dictionary<String, Object>();
            try
            {
                // Dictionary.Add throws ArgumentException when two keys at the same level have the
                // same string form, and that is logged as a failed validation.
                YamlParseChildNode(root, rootMappings);
            }
            catch (ArgumentException e)
            {
                LogError(e.Message + " in " + yamlFullPath);
                return false;
            }
            Boolean valid = true;

            // version only has to be present; its value is not checked.
            if (rootMappings.ContainsKey("version") == false)
            {
                LogTagError("No version tag", file, zipFileName);
                valid = false;
            }

            if (rootMappings.ContainsKey("layout") == false)
            {
                LogTagError("No layout tag", file, zipFileName);
                valid = false;
            }
            else
            {
                Dictionary<String, Object> layout = rootMappings["layout"] as Dictionary<String, Object>;
                if (layout == null)
                {
                    LogTagError("Invalid layout tag", file, zipFileName);
                    valid = false;
                }
                else
                {

                    if (layout.ContainsKey("image") == false)
                    {
                        LogTagError("No layout.image tag", file, zipFileName);
                        valid = false;
                    }
                    else
                    {
                        // Scalars and sequences were both stored as strings, so image is null here
                        // only when the value is a nested mapping.
                        String image = layout["image"] as String;
                        if (image == null)
                        {
                            LogTagError("Invalid layout.image tag", file, zipFileName);
                            valid = false;
                        }
                        else
                        {
                            // The image name is resolved against the resources folder of the same
                            // unpacked tree, so "image: bg.png" has to exist as resources\bg.png.
                            if (File.Exists(Path.Combine(resources, image)) == false)
                            {
                                LogTagError(String.Format("No layout.image(\"{0}\") in resources folder", image), file, zipFileName);
                                valid = false;
                            }

                        }
                    }

                    // statusbar_visible is checked only for presence, whatever its value.
                    if (layout.ContainsKey("statusbar_visible") == false)
                    {
                        LogTagError("No layout.statusbar_visible tag", file, zipFileName);
                        valid = false;
                    }

                    if (layout.ContainsKey("scroll_position") == false)
                    {
                        LogTagError("No layout.scroll_position tag", file, zipFileName);
                        valid = false;
                    }
                    else
                    {
                        String scrollMode = layout["scroll_position"] as String;
                        if (scrollMode == null)
                        {
                            LogTagError("Invalid scroll_position tag", file, zipFileName);
                            valid = false;
                        }
                        else
                        {
                            // cell, icon and scroll_size are required for every scroll_position
                            // other than "none" and "fill", which includes unknown strings. For
                            // example, "vertical" requires all three, while "fill" requires none.
                            if (scrollMode != "none" && scrollMode != "fill")
                            {
                                if (layout.ContainsKey("cell") == false)
                                {
                                    LogTagError("No layout.cell tag", file, zipFileName);
                                    valid = false;
                                }
                                if (layout.ContainsKey("icon") == false)
                                {
                                    LogTagError("No layout.icon tag", file, zipFileName);
                                    valid = false;
                                }
                                if (layout.ContainsKey("scroll_size") == false)
                                {
                                    LogTagError("No layout.scroll_size tag", file, zipFileName);
                                    valid = false;
                                }
                            }
                        }
                    }
                }
            }
            
            // actions is checked even when layout failed, so every missing tag in the file ends up
            // in the log.
            if (rootMappings.ContainsKey("actions") == false)
            {
                LogTagError("No actions tag", file, zipFileName);
                valid = false;
            }
            else
            {
                // This is null when actions holds a scalar or a sequence, because those were
                // stored as strings.
                Dictionary<String, Object> actions = rootMappings["actions"] as Dictionary<String, Object>;
                if (actions == null)
                {
                    LogTagError("Invalid actions tag", file, zipFileName);
                    valid = false;
                }
                else
                {
                    if (actions.ContainsKey("system") == false)
                    {
                        LogTagError("No actions.system tag", file, zipFileName);
                        valid = false;
                    }
                    else
                    {
                        Dictionary<String, Object> system = actions["system"] as Dictionary<String, Object>;
                        if (system == null)
                        {
                            LogTagError("Invalid system tag", file, zipFileName);
                            valid = false;
                        }
                        else
                        {
                            if (system.ContainsKey("image") == false)
                            {
                                LogTagError("No actions.system.image tag", file, zipFileName);
                                valid = false;
                            }
                            else
                            {
                                String image = system["image"] as String;
                                if (image == null)
                                {
                                    LogTagError("Invalid actions.system.image tag", file, zipFileName);
                                    valid = false;
                                }
                                else
                                {
                                    if (File.Exists(Path.Combine(resources, image)) == false)
                                    {
                                        LogTagError(String.Format("No system.image(\"{0}\") in resources folder", image), file, zipFileName);
                                        valid = false;
                                    }

                                }
                            }
                        }
                    }
                }

            }
            
            return valid;
        }

        private static void YamlParseChildNode(YamlMappingNode mapping, Dictionary<String, Object> dic)
        {
            // Walks the mapping depth first, and every key is stored by its ToString text.
            foreach (var child in mapping.Children)
            {
                if (child.Value is YamlMappingNode)
                {
                    var childDic = new Dictionary<String, Object>();
                    dic.Add(child.Key.ToString(), childDic);
                    YamlParseChildNode((YamlMappingNode)child.Value, childDic);
                }
                else
                {
                    // Sequences and scalars are kept only as their ToString text, so their
                    // contents are not inspected further.
                    dic.Add(child.Key.ToString(), child.Value.ToString());
                }
            }
        }
        
        private static Boolean IsExistLandscapeYaml(String root)
        {
            return File.Exists(Path.Combine(root, LandscapeYaml));
        }
        private static Boolean IsExistPortraitYaml(String root)
        {
            return File.Exists(Path.Combine(root, PortraitYaml));
        }


        private static Boolean ValidateDataTree(String root, String zipFileName)
        {
            // Stops at the first missing folder. devices is checked before devices\ipad, so a
            // template without devices logs one message rather than two.
            if (!Directory.Exists(Path.Combine(root, Devices)))
            {
                LogError("No devices folder error : " + zipFileName);
                return false;
            }
            if (!Directory.Exists(Path.Combine(root, Resources)))
            {
                LogError("No resources folder error : " + zipFileName);
                return false;
            }
            if (!Directory.Exists(Path.Combine(root, DevicesIpad)))
            {
                LogError("No devices\\ipad folder error : " + zipFileName);
                return false;
            }
            return true;
        }
        /**
        * <summary>
        * DesignTemplate instance からメモリ上にUndoれる形式に変換する。
        * データは全て新しく生成する。
        * </summary>
        */

        public static Model.UndoItem ToUndoItem(Model.SYMETRODataModel model)
        {
            // Builds a snapshot: a deep copy of the model plus a new temp folder holding the
            // serialized YAML and only those resource files that actions, contents or the layout
            // image reference, together with their existing @2x variants. A null model gives null.
            if (model == null)
            {
                return null;
            }

            Model.UndoItem item = new Model.UndoItem();
            item.Model = Model.Util.CloneDeep(model);
            // Picks which of the clone's templates becomes its Current by comparing references on
            // the source model. Any Current other than the portrait maps to the clone's landscape.
            if (model.Current == model.Portrait)
            {
                item.Model.Current = item.Model.Portrait;
            }
            else
            {
                item.Model.Current = item.Model.Landscape;
            }

            var folder = FileUtil.GetTemporaryFolder();
            String resources = Path.Combine(folder, Resources);
            Directory.CreateDirectory(resources);
            String devicesIpad = Path.Combine(folder, DevicesIpad);
            Directory.CreateDirectory(devicesIpad);

            // The landscape is always serialized, so model.Landscape must be non-null.
            // portrait.yaml is written only when a portrait exists.
            var strLandscape = model.Landscape.Serialize();
            String landscape = Path.Combine(devicesIpad, "landscape.yaml");
            File.WriteAllText(landscape, strLandscape);

            String portrait = Path.Combine(devicesIpad, "portrait.yaml");

            if (model.Portrait != null)
            {
                var strPortrait = model.Portrait.Serialize();
                File.WriteAllText(portrait, strPortrait);
            }

            // copy files from work folder, includes retina files
            FileUtil.CopyDirectory(Path.Combine(model.WorkFolder, Resources), resources);

            string[] resourcePaths = Directory.GetFiles(resources);

            var filesInUse = new Dictionary<string, string>();


            // Names from both orientations are merged with duplicates skipped, so a file that
            // either orientation uses survives pruning.
            Array.ForEach(GatherActionResourcePaths(model.Landscape, Path.Combine(model.WorkFolder, Resources)), s =>
             {
                 if (!filesInUse.ContainsKey(s))
                 {
                     filesInUse.Add(s, s);
                 }
             });

            if (model.Portrait != null)
            {
                Array.ForEach(GatherActionResourcePaths(model.Portrait, Path.Combine(model.WorkFolder, Resources)), s =>
                 {
                     if (!filesInUse.ContainsKey(s))
                     {
                         filesInUse.Add(s, s);
                     }
                 });
            }

            // Only top-level files are pruned. A copied file is deleted unless its bare name is in
            // the set, and subfolders brought over by CopyDirectory are left as they are.
            Array.ForEach(resourcePaths, s =>
            {
                var fileName = Path.GetFileName(s);
                if (!filesInUse.ContainsKey(fileName))
                {
                    File.Delete(s);
                }
            });

            // The clone's WorkFolder points at the new folder, so its resources are the snapshot's
            // own copies.
            item.Model.WorkFolder = folder;

            return item;
        }

        private static string ToRetinaFileName(string nonRetinaPath)
        {
            var dir = Path.GetDirectoryName(nonRetinaPath);
            var filename = Path.GetFileNameWithoutExtension(nonRetinaPath);
            var extension = Path.GetExtension(nonRetinaPath);
            filename = filename + "@2x";

            return Path.Combine(dir, filename + extension);
        }

        private static String[] GatherActionResourcePaths(Model.DesignTemplate template, String resourcePath)
        {
            // Keys are full paths under resourcePath, which keeps an image referenced several
            // times from being added twice. Values are the names as written, and only the values
            // are returned.
            var dic = new Dictionary<String, String>();

            foreach (Model.Action action in template.actions.Values)
            {
                if (!String.IsNullOrWhiteSpace(action.image))
                {
                    var path = Path.Combine(resourcePath, action.image);
                    if (!dic.ContainsKey(path))
                    {
                        dic.Add(path, action.image);
                        // The @2x name is added only if that file exists under resourcePath, and
                        // only on the first time this image is seen.
                        var retinaFile = ToRetinaFileName(action.image);
                        var retinaPath = Path.Combine(resourcePath, retinaFile);
                        if (File.Exists(retinaPath) && !dic.ContainsKey(retinaPath))
                        {
                            dic.Add(retinaPath, retinaFile);
                        }
                    }
                }
            }
            // Content items follow the same rule as actions and share the same dictionary, so an
            // image used by both appears once.
            foreach (Model.CustomAction action in template.contents.Values)
            {
                if (!String.IsNullOrWhiteSpace(action.image))
                {
                    var path = Path.Combine(resourcePath, action.image);
                    if (!dic.ContainsKey(path))
                    {
                        dic.Add(path, action.image);
                        var retinaFile = ToRetinaFileName(action.image);
                        var retinaPath = Path.Combine(resourcePath, retinaFile);
                        if (File.Exists(retinaPath) && !dic.ContainsKey(retinaPath))
                        {
                            dic.Add(retinaPath, retinaFile);
                        }
                    }
                }
            }
            // template.layout has to be non-null here, while actions and contents have to be
            // non-null collections.
            var image = template.layout.image;
            if (!String.IsNullOrWhiteSpace(image))
            {
                var path = Path.Combine(resourcePath, image);
                if (!dic.ContainsKey(path))
                {
                    dic.Add(path, image);
                }
                // For the layout image the @2x lookup runs even when the path was already seen
                // through an action. The ContainsKey check keeps the @2x name from being added
                // twice.
                var retinaFile = ToRetinaFileName(image);
                var retinaPath = Path.Combine(resourcePath, retinaFile);
                if (File.Exists(retinaPath) && !dic.ContainsKey(retinaPath))
                {
                    dic.Add(retinaPath, retinaFile);
                }
            }

            return dic.Values.ToArray();
        }



        /**
         * <summary>
         * ドキュメントの読み込み、エラーを許容し、変更があったら読み替える、という扱い。
         * 旧ツールシリーズのデザインテンプレートのフォーマットを引き継ぐので、若干特殊なエラー処理を行っている
         * </summary>
         */
        public static Boolean LoadDocumentSilent(String rootFolder, ref Model.SYMETRODataModel model)
        {
            // Fills the given non-null model in place and returns true when the YAML-to-JSON
            // converter sets its out flag for either file. Unlike LoadDocument, it applies no
            // defaults and lets exceptions reach the caller.
            try
            {
                String devicesIpad = Path.Combine(rootFolder, DevicesIpad);
                Boolean landscape_changed = false;
                Boolean portrait_changed = false;

                model.Landscape = new Model.DesignTemplate();
                String landscape = Path.Combine(devicesIpad, "landscape.yaml");
                var landscapeJson = SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(landscape, out landscape_changed);
                model.Landscape.Deserialize(landscapeJson);

                String portrait = Path.Combine(devicesIpad, "portrait.yaml");
                // Without portrait.yaml, model.Portrait is left untouched, so whatever the model
                // held before stays.
                if (File.Exists(portrait))
                {
                    model.Portrait = new Model.DesignTemplate();
                    var portraitJson = SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(portrait, out portrait_changed);
                    model.Portrait.Deserialize(portraitJson);
                }
                else
                {
                    portrait_changed = false;
                }
                // Current starts at the landscape whichever files exist.
                model.Current = model.Landscape;
                model.WorkFolder = rootFolder;

                // この時点で必須データがない可能性あり・・・。
                return landscape_changed || portrait_changed;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /**
         * <summary>
         * 必須な値が入っているかどうかを確認し、入っていなければ、なんらかのデフォルト値を適用し、テンプレートを作る。
         * </summary>
         */
        public static void ApplyDefaultValue(Model.DesignTemplate template)
        {
            // Fills in only a missing icon and a missing cell with fixed sizes, and keeps existing
            // values as they are. template.layout must be non-null.
            if (template.layout.icon == null)
            {
                template.layout.icon = new Model.Icon()
                {
                    content_mode = "scale_aspect_fit",
                    height = 128,
                    width = 128,
                    position_x = 26,
                    position_y = 13
                };
            }
            if (template.layout.cell == null)
            {
                template.layout.cell = new Model.Cell()
                {
                    width = 180,
                    height = 190
                };
            }
        }
        /**
         * <summary>
         * ドキュメントの読み込み、エラーは許容しない。
         * </summary>
         */
        public static Model.SYMETRODataModel LoadDocument(String rootFolder)
        {
            // Any exception while reading either file shows an error dialog and returns null, so
            // callers get either a complete model with defaults applied or null.
            try
            {
                Model.SYMETRODataModel model = new Model.SYMETRODataModel();
                String devicesIpad = Path.Combine(rootFolder, DevicesIpad);
                Boolean landscape_changed, portrait_changed;

                model.Landscape = new Model.DesignTemplate();
                String landscape = Path.Combine(devicesIpad, "landscape.yaml");
                var landscapeJson = SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(landscape, out landscape_changed);
                model.Landscape.Deserialize(landscapeJson);
                // Defaults are applied right after each deserialization, so a template lacking
                // icon or cell still loads.
                ApplyDefaultValue(model.Landscape);

                String portrait = Path.Combine(devicesIpad, "portrait.yaml");
                if (File.Exists(portrait))
                {
                    model.Portrait = new Model.DesignTemplate();
                    var portraitJson = SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(portrait, out portrait_changed);
                    model.Portrait.Deserialize(portraitJson);
                    ApplyDefaultValue(model.Portrait);
                }
                model.Current = model.Landscape;
                model.WorkFolder = rootFolder;

                return model;
            }
            catch (Exception)
            {
                // ダイアログを表示
                MessageBox.Show("デザインテンプレートの読み込みに失敗しました。正しいデザインテンプレートファイルか確認してください。", "読み込みエラー", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
        }

    }
}
