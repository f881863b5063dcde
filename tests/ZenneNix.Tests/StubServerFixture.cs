/*
 * Runs a Python stub of the SYNCNEL server as a test fixture. The constructor writes two template
 * zips and data.json into a new temporary folder, starts the script on them, and points the shared
 * RestApi instance at it as alice. Start finds the script, launches it and reads back the address
 * it prints. Restart kills that process and starts another on the same port, and Dispose kills it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using SYNCNELClientCore;

namespace ZenneNix.Tests
{
    /// <summary>
    /// Starts stubs/syncnel_server.py with data the tests write and points RestApi at it.
    /// Its self-signed certificate is trusted for this test run only.
    /// </summary>
    public class StubServerFixture : IDisposable
    {
        public const string User = "alice";
        public const string Password = "s3cret";

        // syncpoint 1: root 10 > Shop 11 (template) > Shelf 13 (template), price.pdf 12, Empty 14
        // syncpoint 2: Other 21 (template); syncpoint 3: its root folder is missing
        private const string Data = @"{""users"": {""alice"": ""s3cret"", ""bob"": ""other""},
 ""syncpoints"": [
  {""id"": 1, ""name"": ""Sales"", ""users"": [""alice""], ""root"": {""id"": 10, ""title"": """", ""children"": [
    {""id"": 11, ""title"": ""Shop"", ""design_template"": ""good.zip"", ""children"": [
      {""id"": 13, ""title"": ""Shelf"", ""design_template"": ""nobackground.zip""}]},
    {""id"": 12, ""title"": ""price.pdf"", ""content_type"": ""file""},
    {""id"": 14, ""title"": ""Empty""}]}},
  {""id"": 2, ""name"": ""Support"", ""users"": [""alice""], ""root"": {""id"": 20, ""title"": """", ""children"": [
    {""id"": 21, ""title"": ""Other"", ""design_template"": ""good.zip""}]}},
  {""id"": 3, ""name"": ""Hidden"", ""users"": [""bob""], ""root"": {""id"": 30, ""title"": """"}}]}";

        private readonly string _dataFile;
        /// <summary>
        /// Start assigns this each time, so Stop acts on the latest process.
        /// </summary>
        private Process _server;

        public string Address { get; private set; }
        public string Folder { get; private set; }

        public StubServerFixture()
        {
            Folder = TemplateFiles.NewFolder();
            File.Copy(TemplateFiles.WriteZip(), Path.Combine(Folder, "good.zip"));
            // nobackground.zip holds only system.png and shop.png, and leaves out background.png,
            // which the Landscape YAML names.
            File.Copy(TemplateFiles.WriteZip(TemplateFiles.Landscape, "system.png", "shop.png"), Path.Combine(Folder, "nobackground.zip"));
            _dataFile = Path.Combine(Folder, "data.json");
            File.WriteAllText(_dataFile, Data);

            // The callback returns true for every server certificate in the whole process, so
            // RestApi's HTTPS calls reach the stub.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            // Start must come before SetConnectionInfo because the address is known only once the
            // server has printed it.
            Start("0");
            RestApi.Instance.SetConnectionInfo(Address, User, Password, false, "", "");
        }

        private void Start(string port)
        {
            var script = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder until a folder holds
            // stubs/syncnel_server.py. At the file system root GetDirectoryName returns null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(script, "stubs", "syncnel_server.py")))
            {
                script = Path.GetDirectoryName(script.TrimEnd(Path.DirectorySeparatorChar));
            }
            _server = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(script, "stubs", "syncnel_server.py") + "\" \"" + _dataFile + "\" --port " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line, and keeps the text after "listening
            // on " as the address.
            Address = _server.StandardOutput.ReadLine().Replace("listening on ", "");
        }

        /// <summary>
        /// A new server on the same address: every session it had issued is gone.
        /// </summary>
        public void Restart()
        {
            Stop();
            // The text after the first colon is taken as the port, which assumes Address is
            // host:port.
            Start(Address.Split(':')[1]);
        }

        private void Stop()
        {
            _server.Kill();
            // Waiting for the exit lets the old process end before Restart starts a new one on its
            // port.
            _server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
