/*
 * Declares a fixed set of field identifiers as a single enum, with the members listed in ordinal
 * ASCII order of their names.
 */
namespace DEXLib
{
    /// <summary>
    /// No explicit values are given, so each member takes its zero-based position: CASH_IN is 0 and
    /// COLUMN is 2.
    /// </summary>
    public enum eVendDexFieldName
    {
        CASH_IN,
        CHANGER_SERIAL_NBR,
        COLUMN,
        CUMSALES,
        CUMVENDS,
        CUM_BILLS_TO_STACKER,
        CUM_BOX_CASH,
        CUM_CASH_IN,
        CUM_CASH_OUT,
        CUM_PAYMENT_VALUE,
        CUM_PAYMENT_VENDS,
        CUM_TUBE_CASH,
        CUM_VENDED_CASH,
        CUM_VEND_COUNT,
        CURRENT_TIME_TICK,
        EVENT_DATE,
        EVENT_ID,
        EVENT_TIME,
        FILE_TYPE_ID,
        INTERROGATIONS,
        INTERVALSALES,
        INTERVALVENDS,
        /// <summary>
        /// INT_ entries sort after the INTERVAL ones because '_' comes after the letters in ASCII.
        /// </summary>
        INT_BILLS_TO_STACKER,
        INT_BOX_CASH,
        INT_CASH_IN,
        INT_CASH_OUT,
        INT_PAYMENT_VALUE,
        INT_PAYMENT_VENDS,
        INT_TUBE_CASH,
        INT_VENDED_CASH,
        INT_VEND_COUNT,
        LOCATION_NBR,
        MACHINE_SERIAL_NBR,
        MET_COLUMN,
        MET_CUMVENDS,
        POWER_CYCLES,
        PREV_READ_DATE,
        PREV_READ_TIME,
        PRICE,
        PROBE_SERIAL_NBR,
        PROBING_DATE,
        PROBING_TIME,
        PRODUCT_DESCRIPTION,
        QUANTITY,
        /// <summary>
        /// This is the last of 45 members, so its value is 44. Inserting or removing a member
        /// earlier in the list renumbers every member after it.
        /// </summary>
        TIME_TICK_SNAPSHOT
    }
}
