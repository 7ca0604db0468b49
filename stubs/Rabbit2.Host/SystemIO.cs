// Part of the host stand-in: the platform's file access (ICrossSystemIO) over System.IO in the app's data folder.
using System;
using System.IO;
using System.Reflection;
using Rabbit2.Services.CrossInterfaces;

namespace Rabbit2.Host
{
    public class SystemIO : ICrossSystemIO
    {
        /// <summary>
        /// The app's data folder: RABBIT2_HOME, else ~/.rabbit2 (the same folder as the Preferences file).
        /// </summary>
        public string GetRootDir()
        {
            string dir = Environment.GetEnvironmentVariable("RABBIT2_HOME");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rabbit2");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string PathCombineWithRootDir(string path)
        {
            return Path.Combine(GetRootDir(), path);
        }

        // Exported files go to "public" inside the data folder.
        public string PathCombineWithPublicDir(string path)
        {
            string dir = Path.Combine(GetRootDir(), "public");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void DirectoryCreate(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void DirectoryDelete(string path)
        {
            Directory.Delete(path, true);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Stream FileCreate(string path)
        {
            return File.Create(path);
        }

        public Stream FileOpen(string path)
        {
            return File.OpenRead(path);
        }

        public void FileDelete(string path)
        {
            File.Delete(path);
        }

        public void WriteLine(string file, string txt)
        {
            File.AppendAllText(file, txt + Environment.NewLine);
        }

        public void FileWriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public void FileWriteAllBytes(string path, byte[] contents)
        {
            File.WriteAllBytes(path, contents);
        }

        public string FileReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public void CopyFile(string from, string to)
        {
            File.Copy(from, to);
        }

        public void MoveFile(string from, string to)
        {
            File.Move(from, to);
        }

        public void DeleteFilesOlderThan(string path, DateTime dtm)
        {
            foreach (var file in Directory.GetFiles(path))
            {
                if (File.GetLastWriteTime(file) < dtm) File.Delete(file);
            }
        }

        public string GetAppVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString(3);
        }

        public string GetAppBuild()
        {
            return Assembly.GetEntryAssembly().GetName().Version.Revision.ToString();
        }

        // There is no device log to collect.
        public string GenerateDeviceLogCat()
        {
            return string.Empty;
        }

        // The host is on no Wi-Fi network it can name.
        public string GetWifiSSID()
        {
            return null;
        }
    }
}
