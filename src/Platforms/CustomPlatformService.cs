/*
 * Android helpers for image handling and gallery access. They read EXIF orientation, rotate images
 * and recompress them as low-quality JPEG. The gallery and file-access queries return fixed
 * answers without querying the device. GetResizedImageBytesFromImageGallery reads a file, turns
 * its EXIF orientation into degrees through GetImagePhotoOrientation, adds 270 and passes the
 * bytes to GetResizedImageBytes. Errors reading EXIF are written to the console and fall back to
 * defaults. Errors in decoding or encoding go to App Center Crashes, and the input bytes come back
 * unchanged.
 */
using Android.Graphics;
using Android.Media;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;
using MiroLix.Interfaces;
using MiroLix.Models.CheckFile;

namespace MiroLix.Platforms
{
    public class CustomPlatformService : ICustomPlatformService
    {
        /// <summary>
        /// Reports access as granted without querying the platform.
        /// </summary>
        public Task<bool> HasGalleryFullAccess()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Has no body on this platform, so calling it opens nothing.
        /// </summary>
        public void OpenSystemAppSettings()
        {
        }

        public string TryGetFilePathFromGallery(string currentFilePath)
        {
            return currentFilePath;
        }

        /// <summary>
        /// Builds the result from the path alone and marks the file accessible without touching
        /// storage.
        /// </summary>
        public CheckFileExistModel CheckFileExist(string currentFilePath)
        {
            return new CheckFileExistModel { OriginFilePath = currentFilePath, CanAccessOriginFile = true };
        }

        public int GetImagePhotoOrientation(string imagePath)
        {
            var orientation = 0;
            try
            {
                // The Orientation tag defaults to 1 (normal) when missing, which falls to the
                // default case and yields 0.
                var imageOrientation = (global::Android.Media.Orientation)new ExifInterface(imagePath).GetAttributeInt("Orientation", 1);

                switch (imageOrientation)
                {
                    case global::Android.Media.Orientation.Rotate90:
                        orientation = 90;
                        break;
                    case global::Android.Media.Orientation.Rotate180:
                        orientation = 180;
                        break;
                    case global::Android.Media.Orientation.Rotate270:
                        orientation = 270;
                        break;

                    default:
                        orientation = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            return orientation;
        }

        private bool ImageHasRotationInfo(string imagePath)
        {
            bool imageHasRotation = false;
            try
            {
                // With a default of 0, a missing tag counts as no rotation info, while any stored
                // value, including 1 (normal), counts as present.
                imageHasRotation = new ExifInterface(imagePath).GetAttributeInt("Orientation", 0) != 0;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            return imageHasRotation;
        }

        public int GetSampleImagePhotoRotationToApply(string imagePath)
        {
            // Starts at 90 and drops to 0 when the image carries an orientation tag, so only
            // untagged images get a 90 degree turn.
            int rotationAngle = 90;
            try
            {
                if (ImageHasRotationInfo(imagePath))
                {
                    rotationAngle = 0;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            return rotationAngle;
        }

        public byte[] GetResizedImageBytes(byte[] imageBytes, int rotation = 0)
        {
            var imageBytesDecode = imageBytes;
            try
            {
                // DecodeByteArray yields null for data it cannot decode, so the later Width or
                // Compress call throws and the catch returns the input bytes.
                var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);

                if (rotation != 0)
                {
                    var matrix = new global::Android.Graphics.Matrix();
                    matrix.PostRotate(rotation);
                    bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
                }

                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    // Quality 10 on the 0 to 100 JPEG scale, so the output is heavily compressed.
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 10, stream);
                    imageBytesDecode = stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return imageBytesDecode;
        }

        public byte[] GetResizedImageBytesFromImageGallery(string imagePath)
        {
            var rotationAngle = GetImagePhotoOrientation(imagePath);

            var imageBytes = System.IO.File.ReadAllBytes(imagePath);
            // Offset by 270: EXIF Rotate90 gives 90 + 270 = 360, a full turn, and an untagged
            // image gives 270. ReadAllBytes above is outside any try, so a missing file throws to
            // the caller.
            var bytes = GetResizedImageBytes(imageBytes, rotationAngle + 270);

            return bytes;
        }

    }

}
