namespace MobilePrinting
{
    public static partial class Spooler
    {
        /// <summary>
        /// Base of the thermal invoice layouts that filter their lines by the special item and CRV container numbers.
        /// </summary>
        private abstract class ThermalInvoice
        {
            /// <summary>
            /// Item numbers that stand for something other than an item. The handheld's download holds no CRV
            /// credit/debit item, so its number is one no item has.
            /// </summary>
            protected enum ItemNid
            {
                CrvCreditDebit = -1
            }

            /// <summary>
            /// CRV container type numbers; 0 is an item with no CRV container type.
            /// </summary>
            protected enum CrvContainerType
            {
                NoCrv = 0
            }
        }
    }
}
