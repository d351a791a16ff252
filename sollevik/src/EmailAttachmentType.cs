using System;

namespace sollevik
{
    /// <summary>
    /// Formats a report can be attached in; a mask, so RawExcel can stand in for Excel
    /// (EmailAttachmentTypeExtensions).
    /// </summary>
    [Flags]
    public enum EmailAttachmentType
    {
        None = 0,
        HTML = 1,
        Excel = 2,
        PDF = 4,
        RawExcel = 8,
    }

    /// <summary>
    /// Which pair of XML element names the attachment type is saved under; also the row of
    /// EmailAttachmentTypeExtensions' name table.
    /// </summary>
    public enum EmailAttachmentUseCase
    {
        SendingEmails = 0,
        SavingToFile = 1,
    }
}
