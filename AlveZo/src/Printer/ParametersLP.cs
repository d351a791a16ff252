/*
 * Specializes Parameters with no extra settings. Its getters read the inherited fields, and its
 * setters pass 1 to SetFontName and 1 and 2 to the multiplier setters.
 */
using System;

namespace AlveZo.Printer
{
    public class ParametersLP : Parameters
    {
        #region .: Properties :.
        public override String Font
        {
            get
            {
                return m_FontName;
            }
            set
            {
                SetFontName(value, 1);
            }
        }
        public override int HorizontalMultiplier
        {
            get
            {
                return m_HorizontalMultiplier;
            }
            set
            {
                // ParametersEZ passes 1 and 255 here; the vertical setter below uses the same pair
                // as this one.
                SetHorizontalMultiplier(value, 1, 2);
            }
        }
        public override int VerticalMultiplier
        {
            get
            {
                return m_VerticalMultiplier;
            }
            set
            {
                SetVerticalMultiplier(value, 1, 2);
            }
        }
        #endregion
    }
}
