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
        CokeFintech,
        // The ACH formats that PaymentTerms.IsEFT tests for, then the card processing kinds the
        // invoice layouts test for; appended so the numbers above keep their values.
        EnhancedACHSTP,
        NachaACH_CCD,
        NachaACH_CTP,
        NachaACH_PPD,
        NachaACH_CCD_IAT,
        NachaACH_CTP_IAT,
        NachaACH_CCD_Plus,
        NachaACH_CCD_Plus_IAT,
        NachaACH_PPD_Plus,
        EnhancedACHHSD,
        Legacy_ACHSTP_HSD,
        ConvergeCreditCard,
        Mc2Credit,
        VisaAmex,
        eCreditCardInPersonMobile,
        ePayProc_CashCard,
        PaymentProcessing
    }
}
