/*
 * Exercises sign-in, syncpoint listing, backup, restore, session recovery, batch repair and
 * login-screen upload through RestApi, SYNCNELDesignTemplateUtil and SYMETRODataUtil, against the
 * server run by StubServerFixture. xUnit builds a new ServerTests for each test but shares one
 * fixture, so every test begins by creating a session on the shared RestApi.Instance. In the
 * server's data, syncpoint 1 holds folders 10, 11, 13 and 14, with templates on 11 and 13, and
 * good.zip sits in the fixture's folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SYNCNELClientCore;
using Xunit;
using ZenneNix.Helper;
using ZenneNix.Model;

namespace ZenneNix.Tests
{
    /// <summary>
    /// Sign-in, backup, restore, batch repair and the login screen, through RestApi and
    /// SYNCNELDesignTemplateUtil as the windows call them, against the stand-in server.
    /// </summary>
    public class ServerTests : IClassFixture<StubServerFixture>
    {
        private readonly StubServerFixture _server;
        private readonly RestApi _api = RestApi.Instance;

        public ServerTests(StubServerFixture server)
        {
            _server = server;
            // Every test starts signed in; a failed sign-in fails the test right here.
            Assert.True(_api.CreateUserSession(StubServerFixture.Password));
        }

        private Syncpoint Sales()
        {
            // Reads syncpoint 1 from the server, so its contents_root_id is the actual root, 10.
            return _api.GetUserSyncpoints().Single(sp => sp.id == 1);
        }

        [Fact]
        public void SignInChecksThePassword()
        {
            // A wrong password must fail, and signing in again straight after must succeed and
            // leave a session.
            Assert.False(_api.CreateUserSession("wrong"));
            Assert.True(_api.CreateUserSession(StubServerFixture.Password));
            Assert.True(_api.GetUserSession());
        }

        [Fact]
        public void ListsTheUsersSyncpointsWithTheirCounts()
        {
            var syncpoints = _api.GetUserSyncpoints();

            // Syncpoints come back in server order, with Sales first.
            Assert.Equal(new[] { "Sales", "Support" }, syncpoints.Select(sp => sp.name));
            Assert.Equal(4, syncpoints[0].content_folder_count);
            Assert.Equal(1, syncpoints[0].content_file_count);
            Assert.Equal(10, syncpoints[0].contents_root_id);
        }

        [Fact]
        public void BackupWritesAZipForEachFolderWithATemplate()
        {
            var backup = Path.Combine(TemplateFiles.NewFolder(), "20261213120000");
            var visited = new List<long>();
            var saved = new List<long>();

            // Collects every visited folder id and every saved one.
            Assert.True(SYNCNELDesignTemplateUtil.AnalyzeContentTree(Sales(), backup, c => visited.Add(c.id), c => saved.Add(c.id)));

            // Pre-order visit: root 10 first, then its subfolders in turn; only 11 and 13 carry
            // templates and get zips.
            Assert.Equal(new long[] { 10, 11, 13, 14 }, visited);
            Assert.Equal(new long[] { 11, 13 }, saved);
            Assert.Equal(new[] { "1_11.zip", "1_13.zip" }, Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(n => n));
            // The saved zip holds exactly the bytes the server returned.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.Folder, "good.zip")), File.ReadAllBytes(Path.Combine(backup, "1_11.zip")));
        }

        [Fact]
        public void BackupFailsWhenTheServerDoes()
        {
            // Root 99 does not exist on the server, so the first fetch returns null and the walk
            // reports failure.
            var missing = new Syncpoint { id = 1, contents_root_id = 99 };
            Assert.False(SYNCNELDesignTemplateUtil.AnalyzeContentTree(missing, TemplateFiles.NewFolder(), c => { }, c => { }));
        }

        [Fact]
        public void RestoreUploadsTheBackupsOfTheGivenSyncpoints()
        {
            var backup = TemplateFiles.NewFolder();
            // Only 1_14.zip and 2_21.zip match both the name pattern and a listed syncpoint: 3_30
            // has an unlisted syncpoint, 1_x fails the pattern, and notes.txt is not a zip.
            foreach (var name in new[] { "2_21.zip", "1_14.zip", "3_30.zip", "1_x.zip", "notes.txt" })
            {
                File.Copy(Path.Combine(_server.Folder, "good.zip"), Path.Combine(backup, name));
            }
            var targets = SYNCNELDesignTemplateUtil.GetTargetBackupList(backup, _api.GetUserSyncpoints());
            Assert.Equal(new[] { "1_14.zip", "2_21.zip" }, targets.Select(Path.GetFileName));

            // A modified template, so that the download can be compared with the uploaded bytes.
            var upload = TemplateFiles.WriteZip(TemplateFiles.Landscape.Replace("940", "900"));
            Assert.True(_api.UploadFile(1, 14, upload));
            Assert.Equal(File.ReadAllBytes(upload), _api.GetContentsDesignTemplate(1, 14));
            Assert.NotNull(_api.GetSyncpointContents(1, 14).design_template);

            // Deleting removes the template; a second delete finds nothing and returns false.
            Assert.True(_api.DeleteContentsDesignTemplate(1, 14));
            Assert.Null(_api.GetContentsDesignTemplate(1, 14));
            Assert.False(_api.DeleteContentsDesignTemplate(1, 14));
        }

        [Fact]
        public void CallsAfterTheSessionIsLostSignInAgain()
        {
            // Restarting the server drops the session, yet each call must still succeed, so
            // RestApi has to sign in again by itself.
            _server.Restart();
            Assert.Equal("/Shop", _api.GetSyncpointContents(1, 11).content_path);

            _server.Restart();
            Assert.Equal(2, _api.GetUserSyncpoints().Length);
        }

        [Fact]
        public void BatchRepairPutsTheDefaultBackgroundIntoADownloadedTemplate()
        {
            var folder = TemplateFiles.NewFolder();
            // Template 13 is downloaded and unzipped into a new folder.
            ZipUtil.Unzip(_api.GetContentsDesignTemplate(1, 13), folder);
            var model = new SYMETRODataModel();

            // The template loads without prompts but fails zip validation with FormatError.
            Assert.True(SYMETRODataUtil.LoadDocumentSilent(folder, ref model));
            Assert.Equal(DesignTemplateValidation.FormatError, SYMETRODataUtil.ValidateZipFile(ZipUtil.Zip(folder), TemplateFiles.NewFolder()));

            // The repair copies the application's default landscape background into the resources
            // and points layout.image at it; zipping the work folder then passes validation.
            File.Copy(Path.Combine(FileUtil.GetApplicationPath(), "background_landscape.png"), model.GetResourceFullPath("background_landscape.png"), true);
            model.Landscape.layout.image = "background_landscape.png";
            var fixedZip = ZipUtil.Zip(SYMETRODataUtil.ToUndoItem(model).Model.WorkFolder);
            Assert.Equal(DesignTemplateValidation.Success, SYMETRODataUtil.ValidateZipFile(fixedZip, TemplateFiles.NewFolder()));
        }

        [Fact]
        public void UploadsALoginScreen()
        {
            var result = _api.UploadUserLoginScreen(StubServerFixture.User, TemplateFiles.WriteZip());
            // The server's reply text must report success.
            Assert.Contains("\"success\": true", result);
        }
    }
}
