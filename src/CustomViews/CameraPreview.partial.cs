/*
 * Camera view control whose operations (start, stop, take photo, resize) pass to the platform
 * handler when it is a CameraViewHandler. Otherwise they return AccessError or null, or do
 * nothing. The constructor stores the instance in the static Current and listens for
 * HandlerChanged. When a handler attaches, CamerasLoaded fires and Self is pushed to the binding
 * source. Starting needs a selected Camera, and any requested resolution must be one the camera
 * lists. Zoom-limit notifications are raised after a camera change and after a successful start.
 */
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using System.IO;
using MiroLix.Models;


namespace MiroLix.CustomViews
{
    public partial class CameraPreview : View, ICameraView
    {
        /// <summary>
        /// Raised each time a non-null handler is attached, so it can fire more than once if the
        /// handler is replaced.
        /// </summary>
        public event EventHandler CamerasLoaded;

        Command cameraClick;

        public Assesment _assessment;
        public List<Sample> _samples;

        public List<string> _listNumPlots;
        public Trial _trial;

        public int _numPlot = 0;

        public string _PR;

        public bool _isSampleImages = false;

        public List<EditCombination> _DataCombination;

        /// <summary>
        /// Runs on a thread-pool task. It announces Cameras as changed, then sets
        /// NumCamerasDetected to the collection's current count, so three entries give 3.
        /// </summary>
        internal void RefreshDevices()
        {
            Task.Run(() =>
            {
                OnPropertyChanged(nameof(Cameras));
                NumCamerasDetected = Cameras.Count;
            });
        }

        /// <summary>
        /// Holds the most recently constructed instance. Creating a second CameraPreview replaces
        /// the first here.
        /// </summary>
        public static CameraPreview Current { get; set; }

        /// <summary>
        /// A size of (0, 0) means no specific resolution. StartCameraAsync overwrites this with its
        /// argument on every call, even when it then returns ResolutionNotAvailable.
        /// </summary>
        internal Size PhotosResolution = new Size(0, 0);

        /// <summary>
        /// Returns null whenever the handler is not a CameraViewHandler, including before one is
        /// attached, so callers must check the stream.
        /// </summary>
        public async Task<Stream> TakePhotoAsync(ImageFormat imageFormat = ImageFormat.JPEG)
        {
            if (Handler is CameraViewHandler handler)
                return await handler.TakePhotoAsync(imageFormat);

            return null;
        }

        public CameraPreview()
        {
            this.HandlerChanged += CameraView_HandlerChanged;
            Current = this;
        }

        private void CameraView_HandlerChanged(object sender, EventArgs e)
        {
            // HandlerChanged also fires when the handler is removed (set to null). Only attachment
            // raises CamerasLoaded and sets Self.
            if (Handler != null)
            {
                this.CamerasLoaded?.Invoke(this, EventArgs.Empty);
                Self = this;
            }
        }

        public CameraPreview Self
        {
            get => (CameraPreview)GetValue(SelfProperty);
            set => SetValue(SelfProperty, value);
        }

        public int NumCamerasDetected
        {
            get => (int)GetValue(NumCamerasDetectedProperty);
            set => SetValue(NumCamerasDetectedProperty, value);
        }

        public CameraInfo Camera
        {
            get => (CameraInfo)GetValue(CameraProperty);
            set
            {
                SetValue(CameraProperty, value);
            }
        }
        public ObservableCollection<CameraInfo> Cameras
        {
            get => (ObservableCollection<CameraInfo>)GetValue(CamerasProperty);
            set => SetValue(CamerasProperty, value);
        }

        public bool AutoStartPreview
        {
            get => (bool)GetValue(AutoStartPreviewProperty);
            set => SetValue(AutoStartPreviewProperty, value);
        }

        public float ZoomFactor
        {
            get => (float)GetValue(ZoomFactorProperty);
            set => SetValue(ZoomFactorProperty, value);
        }

        public bool AutoSnapShotAsImageSource
        {
            get => (bool)GetValue(AutoSnapShotAsImageSourceProperty);
            set => SetValue(AutoSnapShotAsImageSourceProperty, value);
        }

        public Stream SnapShotStream
        {
            get => (Stream)GetValue(SnapShotStreamProperty);
            internal set => SetValue(SnapShotStreamProperty, value);
        }

        public bool MirroredImage
        {
            get => (bool)GetValue(MirroredImageProperty);
            set => SetValue(MirroredImageProperty, value);
        }

        public bool TorchEnabled
        {
            get => (bool)GetValue(TorchEnabledProperty);
            set => SetValue(TorchEnabledProperty, value);
        }

        public FlashMode FlashMode
        {
            get => (FlashMode)GetValue(FlashModeProperty);
            set => SetValue(FlashModeProperty, value);
        }

        /// <summary>
        /// Any exception from starting or stopping is caught and discarded. The returned
        /// CameraResult is not examined either, so a failed start leaves no trace here.
        /// </summary>
        static async void AutoStartPreviewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue != newValue)
                if (bindable is CameraPreview view)
                    try
                    {
                        if ((bool)newValue)
                            await view.StartCameraAsync();
                        else
                            await view.StopCameraAsync();
                    }
                    catch { }
        }

        /// <summary>
        /// Each permission is requested only if its status is not already Granted, in the order
        /// camera, microphone, storage. The first refusal returns false at once. For example, with
        /// withMic true and the microphone denied, storage is never checked.
        /// </summary>
        public static async Task<bool> RequestPermissions(bool withMic = false, bool withStorageWrite = false)
        {
            if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
                if (await Permissions.RequestAsync<Permissions.Camera>() != PermissionStatus.Granted)
                    return false;

            if (withMic)
                if (await Permissions.CheckStatusAsync<Permissions.Microphone>() != PermissionStatus.Granted)
                    if (await Permissions.RequestAsync<Permissions.Microphone>() != PermissionStatus.Granted)
                        return false;

            if (withStorageWrite)
                if (await Permissions.CheckStatusAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                    if (await Permissions.RequestAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                        return false;

            return true;
        }

        /// <summary>
        /// Outcomes: a null Camera gives NoCameraSelected. A handler that is not a
        /// CameraViewHandler gives AccessError. Otherwise the handler's result is returned.
        /// </summary>
        public async Task<CameraResult> StartCameraAsync(Size Resolution = default)
        {
            var result = CameraResult.AccessError;

            if (Camera != null)
            {
                PhotosResolution = Resolution;

                // The check runs only when both dimensions are non-zero. For example, 1920x1080
                // missing from AvailableResolutions returns ResolutionNotAvailable before the
                // handler is called, while (0, 0) skips the check.
                if (Resolution.Width != 0 && Resolution.Height != 0)
                    if (!Camera.AvailableResolutions.Any(r => r.Width == Resolution.Width && r.Height == Resolution.Height))
                        return CameraResult.ResolutionNotAvailable;

                if (Handler is CameraViewHandler handler)
                {
                    result = await handler.StartCameraAsync(Resolution);
                    if (result == CameraResult.Success)
                    {
                        // Bindings to the zoom limits re-read them from Camera once the camera has
                        // started.
                        OnPropertyChanged(nameof(MinZoomFactor));
                        OnPropertyChanged(nameof(MaxZoomFactor));
                    }
                }
            }
            else
                result = CameraResult.NoCameraSelected;

            return result;
        }

        public async Task<CameraResult> StopCameraAsync()
        {
            // Stays AccessError when the handler is not a CameraViewHandler.
            var result = CameraResult.AccessError;

            if (Handler is CameraViewHandler handler)
                result = await handler.StopCameraAsync();

            return result;
        }

        static void CameraChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null new value is ignored, so clearing Camera raises no zoom notifications.
            if (newValue != null && oldValue != newValue)
                if (bindable is CameraPreview view)
                    if (newValue is CameraInfo info)
                    {
                        view.OnPropertyChanged(nameof(MinZoomFactor));
                        view.OnPropertyChanged(nameof(MaxZoomFactor));
                    }
        }

        /// <summary>
        /// Read from the selected camera on every get. With no camera, both limits are 1, giving a
        /// 1..1 range.
        /// </summary>
        public float MinZoomFactor
        {
            get
            {
                if (Camera != null)
                    return Camera.MinZoomFactor;

                return 1;
            }
        }
        public float MaxZoomFactor
        {
            get
            {
                if (Camera != null)
                    return Camera.MaxZoomFactor;

                return 1;
            }
        }

        /// <summary>
        /// A plain CLR property over cameraClick, not a bindable property like the others.
        /// </summary>
        public Command CameraClick
        {
            get { return cameraClick; }
            set { cameraClick = value; }
        }

        /// <summary>
        /// Raises PictureFinished. It does nothing if no handler is subscribed.
        /// </summary>
        public void PictureTaken()
        {
            PictureFinished?.Invoke();
        }

        public event Action PictureFinished;

        /// <summary>
        /// Forwards to the handler and is ignored when the handler is not a CameraViewHandler.
        /// </summary>
        public void CameraSizeChanged()
        {
            if (Handler is CameraViewHandler handler)
                handler.CameraSizeChanged();
        }

    }
}
