namespace sollevik
{
    /// <summary>
    /// A record identified by its RecNid.
    /// </summary>
    public interface IRecNid
    {
        int RecNid { get; }
    }

    /// <summary>
    /// A value that gives its own form for an Excel cell.
    /// </summary>
    public interface IExcelAutoFormat
    {
        object GetExcelAutoFormattedValue();
    }
}
