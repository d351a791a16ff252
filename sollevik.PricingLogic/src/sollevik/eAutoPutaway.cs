namespace sollevik
{
    /// <summary>
    /// Where a returned item line of a strip-truck transfer is put away without being counted,
    /// from its writeoff reason. Uploaded and downloaded as a byte; NoAuto (0) is the default.
    /// </summary>
    public enum eAutoPutaway : byte
    {
        NoAuto = 0,
        PutawayByDefaultSetting = 1,
        PutawayToBreakage = 2,
        PutawayToCloseToCode = 3,
    }
}
