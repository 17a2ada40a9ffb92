/*
 * Chooses a color for a speech status and lets the converter parameter dim it by putting an alpha
 * byte in front of the hex code.
 */
using MiroLix.Models.Speech.Enum;
using System.Globalization;

namespace MiroLix.Converters
{
    public class SpeechStatusTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = Color.FromArgb("#E1E1E1");

            var alpha = "ff";
            // Parameter "3" gives alpha 54 (about a third opaque) and "2" gives a8 (about two
            // thirds). Any other number or text keeps ff. For example, Listening with "2" yields
            // #a88bf184 in ARGB order.
            if (parameter is string ps && int.TryParse(ps, out var opacity))
            {
                alpha = opacity == 3
                    ? "54"
                    : opacity == 2
                        ? "a8"
                        : "ff";
            }


            if (value is SpeechStatusTypeEnum type)
            {
                // An unlisted member returns #E1E1E1 without the alpha prefix, so the parameter
                // has no effect there.
                color = type switch
                {
                    SpeechStatusTypeEnum.NotDefined => Color.FromArgb($"#{alpha}ff7575"),
                    SpeechStatusTypeEnum.Waiting => Color.FromArgb($"#{alpha}dcdcdc"),
                    SpeechStatusTypeEnum.Listening => Color.FromArgb($"#{alpha}8bf184"),
                    _ => Color.FromArgb("#E1E1E1"),
                };
            }
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
