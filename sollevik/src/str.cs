/*
 * Null-or-whitespace test that UxField uses to filter choices.
 */
using System;
using System.Linq.Expressions;

namespace sollevik
{
    public static class str
    {
        public static bool IsNullOrWhiteSpace(string s)
        {
            if (s == null) { return true; }
            // An empty string skips the loop and counts as blank.
            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsWhiteSpace(s, i))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
