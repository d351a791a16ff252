namespace sollevik.PricingLogic
{
    public enum ePaymentProcessing
    {
        /// <summary>
        /// Values are implicit from 0 in declared order. The Send, Receive and combined forms are
        /// separate members.
        /// </summary>
        Manual,
        Nacha,
        Fintech,
        UffSend,
        UffReceive,
        Uff,
        X12Send,
        X12Receive,
        X12,
        Coke,
        CreditCardOnFile,
        iControl,
        AB_BofA,
        AB,
        CokeFintech
    }
}
