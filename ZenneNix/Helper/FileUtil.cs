/*
 * Provides helpers for scratch locations and folder trees on disk: a new temporary folder, an
 * unused temporary .txt path, a recursive folder copy, folder clearing, and the application base
 * path with the default template zip beside it. Both temp helpers start from Path.GetTempFileName,
 * which creates an empty file under a unique name. They then delete that file and reuse its name,
 * so the caller gets a name that no other temp file holds at that moment. The methods keep no
 * shared state.
 */
using System;
using System.IO;
using System.Threading;


namespace ZenneNix.Helper
{
    public class FileUtil
    {
        /**
         * <summary>
         * デザインテンプレートを解凍するためのウォーキングディレクトリを生成する
         * </summary>
         */
        public static String GetTemporaryFolder()
        {
            // GetTempFileName reserves the name by creating a zero-length file, and deleting it at
            // once frees the name so a directory can be created under it.
            String dirName = Path.GetTempFileName();
            File.Delete(dirName);
            // Allows up to 10 attempts 2 seconds apart, so creation can keep failing for about 20
            // seconds before null is returned, and callers have to handle null.
            var timeout = 10;
            while (timeout > 0)
            {
                try
                {
                    Directory.CreateDirectory(dirName);
                    return dirName;
                }
                catch (Exception)
                {
                    // try sleeping and wait for next time
                    Thread.Sleep(TimeSpan.FromSeconds(2));
                    timeout--;
                    continue;
                }
            }

            return null;
        }

        public static String GetTemporaryTextFile()
        {
            String tmpFileName;
            do
            {
                String dirName = Path.GetTempFileName();
                File.Delete(dirName);
                // Keeps the temp folder and base name but swaps the extension, so ...\tmpA1B2.tmp
                // becomes ...\tmpA1B2.txt. The loop draws new names until that .txt path does not
                // exist, and the .txt file itself is not created here.
                tmpFileName = Path.Combine(Path.GetDirectoryName(dirName), Path.GetFileNameWithoutExtension(dirName) + ".txt");
            } while (File.Exists(tmpFileName));
            return tmpFileName;
        }




        /**
        * <summary>
        * フォルダのコピー、フォルダ以下のファイルとフォルダすべてをすべて新規作成する
        * </summary>
        */
        public static void CopyDirectory(string stSourcePath, string stDestPath)
        {
            // The destination is created first, along with any missing parents, and files already
            // in it are overwritten by File.Copy with overwrite set to true.
            if (!Directory.Exists(stDestPath))
            {
                Directory.CreateDirectory(stDestPath);
            }

            if (!Directory.Exists(stSourcePath))
            {
                Console.WriteLine(stSourcePath);
            }

            //　コピー処理
            foreach (string tmp in Directory.GetFiles(stSourcePath))
            {
                string destFilePath = Path.Combine(stDestPath, Path.GetFileName(tmp));
                File.Copy(tmp, destFilePath, true);
            }

            // 始点ディレクトリ中のディレクトリを、所有しているファイルをすべて新規作成したもので再起呼び出し
            foreach (string tmp in Directory.GetDirectories(stSourcePath))
            {
                string destDirName = Path.Combine(stDestPath, Path.GetFileName(tmp));
                // Each subfolder maps to a folder of the same name under the destination, which
                // the recursive call creates, so the whole tree is mirrored depth first.
                CopyDirectory(tmp, destDirName);
            }
        }

        public static void ClearDirectory(String directory, Boolean subdirOnly)
        {
            ClearDirectory(new DirectoryInfo(directory), subdirOnly);
        }

        /// <summary>
        /// Deletes every top-level file and every subfolder with its contents. With subdirOnly true
        /// the folder itself stays and ends up empty; otherwise it is removed as well.
        /// </summary>
        public static void ClearDirectory(DirectoryInfo directory, Boolean subdirOnly)
        {
            // すべてのファイルを削除する
            foreach (FileInfo file in directory.GetFiles())
            {
                file.Delete();
            }
            // すべてのサブディレクトリを削除する
            foreach (DirectoryInfo subdirectory in directory.GetDirectories())
            {
                subdirectory.Delete(true);
            }

            if (subdirOnly) return;

            // The non-recursive Delete works here because the two loops above have already emptied
            // the folder.
            directory.Delete();
        }

        public static String GetApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public static String GetDefaultDesignTemplatePath()
        {
            return Path.Combine(GetApplicationPath(), "default2.zip");
        }

    }

}
