namespace sollevik
{
    /// <summary>
    /// An item that copies a newer version of itself into place (BindingListExtensions.UpdateWith).
    /// </summary>
    /// <returns>True if anything changed</returns>
    public interface IUpdatable<T>
    {
        bool UpdateWith(T other);
    }

    /// <summary>
    /// An item matched by ID rather than by equality when deltas are computed (DeltaSet.GetAddedExistingDeleted).
    /// </summary>
    public interface IIdentifiable
    {
        object ID { get; }
    }
}
