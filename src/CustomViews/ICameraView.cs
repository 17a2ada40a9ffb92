/*
 * Lets code read and set a camera view's flash mode.
 */
namespace MiroLix.CustomViews
{
	public interface ICameraView
	{
		FlashMode FlashMode { get; set; }
	}
}
