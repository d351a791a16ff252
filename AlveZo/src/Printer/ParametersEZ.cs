/*
 * Specializes the shared Parameters base with its own font and multiplier arguments and adds
 * rotation and alignment settings. It passes 5 to SetFontName, and 1 and 255 to the multiplier
 * setters, where ParametersLP passes 1, and 1 and 2.
 */
using System;

namespace AlveZo.Printer
{
    public class ParametersEZ : Parameters
    {
        #region .: Public Types :.

        /// <summary>
        /// Each value equals its angle in degrees, so a cast to int gives 0, 90, 180 or 270.
        /// </summary>
        public enum Rotation
        {
            Rotate_0 = 0,
            Rotate_90 = 90,
            Rotate_180 = 180,
            Rotate_270 = 270,
        }
        public enum Alignment
        {
            Left = 0,
            Center = 1,
            Right = 2,
        }

        #endregion

        #region .: Fields :.

        /// <summary>
        /// Both fields start at their zero values, Rotate_0 and Left, until set.
        /// </summary>
        private Rotation m_Rotation;
        private Alignment m_Alignment;

        #endregion

        #region .: Properties :.
        public override String Font
        {
            get
            {
                return m_FontName;
            }
            set
            {
                SetFontName(value, 5);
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
                SetHorizontalMultiplier(value, 1, 255);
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
                SetVerticalMultiplier(value, 1, 255);
            }
        }
        public Rotation Rotate
        {
            get
            {
                return m_Rotation;
            }
            set
            {
                // No check is made, so an int cast to Rotation outside the four named angles is
                // stored as is; Align behaves the same way.
                m_Rotation = value;
            }
        }
        public Alignment Align
        {
            get
            {
                return m_Alignment;
            }
            set
            {
                m_Alignment = value;
            }
        }
        #endregion
    }
}
