// Plain stand-in for the device camera: these machines have no camera, so this handler offers
// one back camera, starts and stops it with success, takes a shot when the preview is touched
// (its CameraClick) and makes the photo by drawing a small plain image with SkiaSharp.
using Microsoft.Maui.Handlers;
using SkiaSharp;

namespace MiroLix.CustomViews
{
    public class CameraViewHandler : ViewHandler<CameraPreview, object>
    {
        static readonly Size PhotoSize = new Size(640, 480);

        public CameraViewHandler() : base(ViewMapper)
        {
            shutter = new TapGestureRecognizer { Command = new Command(() => VirtualView?.CameraClick?.Execute(null)) };
        }

        protected override object CreatePlatformView() => new object();

        protected override void ConnectHandler(object platformView)
        {
            base.ConnectHandler(platformView);

            VirtualView.Cameras.Clear();
            VirtualView.Cameras.Add(new CameraInfo { MinZoomFactor = 1, MaxZoomFactor = 1, AvailableResolutions = new List<Size> { PhotoSize } });
            VirtualView.NumCamerasDetected = VirtualView.Cameras.Count;
            VirtualView.RefreshDevices();
            VirtualView.GestureRecognizers.Add(shutter);
        }

        protected override void DisconnectHandler(object platformView)
        {
            VirtualView.GestureRecognizers.Remove(shutter);
            base.DisconnectHandler(platformView);
        }

        // The shutter: a touch on the preview runs the view's CameraClick.
        readonly TapGestureRecognizer shutter;

        public Task<CameraResult> StartCameraAsync(Size resolution) => Task.FromResult(CameraResult.Success);

        public Task<CameraResult> StopCameraAsync() => Task.FromResult(CameraResult.Success);

        public void CameraSizeChanged()
        {
        }

        /// <summary>
        /// A plain photo of the requested resolution (640x480 when none was asked for).
        /// </summary>
        public Task<Stream> TakePhotoAsync(ImageFormat imageFormat)
        {
            var size = VirtualView.PhotosResolution.Width > 0 && VirtualView.PhotosResolution.Height > 0 ? VirtualView.PhotosResolution : PhotoSize;

            using var bitmap = new SKBitmap((int)size.Width, (int)size.Height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(new SKColor(0x65, 0xAC, 0x1E));
                using var paint = new SKPaint { Color = SKColors.White };
                canvas.DrawCircle(bitmap.Width / 2f, bitmap.Height / 2f, bitmap.Height / 4f, paint);
            }

            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(imageFormat == ImageFormat.PNG ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
            Stream stream = new MemoryStream(data.ToArray());
            return Task.FromResult(stream);
        }
    }
}
