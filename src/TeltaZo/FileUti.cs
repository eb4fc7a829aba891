using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Permissions;

namespace TeltaZo
{
    public static class FileUti
    {
        #region Enums

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle; // only used if FOF_SIMPLEPROGRESS
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        static Dictionary<string, string> mimeBuf = new Dictionary<string, string>();

        #endregion

        #region Methods

        public static IEnumerable<string> FileEnum(string StartDir, string Pattern)
        {
            string[] Files = Directory.GetFiles(StartDir, Pattern);
            foreach (string S1 in Files)
                yield return S1;

            string[] SubDirs = Directory.GetDirectories(StartDir);
            foreach (string SD in SubDirs)
                foreach (string S2 in FileEnum(SD, Pattern))
                    yield return S2;
        }

        #region Hash

        public static string MD5(string filename)
        {
            using (var fi = System.IO.File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                var md5 = new MD5CryptoServiceProvider();
                // calculate md5 hash from the byte array containing the file
                return System.BitConverter.ToString(md5.ComputeHash(fi)).Replace("-", string.Empty);
            }
        }

        public static int Hash(string filename)
        {
            return StringUti.GetHashCode32(MD5(filename));
        }
        public static long Size(string filename)
        {
            if (!File.Exists(filename))
                return -1;
            return new FileInfo(filename).Length;
        }
        #endregion

        #region Convenient static methods

        /// <summary>
        /// Copies the folder.
        /// </summary>
        /// <param name="sourceFolder">The source folder.</param>
        /// <param name="destFolder">The destination folder.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="recursive">Whether search sub directories too. </param>
        /// <param name="searchPattern">If set to null, then search pattern is *.*</param>
        /// <param name="filter">A function to decide whether the source file should be copied. Null means allow for any file.</param>
        /// <param name="filterFolders">A function to decide whether the source folder should be copied.</param>
        /// <returns>Copied file count</returns>
        public static int CopyFolder(string sourceFolder, string destFolder, bool overwrite = true, bool recursive = true,
            string searchPattern = null,
            Func<string, string, bool> filter = null, bool setDate = true, Func<string, bool> filterFolders = null)
        {
            if (!Directory.Exists(sourceFolder))
                return 0;

            if (null != filterFolders)
                if (!filterFolders(sourceFolder))
                    return 0;
            // A procedure to avoid circular copy: the destination is the source or lies inside it.
            if ((GetOriginalName(sourceFolder).Equals(GetOriginalName(destFolder), StringComparison.CurrentCultureIgnoreCase))
                || GetOriginalName(destFolder).StartsWith(GetOriginalName(sourceFolder) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                return 0;  // Avoid circular copy.
            bool destCreated = false;
            int iCountCopied = 0;
            // Find and copy the files in this folder.
            string[] fs = Directory.GetFiles(sourceFolder, searchPattern ?? "*.*", SearchOption.TopDirectoryOnly);
            foreach (var fi_src in fs) {
                var fi = Path.GetFileName(fi_src);
                var fi_dst = Path.Combine(destFolder, fi);
                // Consider the filter.
                if (null != filter)
                    if (!filter(fi_src, fi_dst))
                        continue;  // The filter prevents the file from copying.
                // Create destination folder.
                if (!destCreated) {
                    destCreated = true;
                    // Create directory when we know we need to copy at least one file in the folder.
                    if (!Directory.Exists(destFolder))
                        Directory.CreateDirectory(destFolder);
                }
                File.Copy(fi_src, fi_dst, overwrite);
                if (setDate) {
                    File.SetLastWriteTimeUtc(fi_dst, File.GetLastWriteTimeUtc(fi_src));
                    }
                    iCountCopied++;
                }
            // Copy the sub folders.
            if (recursive) {
                foreach (var fi_src in Directory.GetDirectories(sourceFolder)) {
                    var fi = Path.GetFileName(fi_src);
                    var fi_dst = Path.Combine(destFolder, fi);
                    iCountCopied += CopyFolder(fi_src, fi_dst, overwrite, recursive, searchPattern, filter, setDate, filterFolders);
                    }
                }
            return iCountCopied;
        }

        /// <summary>
        /// Read the given file to string if it does exist, or return the specified alternative instead.
        /// </summary>
        /// <param name="filename">The given file.</param>
        /// <param name="alternative">The alternative content for the missing file.</param>
        /// <returns>The result.</returns>
        public static string ReadFilename(string filename, string alternative)
        {
            if (System.IO.File.Exists(filename))
                return System.IO.File.ReadAllText(filename);
            else
                return alternative;
        }
        /// <summary>
        /// 通过获取文件扩展名来获取MIME头
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <returns>MIME type</returns>
        public static string GetMimeType(string fileName)
        {
            String FileMimeType = @"Application/Unknown";
            string fileExtName = System.IO.Path.GetExtension(fileName).ToLower();

            lock (mimeBuf)
                if (mimeBuf.ContainsKey(fileExtName))
                    return mimeBuf[fileExtName];
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(fileExtName);
            if (rk != null) {
                if (rk.GetValue("Content Type") != null) {
                    FileMimeType = rk.GetValue("Content Type").ToString();
                }
            }
            lock (mimeBuf)
                mimeBuf[fileExtName] = FileMimeType;
            return FileMimeType;
        }
        /// <summary>
        /// Ensure folder to be created, if not existed.
        /// </summary>
        public static void EnsureFileDirectory(string filename)
        {
            var fd = System.IO.Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(fd) && !System.IO.Directory.Exists(fd))
                System.IO.Directory.CreateDirectory(fd);
        }
        public static void EnsureDirectory(string directory)
        {
            if (!System.IO.Directory.Exists(directory))
                System.IO.Directory.CreateDirectory(directory);
        }
        public static void DeleteToTrash(string filename)
        {
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT {
                wFunc = 3,
                pFrom = filename + "\0\0",
                fFlags = 80
            };
            SHFileOperation(ref fileop);
        }

        #endregion
        public static string GetOriginalName(string path)
        {
            if (!JunctionPoint.Exists(path))
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return JunctionPoint.GetTarget(path);
        }

        #endregion
    }
}
