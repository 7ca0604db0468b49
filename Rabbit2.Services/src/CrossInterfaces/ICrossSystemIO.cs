/*
 * File-system and device-info contract for shared code: paths rooted at an app or public
 * directory, directory and file operations with Stream access, whole-file text and byte writes,
 * pattern search, copy and move, age-based cleanup, and queries for app version, build, a device
 * log and the Wi-Fi SSID.
 */
using System.IO;

namespace Rabbit2.Services.CrossInterfaces
{
    public interface ICrossSystemIO
    {
        string GetRootDir();

        string PathCombineWithRootDir(string path);

        string PathCombineWithPublicDir(string path);

        bool DirectoryExists(string path);

        void DirectoryCreate(string path);

        void DirectoryDelete(string path);

        bool FileExists(string path);

        /// <summary>
        /// RoadBook wraps the streams it gets from here in using blocks, so callers own and dispose
        /// them.
        /// </summary>
        Stream FileCreate(string path);

        Stream FileOpen(string path);

        void FileDelete(string path);

        void WriteLine(string file, string txt);

        void FileWriteAllText(string path, string contents);

        void FileWriteAllBytes(string path, byte[] contents);

        string FileReadAllText(string path);

        string[] GetFiles(string path, string searchPattern);

        void CopyFile(string from, string to);

        void MoveFile(string from, string to);

        void DeleteFilesOlderThan(string path, System.DateTime dtm);

        string GetAppVersion();

        string GetAppBuild();

        string GenerateDeviceLogCat();

        string GetWifiSSID();
    }
}
