/*
 * Packs and unpacks design template archives with the Ionic.Zip library, using UTF-8 entry names.
 * Zip bundles a template root's devices and resources folders into template.zip inside that root
 * and returns its path, or null on any failure. Unzip empties the target folder, replaces
 * timestamps before 1970 and rejects entries that resolve outside the target before extracting
 * each one. The byte-array overload writes the bytes to a temp file and deletes it afterwards,
 * even when extraction throws.
 */
#region

using System;
using System.IO;
using System.Text;
using Ionic.Zip;

#endregion

namespace ZenneNix.Helper
{
    public class ZipUtil
    {
        /**
         * <summary>
         * ファイルを zip 圧縮          　　　　　　　　　　　　　　
         * path 対象のフォルダのパスと対象のフォルダ名称 
         * </summary>
         * <param name="targetPath"> ファイルの存在するフォルダのパス </param>
         * <returns> 　zip ファイル名 </returns>
         */
        public static String Zip(String targetPath)
        {
            try
            {
                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    // Entries are stored under devices/ and resources/ at the archive root, the
                    // layout that the template validation looks for.
                    zip.AddDirectory(targetPath + "\\devices", "devices");
                    zip.AddDirectory(targetPath + "\\resources", "resources");
                    zip.Save(targetPath + @"\template.zip");
                }
                return targetPath + @"\template.zip";
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Boolean Unzip(Byte[] buff, String toFolder)
        {
            var tempPath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempPath, buff);
                return Unzip(tempPath, toFolder);
            }
            finally
            {
                File.Delete(tempPath);
            }
        }
        /**
         * <summary>
         * zip解凍
         * </summary>
         */
        public static Boolean Unzip(String zipFileName, String toFolder)
        {
            // Clears the folder's contents but keeps the folder itself.
            if (Directory.Exists(toFolder))
            {
                FileUtil.ClearDirectory(new DirectoryInfo(toFolder), true);
            }

            ReadOptions option = new ReadOptions();
            option.Encoding = Encoding.UTF8;
            using (var zip = ZipFile.Read(zipFileName, option))
            {
                foreach (var zipEntity in zip)
                {
                    // A time field before 1970 falls back to LastModified if that is 1970 or
                    // later, and otherwise to the current time. For example, CreationTime in 1601
                    // with LastModified in 2020 becomes 2020. LastModified is fixed last, so the
                    // first three compare against its original value.
                    var now = DateTime.Now;
                    zipEntity.CreationTime = FixDateProperty(zipEntity, zipEntity.CreationTime, zipEntity.LastModified, now);
                    zipEntity.AccessedTime = FixDateProperty(zipEntity, zipEntity.AccessedTime, zipEntity.LastModified, now);
                    zipEntity.ModifiedTime = FixDateProperty(zipEntity, zipEntity.ModifiedTime, zipEntity.LastModified, now);
                    zipEntity.LastModified = FixDateProperty(zipEntity, zipEntity.LastModified, zipEntity.LastModified, now);

                    // The check runs before each extraction, so an entry such as ../x.txt throws
                    // IOException while the entries before it stay extracted.
                    if (!IsInsideFolder(toFolder, zipEntity.FileName))
                    {
                        throw new IOException("Zip entry is outside of the target folder: " + zipEntity.FileName);
                    }
                    zipEntity.Extract(toFolder, ExtractExistingFileAction.OverwriteSilently);
                }
            }
            return true;
        }

        private static Boolean IsInsideFolder(String baseFolder, String entryName)
        {
            var basePath = Path.GetFullPath(baseFolder);
            // The trailing separator stops C:\out from matching C:\output\x. The comparison
            // ignores case, as Windows paths do.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            var targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime FixDateProperty(ZipEntry ze, DateTime target, DateTime referenceProp, DateTime now)
        {
            if (target.Year < 1970)
            {
                if (referenceProp.Year >= 1970)
                {
                    return referenceProp;
                }
                else
                {
                    return now;
                }
            }
            else
            {
                return target;
            }
        }

    }
}
