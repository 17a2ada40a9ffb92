using MiroLix.Common.Interfaces;
using MiroLix.ViewModels;
using SkiaSharp;

namespace MiroLix.Platforms
{
    /// <summary>
    /// Device paths and app control behind IApiService, fetched with DependencyService.
    /// </summary>
    public class PlatformApiService : IApiService
    {
        /// <summary>
        /// The user's database file, in the same folder DataService opens it from.
        /// </summary>
        public string GetDatabasePath()
        {
            return Path.Combine(GetDatabasePathNoFile(), "SELRAVAN_" + MainViewModel.GetInstance().Usarname + ".db3");
        }

        public string GetDatabasePathNoFile()
        {
            return Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).FullName;
        }

        public string GetDownloadsPath()
        {
            return Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, "Download")).FullName;
        }

        /// <summary>
        /// General videos are stored in the app data folder.
        /// </summary>
        public string GetVideoPath()
        {
            return FileSystem.AppDataDirectory;
        }

        public void CloseApp()
        {
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }

        public void OpenSettings()
        {
            AppInfo.Current.ShowSettingsUI();
        }

        /// <summary>
        /// False when location is switched off or not supported on the device.
        /// </summary>
        public bool IsGpsAvailable()
        {
            try
            {
                Task.Run(() => Geolocation.Default.GetLastKnownLocationAsync()).GetAwaiter().GetResult();
                return true;
            }
            catch (FeatureNotEnabledException)
            {
                return false;
            }
            catch (FeatureNotSupportedException)
            {
                return false;
            }
        }

        public string AppVersion => AppInfo.Current.VersionString;

        public byte[] GetByteFile(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Writes a 160x120 JPEG thumbnail to path and returns it. A picture at url is scaled down;
        /// a video, whose frames SkiaSharp cannot read, gets a dark frame with a play mark.
        /// </summary>
        public ImageSource GenerateThumbImage(string url, long usecond, string path)
        {
            var info = new SKImageInfo(160, 120);
            using var thumb = new SKBitmap(info);
            using (var canvas = new SKCanvas(thumb))
            using (var picture = SKBitmap.Decode(url))
            {
                canvas.Clear(new SKColor(0x30, 0x30, 0x30));
                if (picture != null)
                {
                    canvas.DrawBitmap(picture, new SKRect(0, 0, info.Width, info.Height));
                }
                else
                {
                    using var paint = new SKPaint { Color = SKColors.White, IsAntialias = true };
                    using var play = new SKPath();
                    play.MoveTo(65, 40);
                    play.LineTo(65, 80);
                    play.LineTo(100, 60);
                    play.Close();
                    canvas.DrawPath(play, paint);
                }
            }

            using (var image = SKImage.FromBitmap(thumb))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 85))
            {
                File.WriteAllBytes(path, data.ToArray());
            }

            return ImageSource.FromFile(path);
        }
    }
}
