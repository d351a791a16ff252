/*
 * Declares the two kinds an order request can take.
 */
namespace sollevik.enums
{
    public enum eOrderRequestType
    {
        /// <summary>
        /// Values are implicit, so Standard is 0 and HotShot 1.
        /// </summary>
        Standard,
        HotShot,
    }
}
