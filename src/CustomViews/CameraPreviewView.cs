/*
 * Declares shared camera options and outcomes: the output image format, result codes of a camera
 * operation, which camera is in use, and flash behaviour.
 */
namespace MiroLix.CustomViews
{
    public enum ImageFormat
    {
        JPEG,
        PNG
    }

    public enum CameraResult
    {
        Success,
        AccessDenied,
        NoCameraSelected,
        AccessError,
        NoVideoFormatsAvailable,
        NotInitiated,
        NoMicrophoneSelected,
        ResolutionNotAvailable,
    }

    public enum CameraPosition
    {
        Back,
        Front,
        Unknow
    }

    public enum FlashMode
    {
        Auto,
        Enabled,
        Disabled
    }
}
