using Android.Util;
using Size = Android.Util.Size;
using Java.Lang;
using Java.Util;

namespace MiroLix.Camera2
{
    /// <summary>
    /// Compares two <see cref="Android.Util.Size"/> based on their areas.
    /// </summary>
    public class CompareSizesByArea : Java.Lang.Object, IComparator
    {
        #region IComparator

        public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
        {
            // We cast here to ensure the multiplications won't overflow
            var lhsSize = (Size)lhs;
            var rhsSize = (Size)rhs;
            // Signum reduces the area difference to -1, 0 or 1. For example, 1920x1080 against
            // 1280x720 gives 2073600 - 921600, which is positive, so the result is 1.
            return Long.Signum((long)lhsSize.Width * lhsSize.Height -
                 (long)rhsSize.Width * rhsSize.Height);
        }

        #endregion
    }
}
