using System;
using System.Xml.Linq;

namespace sollevik
{
    /// <summary>
    /// Stores attachment types in a legacy form where RawExcel is written as Excel plus a separate
    /// raw flag. Load reverses this, so RawExcel round-trips as format Excel with raw true.
    /// </summary>
    public static class EmailAttachmentTypeExtensions
    {
        static string[,] PresetSaveLoadSettings;
        enum StringUses
        {
            FormatName = 0, IsRawName = 1, Count = 2
        }

        /// <summary>
        /// Both Excel variants share an extension, chosen by useExtendedExcel. Any other type gets
        /// the caller's default.
        /// </summary>
        public static string GetFileExtension(this EmailAttachmentType emailAttachmentType, bool useExtendedExcel, string defaultExtension)
        {
            switch (emailAttachmentType)
            {
                case EmailAttachmentType.HTML:
                    return ".html";

                case EmailAttachmentType.Excel:
                case EmailAttachmentType.RawExcel:
                    return useExtendedExcel ? ".xlsx" : ".xls";

                case EmailAttachmentType.PDF:
                    return ".pdf";

                default:
                    return defaultExtension;
            }
        }

        /// <summary>
        /// Generates a pair of XElements in the current Location
        /// </summary>
        /// <param name="type">An EmailAttachmentType mask.</param>
        /// <param name="formatName">Name of the XElements which store the format in which the report will be sent.</param>
        /// <param name="isRawName">Name of the XElements which store whether the report will include headers or not.</param>
        public static XElement[] SaveToXElement(this EmailAttachmentType type, string formatName, string isRawName)
        {
            bool isRaw;
            var legacyType = type.ToLegacy(out isRaw);
            return new[] {
                new XElement(formatName, (int)legacyType),
                new XElement(isRawName, isRaw)
            };
        }

        /// <summary>
        /// Generates a pair of XElements in the current Location, with names depending on the specified usecase.
        /// </summary>
        /// <param name="type">An EmailAttachmentType mask.</param>
        /// <param name="useCase">Determines the names of the XElements.</param>
        public static XElement[] SaveToXElement(this EmailAttachmentType type, EmailAttachmentUseCase useCase)
        {
            // Element names come from a 2x2 table indexed by the use case's numeric value, so only
            // use cases 0 and 1 resolve.
            var format = PresetSaveLoadSettings[(int)useCase, (int)StringUses.FormatName];
            var israw = PresetSaveLoadSettings[(int)useCase, (int)StringUses.IsRawName];
            return type.SaveToXElement(format, israw);
        }

        /// <summary>
        /// Resolves an EmailAttachmentType mask from an XElement.
        /// </summary>
        /// <param name="emailElement">An XElement which contains a pair of XElements which represent the Email Attachment Type.</param>
        /// <param name="formatName">Name of the XElement which stores the format in which the report will be sent.</param>
        /// <param name="isRawName">Name of the XElement which stores whether the report will include headers or not.</param>
        /// <returns>An EmailAttachmentType mask.</returns>

        public static EmailAttachmentType LoadFromXElement(XElement emailElement, string formatName, string isRawName)
        {
            // A missing or empty format element falls back to Excel. The value is parsed as a
            // double and truncated, so "2.0" reads as 2.
            var safeLoadFormat = emailElement.Element(formatName) == null ? string.Empty : emailElement.Element(formatName).Value;
            var convertedFormat = string.IsNullOrEmpty(safeLoadFormat)
                ? (int)EmailAttachmentType.Excel
                : (int)double.Parse(safeLoadFormat);

            // A missing raw element counts as true, so an old record with only an Excel format
            // loads as RawExcel. A present but non-boolean value makes bool.Parse throw.
            var emailIsRaw = (emailElement.Element(isRawName) == null) || bool.Parse(emailElement.Element(isRawName).Value);

            return ((EmailAttachmentType)convertedFormat).FromLegacy(emailIsRaw);
        }

        /// <summary>
        /// Resolves an EmailAttachmentType mask from an XElement using predefined names depending on the specified usecase.
        /// </summary>
        /// <param name="emailElement">An XElement which contains a pair of XElements which represent the Email Attachment Type.</param>
        /// <param name="useCase">Determines the names of the XElements.</param>
        /// <returns>An EmailAttachmentType mask.</returns>
        public static EmailAttachmentType LoadFromXElement(XElement emailElement, EmailAttachmentUseCase useCase)
        {
            var format = PresetSaveLoadSettings[(int)useCase, (int)StringUses.FormatName];
            var israw = PresetSaveLoadSettings[(int)useCase, (int)StringUses.IsRawName];
            return LoadFromXElement(emailElement, format, israw);
        }

        /// <summary>
        /// The raw flag only matters when the Excel bit is set, and then Excel is swapped for
        /// RawExcel. Other bits pass through unchanged.
        /// </summary>
        private static EmailAttachmentType FromLegacy(this EmailAttachmentType oldType, bool isRaw)
        {
            return (isRaw && (oldType & EmailAttachmentType.Excel) != 0)
                ? (oldType | EmailAttachmentType.RawExcel) & ~EmailAttachmentType.Excel
                : oldType;
        }

        /// <summary>
        /// Clears RawExcel and sets Excel in its place, reporting raw through isRaw. Types without
        /// RawExcel are returned as they are.
        /// </summary>
        private static EmailAttachmentType ToLegacy(this EmailAttachmentType newType, out bool isRaw)
        {
            if ((newType & EmailAttachmentType.RawExcel) != 0)
            {
                isRaw = true;
                return (newType & ~EmailAttachmentType.RawExcel) | EmailAttachmentType.Excel;
            }
            else
            {
                isRaw = false;
                return newType;
            }
        }

        static EmailAttachmentTypeExtensions()
        {
            // The names stored here are the XML element names read and written for each use case.
            // Changing one stops existing saved data from loading under that name.
            PresetSaveLoadSettings = new string[2, 2];

            PresetSaveLoadSettings[(int)EmailAttachmentUseCase.SendingEmails, (int)StringUses.FormatName] = "Format";
            PresetSaveLoadSettings[(int)EmailAttachmentUseCase.SendingEmails, (int)StringUses.IsRawName] = "SendRawExcel";

            PresetSaveLoadSettings[(int)EmailAttachmentUseCase.SavingToFile, (int)StringUses.FormatName] = "SaveFormat";
            PresetSaveLoadSettings[(int)EmailAttachmentUseCase.SavingToFile, (int)StringUses.IsRawName] = "SaveRawExcel";
        }
    }
}
