namespace MiroLix.CustomViews
{
    /// <summary>
    /// One camera of the device, as CameraViewHandler lists it in CameraPreview.Cameras.
    /// </summary>
    public class CameraInfo
    {
        public float MinZoomFactor { get; internal set; }
        public float MaxZoomFactor { get; internal set; }
        public List<Size> AvailableResolutions { get; internal set; }
    }
}
