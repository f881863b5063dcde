/*
 * Drives SYMETRODataUtil, DesignTemplate and ZipUtil over templates from TemplateFiles. The tests
 * validate and unpack a zip into a folder, load that folder into a SYMETRODataModel, round-trip
 * and swap a template, and take an undo snapshot. Failures are checked by their
 * DesignTemplateValidation value and by the messages Report reads from the temporary error report,
 * which is read straight after each failing call.
 */
using System.IO;
using System.Linq;
using Ionic.Zip;
using SYNCNELClientCore;
using Xunit;
using ZenneNix.Helper;
using ZenneNix.Model;

namespace ZenneNix.Tests
{
    /// <summary>
    /// Opening, checking and changing a design template, as the main window and the batch repair do.
    /// </summary>
    public class TemplateTests
    {
        private static string Report()
        {
            return File.ReadAllText(SYMETRODataUtil.GetTemporaryErrorReportFilePath());
        }

        [Fact]
        public void DefaultTemplateOpens()
        {
            var folder = TemplateFiles.NewFolder();
            Assert.Equal(DesignTemplateValidation.Success, SYMETRODataUtil.ValidateZipFile(FileUtil.GetDefaultDesignTemplatePath(), folder));

            var model = new SYMETRODataModel();
            // LoadDocumentSilent is expected to return false here. Current must be the very
            // Landscape object, and the layout image must resolve to an existing file.
            Assert.False(SYMETRODataUtil.LoadDocumentSilent(folder, ref model));
            Assert.Same(model.Landscape, model.Current);
            Assert.True(File.Exists(model.GetResourceFullPath(model.Current.layout.image)));
            Assert.NotNull(model.Current.GetSystemAction());
        }

        [Fact]
        public void ValidateZipFileReportsEachFault()
        {
            var notZip = Path.GetTempFileName();
            File.WriteAllText(notZip, "not a zip");
            Assert.Equal(DesignTemplateValidation.UnzipError, SYMETRODataUtil.ValidateZipFile(notZip, TemplateFiles.NewFolder()));
            Assert.Contains("Failed to unzip", Report());

            var noResources = Path.Combine(TemplateFiles.NewFolder(), "devices-only.zip");
            using (var zip = new ZipFile())
            {
                // Only the devices tree goes into this zip, so the resources folder is missing.
                zip.AddDirectory(Path.Combine(TemplateFiles.WriteFolder(), "devices"), "devices");
                zip.Save(noResources);
            }
            Assert.Equal(DesignTemplateValidation.DataTreeError, SYMETRODataUtil.ValidateZipFile(noResources, TemplateFiles.NewFolder()));
            Assert.Contains("No resources folder", Report());

            Assert.Equal(DesignTemplateValidation.NoYamlError, SYMETRODataUtil.ValidateZipFile(TemplateFiles.WriteZip(null), TemplateFiles.NewFolder()));
            Assert.Contains("No landscape.yaml", Report());

            // This YAML has no version, cell, icon or scroll_size tag. It names gone.png, which is
            // not in resources, and has a home action but no system action. All six faults must
            // appear in one report.
            var broken = "layout:\n  statusbar_visible: yes\n  image: \"gone.png\"\n  scroll_position: \"vertical\"\nactions:\n  home:\n    image: \"home.png\"\n";
            Assert.Equal(DesignTemplateValidation.FormatError, SYMETRODataUtil.ValidateZipFile(TemplateFiles.WriteZip(broken), TemplateFiles.NewFolder()));
            var report = Report();
            foreach (var fault in new[] { "No version tag", "No layout.image(\"gone.png\") in resources folder", "No layout.cell tag",
                "No layout.icon tag", "No layout.scroll_size tag", "No actions.system tag" })
            {
                Assert.Contains(fault + " in landscape.yaml", report);
            }

            // A top-level sequence, and a mapping whose keys 1 and !!str 1 have the same text,
            // must both come back as FormatError without throwing.
            foreach (var malformed in new[] { "- version\n- layout\n", "version: 1\n1: a\n!!str 1: b\n" })
            {
                Assert.Equal(DesignTemplateValidation.FormatError, SYMETRODataUtil.ValidateZipFile(TemplateFiles.WriteZip(malformed), TemplateFiles.NewFolder()));
            }
        }

        [Fact]
        public void ValidateZipFileComposesKanaInResourceNames()
        {
            // U+304B followed by the combining mark U+3099 is the decomposed form of U+304C. The
            // zip holds the decomposed name while the YAML and the File.Exists check use the
            // composed one, and the target folder's own name is also decomposed.
            var decomposed = "\u304B\u3099.png";
            var yaml = TemplateFiles.Landscape.Replace("background.png", "\u304C.png");
            var folder = Path.Combine(TemplateFiles.NewFolder(), "\u30D5\u3099\u30C3\u30AF");

            var zip = TemplateFiles.WriteZip(yaml, decomposed, "system.png", "shop.png");
            Assert.Equal(DesignTemplateValidation.Success, SYMETRODataUtil.ValidateZipFile(zip, folder));
            Assert.True(File.Exists(Path.Combine(folder, "resources", "\u304C.png")));
        }

        [Fact]
        public void UnzipRefusesAnEntryOutsideItsFolder()
        {
            var zipFile = Path.Combine(TemplateFiles.NewFolder(), "evil.zip");
            using (var zip = new ZipFile())
            {
                // An entry named ../escaped.txt would unpack into the parent of target.
                zip.AddEntry("../escaped.txt", "x");
                zip.Save(zipFile);
            }
            var target = Path.Combine(TemplateFiles.NewFolder(), "target");

            Assert.Throws<IOException>(() => ZipUtil.Unzip(zipFile, target));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(target), "escaped.txt")));
            Assert.Equal(DesignTemplateValidation.UnzipError, SYMETRODataUtil.ValidateZipFile(zipFile, target));
        }

        [Fact]
        public void SerializedTemplateReadsBackEqual()
        {
            var root = TemplateFiles.WriteFolder();
            var yamlPath = Path.Combine(root, "devices", "ipad", "landscape.yaml");
            bool changed;
            var template = new DesignTemplate();
            // changed stays false for this YAML.
            template.Deserialize(SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(yamlPath, out changed));
            Assert.False(changed);
            Assert.True(template.layout.statusbar_visible);
            // The value yes reads as true, and the empty content value reads as null.
            Assert.Null(template.contents["shop"].content);

            File.WriteAllText(yamlPath, template.Serialize());
            var reread = new DesignTemplate();
            reread.Deserialize(SYNCNELDesignTemplateUtil.BuildJsonObjectFromYamlFile(yamlPath, out changed));
            // Writing the serialized template and reading it back must give the same text.
            Assert.Equal(template.Serialize(), reread.Serialize());
        }

        [Fact]
        public void SwapTwiceRestoresTheTemplate()
        {
            var model = new SYMETRODataModel();
            SYMETRODataUtil.LoadDocumentSilent(TemplateFiles.WriteFolder(), ref model);
            var original = model.Landscape.Serialize();

            var portrait = model.Landscape.CloneDeep();
            portrait.Swap();
            // Swap exchanges width with height and x with y. Cell 180 by 190 becomes 190 by 180,
            // system at (940, 20) gets x 20, and shop at (100, 200) gets y 100.
            Assert.Equal(190, portrait.layout.cell.width);
            Assert.Equal(180, portrait.layout.cell.height);
            Assert.Equal(20, portrait.actions["system"].position_x);
            Assert.Equal(100, portrait.contents["shop"].position_y);
            portrait.Swap();
            Assert.Equal(original, portrait.Serialize());
        }

        [Fact]
        public void UndoItemHoldsASnapshotThatZipsToAValidTemplate()
        {
            var model = new SYMETRODataModel();
            // unused.png sits in resources, but the YAML never names it.
            SYMETRODataUtil.LoadDocumentSilent(TemplateFiles.WriteFolder(TemplateFiles.Landscape, "background.png", "system.png", "shop.png", "unused.png"), ref model);
            model.Portrait = model.Landscape.CloneDeep();
            model.Current = model.Portrait;

            var undo = SYMETRODataUtil.ToUndoItem(model);
            model.Landscape.actions["system"].position_x = 1;

            // In the snapshot, Current still points to the snapshot's own Portrait and the later
            // edit of x to 1 is absent. unused.png is not in its work folder, and that folder zips
            // into a template that validates.
            Assert.Same(undo.Model.Portrait, undo.Model.Current);
            Assert.Equal(940, undo.Model.Landscape.actions["system"].position_x);
            Assert.False(File.Exists(undo.Model.GetResourceFullPath("unused.png")));
            Assert.Equal(DesignTemplateValidation.Success, SYMETRODataUtil.ValidateZipFile(ZipUtil.Zip(undo.Model.WorkFolder), TemplateFiles.NewFolder()));
        }
    }
}
