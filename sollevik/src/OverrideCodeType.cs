namespace sollevik
{
    /// <summary>
    /// The operations a supervisor override code is generated for (OverrideCodeGenerator).
    /// </summary>
    public enum OverrideCodeType
    {
        CODOverride,
        POAOverride,
        AR,
        VoidDelivery,
    }
}
