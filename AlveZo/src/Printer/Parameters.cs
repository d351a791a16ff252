/*
 * Holds text formatting settings for a document. Subclasses implement the font and multiplier
 * properties and enforce their own limits by calling the protected setters, which throw
 * ArgumentException on bad input before storing anything.
 */
using System.Text;
using System;

namespace AlveZo.Printer {
    public abstract class Parameters {
        public abstract string Font { get; set; }
        public bool IsInverse { get { return m_Inverse; } set { m_Inverse = value; } }
        public abstract int HorizontalMultiplier { get; set; }
        public abstract int VerticalMultiplier { get; set; }
        public Encoding TextEncoding { get { return m_TextEncoding; } set { m_TextEncoding = value; } }

        protected void SetFontName(string fontName, int size) {
            // Accepts a name of exactly size characters or the empty string; with size 2, "AB" and
            // "" pass, while "A" and null throw.
            if (fontName == null || (fontName.Length != size && fontName.Length != 0)) {
                throw new ArgumentException(string.Format("Parameter 'fontName' must be either {0} characters in length or the empty string.", size));
            }
            m_FontName = fontName;
        }

        protected void SetHorizontalMultiplier(int multiplier, int lowerBound, int upperBound) {
            // Both bounds are inclusive: with bounds 1 and 4, the value 4 is stored and 5 throws.
            if (multiplier < lowerBound || multiplier > upperBound) {
                throw new ArgumentException(string.Format("Parameter 'multiplier' must be in the range of {0} to {1}, a value of {2} was given.", lowerBound, upperBound, multiplier));
            }
            m_HorizontalMultiplier = multiplier;
        }

        protected void SetVerticalMultiplier(int multiplier, int lowerBound, int upperBound) {
            if (multiplier < lowerBound || multiplier > upperBound) {
                throw new ArgumentException(string.Format("Parameter 'multiplier' must be in the range of {0} to {1}, a value of {2} was given.", lowerBound, upperBound, multiplier));
            }
            m_VerticalMultiplier = multiplier;
        }

        protected string m_FontName = "";
        protected int m_HorizontalMultiplier = 1;
        protected int m_VerticalMultiplier = 1;
        private bool m_Inverse = false;
        /// <summary>
        /// Encoding.Default depends on the runtime and system, so set TextEncoding explicitly where
        /// byte output must match across machines.
        /// </summary>
        private Encoding m_TextEncoding = Encoding.Default;
    }
}
