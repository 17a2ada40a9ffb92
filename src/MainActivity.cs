/*
 * Serves as the app's launcher activity. On creation it checks camera, storage and location
 * permissions and asks Android for any that are not granted, locks the screen to portrait and
 * colors the status and navigation bars, and only then runs the MAUI base setup. On Android 12 and
 * later it also starts a second round of requests through the MAUI Permissions helper. It then
 * keeps the display on and shows the activity over the lock screen. Android passes permission
 * answers back to OnRequestPermissionsResult, which only forwards them to the base class.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;
using AndroidX.Core.App;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MiroLix
{
    /// <summary>
    /// Because ConfigurationChanges lists these changes, the activity handles rotation, size,
    /// density and dark-mode changes itself instead of being recreated, so OnCreate and its
    /// permission prompts do not run again for them.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// These are request codes, one per RequestPermissions call below, and Android returns them
        /// as requestCode in OnRequestPermissionsResult.
        /// </summary>
        private static readonly int REQUEST_CAMERA = 0;
        private static readonly int WRITE_EXTERNAL_STORAGE = 1;
        private static readonly int READ_EXTERNAL_STORAGE = 2;
        private static readonly int ACCESS_FINE_LOCATION = 3;
        private static readonly int ACCESS_COARSE_LOCATION = 4;

        protected override void OnCreate(Bundle savedInstanceState)

        {

            String[] PERMISSIONS = { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.AccessFineLocation };

            String[] PERMISSIONSWRITE = { Android.Manifest.Permission.WriteExternalStorage };
            String[] PERMISSIONSREAD = { Android.Manifest.Permission.ReadExternalStorage };

            global::Android.Content.Context context = this;

            string CAMERA = Android.Manifest.Permission.Camera;
            
            // Only the camera is checked here, but the whole PERMISSIONS array is requested, so a
            // missing camera grant also re-asks for both storage permissions and fine location in
            // the same call.
            if (ContextCompat.CheckSelfPermission(context, CAMERA) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, PERMISSIONS, REQUEST_CAMERA);
            }

            string WRITE_STORAGE = Android.Manifest.Permission.WriteExternalStorage;

            // Each check below runs on its own whatever happened above, so a fresh install can
            // issue up to five separate requests in a row.
            if (ContextCompat.CheckSelfPermission(context, WRITE_STORAGE) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, PERMISSIONSWRITE, WRITE_EXTERNAL_STORAGE);
            }

            string READ_STORAGE = Android.Manifest.Permission.ReadExternalStorage;

            if (ContextCompat.CheckSelfPermission(context, READ_STORAGE) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, PERMISSIONSREAD, READ_EXTERNAL_STORAGE);
            }

            string FINE_LOCATION = Android.Manifest.Permission.AccessFineLocation;

            if (ContextCompat.CheckSelfPermission(context, FINE_LOCATION) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new String[] { FINE_LOCATION }, ACCESS_FINE_LOCATION);
            }

            string COARSE_LOCATION = Android.Manifest.Permission.AccessCoarseLocation;

            if (ContextCompat.CheckSelfPermission(context, COARSE_LOCATION) != Android.Content.PM.Permission.Granted)
            {
                AndroidX.Core.App.ActivityCompat.RequestPermissions(this, new String[] { COARSE_LOCATION }, ACCESS_COARSE_LOCATION);
            }

            // The arguments are red, green and blue.
            Android.Graphics.Color myOrange = new(101, 172, 30);

            // Orientation and window colors are set before base.OnCreate builds the MAUI content.
            this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;

            this.Window.SetStatusBarColor(myOrange);
            this.Window.SetNavigationBarColor(myOrange);

            base.OnCreate(savedInstanceState);


            // Only the major OS version is compared, so any 12.x or newer release takes this path.
            if (DeviceInfo.Version.Major >= 12)
            {
                this.RequestStoragePermission();
            }

            // These flags keep the display awake while this activity is visible, turn the screen
            // on and show the activity above the keyguard.
            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.DismissKeyguard);
        }

        /// <summary>
        /// Checks and then requests in a fixed order: storage read, storage write, camera, then
        /// location always. Each request is awaited before the next check, and it runs only when
        /// that check is not Granted. The results are not returned to the caller.
        /// </summary>
        public async Task RequestStoragePermission()
        {
            var status = await CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.StorageRead>();
            }
            if ((await CheckStatusAsync<Permissions.StorageWrite>()) != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.StorageWrite>();
            }
            if ((await CheckStatusAsync<Permissions.Camera>()) != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.Camera>();
            }
            if ((await Permissions.CheckStatusAsync<Permissions.LocationAlways>()) != PermissionStatus.Granted)
            {
                await Permissions.RequestAsync<Permissions.LocationAlways>();
            }
        }

        /// <summary>
        /// No request code is inspected here; every result goes straight to the base
        /// implementation.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
