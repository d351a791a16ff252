namespace sollevik.PricingLogic
{
    /// <summary>
    /// A permit that yields a given amount of a given spirit type.
    /// </summary>
    public interface IPermit
    {
        /// <summary>
        /// Gets the permit's Nid.
        /// </summary>
        /// <value>The permit's Nid.</value>
        int PermitNid { get; }

        /// <summary>
        /// Gets the permit's RecKey.
        /// </summary>
        /// <value>The permit's RecKey.</value>
        string RecKey { get; }

        /// <summary>
        /// Gets the permit's RecName.
        /// </summary>
        /// <value>The permit's RecName.</value>
        string RecName { get; }

        /// <summary>
        /// Gets the items that are able to use the permit.
        /// </summary>
        /// <value>The item set for the permit.</value>
        RecNidSet ItemNids { get; }
    }
}
