/*
 * Platform help for gallery images: checking gallery access, opening app settings, locating and
 * checking files, reading orientation and rotation, and producing resized image bytes.
 */
using MiroLix.Models.CheckFile;

namespace MiroLix.Interfaces;

public interface ICustomPlatformService
{
    Task<bool> HasGalleryFullAccess();
    void OpenSystemAppSettings();
    string TryGetFilePathFromGallery(string currentFilePath);
    CheckFileExistModel CheckFileExist(string currentFilePath);
    int GetImagePhotoOrientation(string imagePath);
    int GetSampleImagePhotoRotationToApply(string imagePath);
	byte[] GetResizedImageBytes(byte[] imageBytes, int rotation = 0);
	byte[] GetResizedImageBytesFromImageGallery(string imagePath);
}
