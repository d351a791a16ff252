namespace sollevik.PricingLogic
{
    /// <summary>
    /// State in which a pick, delivery or presell can be in
    /// </summary>
    public enum WaitingForWhat : byte
    {
        /// <summary>
        /// We are waiting for checker to unlock with their passport
        /// </summary>
        WaitingForAuthentication = 65,

        /// <summary>
        /// We are waiting for checker to double check pull
        /// </summary>
        WaitingForVerification = 86,

        /// <summary>
        /// We are waiting for the driver/merchandiser to pick
        /// </summary>
        WaitingForPickList = 80,

        /// <summary>
        /// We are waiting for dock to stage
        /// </summary>
        WaitingToBeStaged = 83,

        /// <summary>
        /// We are waiting for driver to run the manifest
        /// </summary>
        WaitingForDeliveryDocument = 68,

        /// <summary>
        /// We are waiting for driver/merchandiser to load
        /// </summary>
        WaitingToBeLoaded = 76,

        /// <summary>
        /// We are waiting for driver/merchandiser to deliver
        /// </summary>
        WaitingForDeliveryConfirmation = 67,

        /// <summary>
        /// We are waiting for office to invoice the orders
        /// </summary>
        WaitingForFollowupInvoice = 70,

        /// <summary>
        /// We are waiting for additional work such as cases need to be broken, additional warehouse location needed, off premise or tavern
        /// </summary>
        WaitingForFurtherProcessing = 88,

        /// <summary>
        /// We are waiting for office to finish working the delivery
        /// </summary>
        Finished = 32
    }
}
