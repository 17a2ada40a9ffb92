/*
 * Android side of the speech service: reports the device language, plays short success and error
 * sounds, and checks whether a headset is attached. Both beep methods go through PlayAudioFile,
 * which gets a path from GetPathFileByName: the copy already in the app data folder, or else a
 * matching embedded resource written there first. Exceptions are sent to App Center Crashes and
 * the console instead of being thrown, so callers get a default result.
 */
#nullable enable
using MiroLix.Interfaces.Speech;
using Android.Media;
using Android.OS;
using Microsoft.AppCenter.Crashes;

namespace MiroLix.Platforms;

public class SpeechPlatformService : ISpeechPlatformService
{
    public SpeechPlatformService()
    {
    }

    public string GetCurrentDeviceLanguage()
    {
        string? result = string.Empty;

        try
        {
            // Java's locale language is an ISO 639 code; an exception leaves the empty string, and
            // a null language gives null.
            result = Java.Util.Locale.Default.Language?.ToLower();
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }

        return result;
    }

    public async Task PlayBeep()
        => await PlayAudioFile("beepok.mp3");

    public async Task PlayErrorBeep()
        => await PlayAudioFile("beeperror.mp3");

    public bool GetIfHeadsetsAreConnected()
    {
        bool result = false;

        try
        {
            var audioManager = global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AudioService) as AudioManager;
            if (audioManager is not null)
            {
                // AudioManager.GetDevices exists from API level 23; older versions fall back to
                // the wired headset and Bluetooth A2DP flags.
                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    // Only input devices are listed, and the first one of a headset type ends the
                    // scan.
                    AudioDeviceInfo[]? devices = audioManager.GetDevices(GetDevicesTargets.Inputs);
                    if (devices is not null)
                    {
                        foreach (var device in devices)
                        {
                            // The device type tells us it is a Bluetooth, Usb or Wired headset
                            if (device.Type == AudioDeviceType.BluetoothSco ||
                                device.Type == AudioDeviceType.WiredHeadphones ||
                                device.Type == AudioDeviceType.WiredHeadset ||
                                device.Type == AudioDeviceType.UsbHeadset)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                else if (audioManager.WiredHeadsetOn || audioManager.BluetoothA2dpOn)
                {
                    result = true;
                }
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }

        return result;
    }

    #region Private methods

    private async Task PlayAudioFile(string fileName)
    {
        string pathFile = GetPathFileByName(fileName);

        // An empty path means no file or resource was found, so nothing plays and the call returns
        // at once.
        if (!string.IsNullOrEmpty(pathFile))
        {
            var player = new global::Android.Media.MediaPlayer();

            try
            {
                player.SetDataSource(pathFile);
                player.Prepare();
                // Release waits for the Completion event so the player lives while it plays; a
                // failure before that is released in the catch.
                player.Completion += (s, e) => player.Release();
                player.Start();
            }
            catch (Exception ex)
            {
                player.Release();
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs in finally, so each call waits about a second whether playback started or
                // failed; playback itself is not awaited.
                await Task.Delay(1000);
            }
        }
    }

    private string GetPathFileByName(string fileName)
    {
        string result = string.Empty;

        // El audio ya esta en la carpeta de datos de la app
        string path1 = Path.Combine(FileSystem.Current.AppDataDirectory, fileName);
        if (File.Exists(path1))
        {
            result = path1;
            return result;
        }

        // El audio esta en las resources del proyecto
        var assembly = System.Reflection.Assembly.GetExecutingAssembly();
        // The first resource whose full manifest name contains the file name is taken.
        var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(r => r.Contains(fileName));
        if (resourceName != null)
        {
            byte[]? buffer = null;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    buffer = ms.ToArray();
                }

                // An empty resource writes nothing and leaves the result empty.
                if (buffer != null && buffer.Any())
                {
                    string path = Path.Combine(FileSystem.Current.AppDataDirectory, fileName);
                    // Once written here, the next call finds the file at the first check and skips
                    // extraction.
                    File.WriteAllBytes(path, buffer);
                    result = path;
                }
            }
        }

        return result;
    }
    #endregion
}
