/*
 * Declares the bindable properties behind the camera view's CLR properties in the partial class.
 * Each Create call fixes the value type, the default and the binding direction. The Camera and
 * AutoStartPreview registrations attach change callbacks: one re-announces the zoom limits, the
 * other starts or stops the camera. Self and SnapShotStream use OneWayToSource, so the view pushes
 * these values out to its binding source instead of reading them.
 */
using System.IO;

using System.Collections.ObjectModel;

namespace MiroLix.CustomViews
{
    public partial class CameraPreview : View, ICameraView
    {
        /// <summary>
        /// OneWayToSource: when a handler attaches, the view assigns itself to Self, which passes a
        /// reference to this control to the bound source.
        /// </summary>
        public static readonly BindableProperty SelfProperty =
            BindableProperty.Create(propertyName: nameof(Self), returnType: typeof(CameraPreview), declaringType: typeof(CameraPreview), defaultValue: default(CameraPreview), defaultBindingMode: BindingMode.OneWayToSource);

        /// <summary>
        /// Stays at 0 until RefreshDevices copies the Cameras count into it.
        /// </summary>
        public static readonly BindableProperty NumCamerasDetectedProperty =
         BindableProperty.Create(propertyName: nameof(NumCamerasDetected), returnType: typeof(int), declaringType: typeof(CameraPreview), defaultValue: default(int), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// When Camera changes to a non-null CameraInfo, CameraChanged raises change notifications
        /// for MinZoomFactor and MaxZoomFactor.
        /// </summary>
        public static readonly BindableProperty CameraProperty =
           BindableProperty.Create(propertyName: nameof(Camera), returnType: typeof(CameraInfo), declaringType: typeof(CameraPreview),
               defaultValue: default(CameraInfo), defaultBindingMode: BindingMode.OneWay, propertyChanged: CameraChanged);

        public static readonly BindableProperty CamerasProperty =
               BindableProperty.Create(propertyName: nameof(Cameras), returnType: typeof(ObservableCollection<CameraInfo>), declaringType: typeof(CameraPreview),
                   defaultValue: new ObservableCollection<CameraInfo>(), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// A change runs AutoStartPreviewChanged: true calls StartCameraAsync and false calls
        /// StopCameraAsync.
        /// </summary>
        public static readonly BindableProperty AutoStartPreviewProperty =
                 BindableProperty.Create(propertyName: nameof(AutoStartPreview), returnType: typeof(bool), declaringType: typeof(CameraPreview),
                     defaultValue: default(bool), defaultBindingMode: BindingMode.OneWay, propertyChanged: AutoStartPreviewChanged);

        /// <summary>
        /// The default of 1 matches what MinZoomFactor and MaxZoomFactor return when no camera is
        /// selected.
        /// </summary>
        public static readonly BindableProperty ZoomFactorProperty =
                 BindableProperty.Create(propertyName: nameof(ZoomFactor), returnType: typeof(float), declaringType: typeof(CameraPreview),
                     defaultValue: 1f, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty AutoSnapShotAsImageSourceProperty =
                 BindableProperty.Create(propertyName: nameof(AutoSnapShotAsImageSource), returnType: typeof(bool), declaringType: typeof(CameraPreview),
                     defaultValue: default(bool), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource, paired with an internal setter: only code in this assembly assigns the
        /// stream, and the binding forwards it to the source.
        /// </summary>
        public static readonly BindableProperty SnapShotStreamProperty =
                BindableProperty.Create(propertyName: nameof(SnapShotStream), returnType: typeof(Stream), declaringType: typeof(CameraPreview),
                    defaultValue: default(Stream), defaultBindingMode: BindingMode.OneWayToSource);

        public static readonly BindableProperty MirroredImageProperty =
                   BindableProperty.Create(propertyName: nameof(MirroredImage), returnType: typeof(bool), declaringType: typeof(CameraPreview),
                       defaultValue: default(bool), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TorchEnabledProperty =
                 BindableProperty.Create(propertyName: nameof(TorchEnabled), returnType: typeof(bool), declaringType: typeof(CameraPreview),
                     defaultValue: default(bool), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Flash starts as FlashMode.Disabled.
        /// </summary>
        public static readonly BindableProperty FlashModeProperty =
                BindableProperty.Create(propertyName: nameof(FlashMode), returnType: typeof(FlashMode), declaringType: typeof(CameraPreview),
                    defaultValue: FlashMode.Disabled, defaultBindingMode: BindingMode.OneWay);

    }
}
