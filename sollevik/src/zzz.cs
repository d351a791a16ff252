using System;
namespace sollevik
{
    /// <summary>
    /// Mono Exception Hack
    /// </summary>
    public static class zzz
    {
        /// <summary>
        /// GC monitor flag. This always returns false.
        /// </summary>
        public static bool GK { get { return false; } }
    }

}
