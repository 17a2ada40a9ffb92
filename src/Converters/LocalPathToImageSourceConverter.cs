/*
 * Turns a local file path into an ImageSource built from the file's bytes, which are read into
 * memory once. For a null, empty or missing path, an empty file, or a read failure (logged to the
 * console), it returns the input value unchanged rather than an image.
 */
using System.Globalization;

namespace MiroLix.Converters
{
    public class LocalPathToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string localFilePath && !string.IsNullOrEmpty(localFilePath))
            {
                try
                {
                    if (File.Exists(localFilePath))
                    {
                        var imageData = File.ReadAllBytes(localFilePath);
                        if (imageData != null && imageData.Any())
                        {
                            // The factory wraps the same byte array in a new MemoryStream on each
                            // call, so the image source can reopen the data without touching the
                            // file again.
                            return ImageSource.FromStream(() => new MemoryStream(imageData));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
