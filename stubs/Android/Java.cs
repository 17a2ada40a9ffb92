// Stands in for the Android host's Java bindings (Java.Lang, Java.Util, Java.IO in Mono.Android):
// only the members the app calls.
using System.Globalization;

namespace Java.Lang
{
    public class Object
    {
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public static class Long
    {
        public static int Signum(long i) => System.Math.Sign(i);
    }
}

namespace Java.Util
{
    public interface IComparator
    {
        int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs);
    }

    public class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;

        Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        // The JVM falls back to en-US when the system gives no locale; so does this host.
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public static Locale ForLanguageTag(string languageTag) => new Locale(new CultureInfo(languageTag));

        public string Language => culture.TwoLetterISOLanguageName;

        public override string ToString() => culture.Name.Replace('-', '_');
    }
}

namespace Java.Util.Concurrent
{
    // Imported by the app (EditAssessmentViewModel.PropertiesAndFilterOrder.cs) without using any of its types.
    internal static class Placeholder
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}
