/*
 * Catches unhandled exceptions from the UI dispatcher and from the whole AppDomain, logs them at
 * debug level and asks the user, through a localized OK/Cancel box, whether to report them. On OK,
 * SendUserFeedBack builds a plain-text report from several parts: localized headers, the
 * environment summary from BuildRuntimeEnvironmentInfo, the exception trace, and the tail of the
 * debug log at GetDebugLogFilePath. It writes the report to a temporary text file and opens that
 * file through the shell. The AppDomain handler only exists once Application_Startup has run.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using NLog;

namespace ZenneNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            logger.Debug("Unhandled UI Exception caused");
            logger.Debug(e.Exception.GetType().ToString());
            logger.Debug(e.Exception.ToString());
            // The lambda overload defers building the event-args string until NLog knows debug
            // logging is enabled.
            logger.Debug(()=>e.ToString());

            // Marking the exception handled keeps the application running after a UI-thread
            // failure instead of letting the dispatcher tear it down.
            e.Handled = true;
            // The message joins three localized strings, with a fourth as caption; OK is the
            // default button, so pressing Enter sends the report.
            var dr = MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2167") + ResourceService.Current.GetString("String2168"), ResourceService.Current.GetString("String2137"), MessageBoxButton.OKCancel, MessageBoxImage.Hand, MessageBoxResult.OK);
            if(dr == MessageBoxResult.OK)
            {
                SendUserFeedBack(e.Exception);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Unhandled exceptions outside the UI dispatcher.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            logger.Debug("Unhandled Exception caused");
            logger.Debug(e.ExceptionObject.GetType().ToString());
            logger.Debug(ex.ToString());
            logger.Debug(()=>e.ToString());

            // This event has no Handled flag, so the handler cannot keep the runtime from ending
            // the process; it can only report the failure before that.
            var dr = MessageBox.Show(ResourceService.Current.GetString("String2141") + ResourceService.Current.GetString("String2167") + ResourceService.Current.GetString("String2168"), ResourceService.Current.GetString("String2137"), MessageBoxButton.OKCancel, MessageBoxImage.Hand, MessageBoxResult.OK);
            if(dr == MessageBoxResult.OK)
            {
                SendUserFeedBack(ex);
            }
        }

        private void SendUserFeedBack(Exception ex)
        {
            StringBuilder body = new StringBuilder();

            body.AppendLine(ResourceService.Current.GetString("String2169"));
            body.AppendLine();
            body.AppendLine();
            body.AppendLine(ResourceService.Current.GetString("String2170"));
            body.AppendLine(BuildRuntimeEnvironmentInfo());
            body.AppendLine();
            body.AppendLine();

            body.AppendLine("--------- exception trace log ---------");
            body.Append(ex.ToString());
            body.AppendLine();
            body.AppendLine();

            var path = GetDebugLogFilePath();
            // The debug log section is added only when the log file exists; otherwise the report
            // ends after the exception trace.
            if(File.Exists(path) == true)
            {
                var create = File.GetCreationTime(path);
                var update = File.GetLastWriteTime(path);
                var access = File.GetLastAccessTime(path);

                body.AppendLine("--------- debug log ---------");
                body.AppendLine("log path   : " + path);
                body.AppendLine("log create : " + create.ToString("yyyy-MM-dd HH:mm:ss"));
                body.AppendLine("log update : " + update.ToString("yyyy-MM-dd HH:mm:ss"));
                body.AppendLine("log access : " + access.ToString("yyyy-MM-dd HH:mm:ss"));

                body.AppendLine();
                body.AppendLine();

                var lines = File.ReadAllLines(path).Reverse().Take(500).Reverse().ToArray();
                foreach(var line in lines)
                {
                    body.AppendLine(line);
                }
                body.AppendLine();
            }

            // A free .txt name in the temp folder, so the shell opens the report with the text
            // editor associated with that extension; the report stays for the user to send.
            var debugFilePath = Helper.FileUtil.GetTemporaryTextFile();
            // The recipient and subject header lines go at the top of the file, separated from the
            // report body by a blank line.
            var beforeBody = "mailto:support@vendor.example\r\nsubject:Design Studio\r\n\r\n";
            File.WriteAllText(debugFilePath, beforeBody + body.ToString());
            System.Diagnostics.Process.Start(debugFilePath);
        }

        private static string BuildRuntimeEnvironmentInfo()
        {
            var body = new StringBuilder();

            // The executing assembly comes first, with its original file name, version and full
            // path.
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            body.Append(info.OriginalFilename + " ");
            body.AppendLine(info.FileVersion);
            body.AppendLine(info.FileName);
            body.AppendLine("");

            // Each loaded assembly then adds one name-and-version line; dynamic assemblies are
            // skipped silently, and other failures are logged and skipped so one bad assembly does
            // not stop the report.
            foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    info = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                    body.Append(info.OriginalFilename + " ");
                    body.AppendLine(info.FileVersion);
                }
                catch(NotSupportedException)
                {
                    // GetVersionInfo() doesnt work "Dynamic assembly does not support this feature."
                }
                catch(Exception e)
                {
                    logger.Error("BuildRuntimeEnvironmentInfo");
                    logger.Error(()=>e.ToString());
                }
            }
            body.AppendLine("");
            body.AppendLine("");

            var os = Environment.OSVersion;
            body.Append(os.ToString());
            body.Append(" ");
            // Pointer size gives the process bitness, so 4 bytes means 32-bit and 8 bytes means
            // 64-bit.
            if(IntPtr.Size == 4)
            {
                body.Append("32bit");
            }
            else if(IntPtr.Size == 8)
            {
                body.Append("64bit");
            }
            else
            {
                body.Append("???");
            }
            body.AppendLine("");
            body.AppendLine("");

            body.Append(".NET Framework ");
            body.AppendLine(RuntimeEnvironment.GetSystemVersion());

            return body.ToString();
        }

        private string GetDebugLogFilePath()
        {
            // SendUserFeedBack reads this same file from the user's local application data folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galahad", "debug.log");
        }
    }
}
