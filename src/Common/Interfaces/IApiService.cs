/*
 * Declares platform services for file locations (database, downloads, video), app control
 * (closing, settings), the app version, GPS availability, reading a file's bytes and building a
 * thumbnail ImageSource.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

using System.Resources;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MiroLix.Common.Interfaces
{
    public interface IApiService
    {
        string GetDatabasePath();

        string GetDownloadsPath();

        string GetDatabasePathNoFile();

        string GetVideoPath();

        void CloseApp();

        void OpenSettings();

        bool IsGpsAvailable();

        string AppVersion { get; }

        byte[] GetByteFile(string filePath);

        ImageSource GenerateThumbImage(string url, long usecond, string path);
    }
}
