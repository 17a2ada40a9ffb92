/*
 * Returns true when a path string cannot be used as a file: it is null, empty, missing, or fails
 * to read. Access is proven by reading the whole file. A successful read sets the result to false,
 * while any exception is written to the console and leaves it true.
 */
using System.Globalization;

namespace MiroLix.Converters
{
    public class LocalFilePathToCantAccessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cantAccess = true;
            if (value is string localFilePath && !string.IsNullOrEmpty(localFilePath))
            {
                try
                {
                    if (File.Exists(localFilePath))
                    {
                        // The bytes are never used; the read only proves the file opens, and it
                        // loads the entire file to do so.
                        var data = File.ReadAllBytes(localFilePath);
                        cantAccess = false;
                    }
                        
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }
            return cantAccess;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
