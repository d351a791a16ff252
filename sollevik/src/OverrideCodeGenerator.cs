using System;

namespace sollevik
{
    public class OverrideCodeGenerator
    {
        /// <summary>
        /// Sets operation value based on override code type.
        /// Calculates DayOfYear-based override value, adds OrderNumber, and returns override code.
        /// </summary>
        /// <param name="OverrideCodeType">Override code type: CODOverride, POAOverride, AR, VoidDelivery</param>
        /// <param name="OrderNumber">Order number</param>
        /// <returns>Security Encryption Code Override as an integer</returns>
        public static int GetOverrideCode(OverrideCodeType OverrideCodeType, int OrderNumber)
        {
            return GetOverrideCode(OverrideCodeType, OrderNumber, true);
        }

        /// <summary>
        /// Sets operation value based on override code type.
        /// Calculates DayOfYear-based override value, adds OrderNumber, and returns override code.
        /// </summary>
        /// <param name="OverrideCodeType">Override code type: CODOverride, POAOverride, AR, VoidDelivery</param>
        /// <param name="OrderNumber">Order number</param>
        /// <param name="newVersion">Determines which version of calculation should be used</param>
        /// <returns>Security Encryption Code Override as an integer</returns>
        public static int GetOverrideCode(OverrideCodeType OverrideCodeType, int OrderNumber, bool newVersion)
        {
            int v_iOperation = 0;

            // Each code type selects a fixed divisor used below. Any other type throws.
            switch (OverrideCodeType)
            {
                case OverrideCodeType.CODOverride: v_iOperation = 31; break;
                case OverrideCodeType.POAOverride: v_iOperation = 29; break;
                case OverrideCodeType.VoidDelivery: v_iOperation = 71; break;
                case OverrideCodeType.AR: v_iOperation = 23; break;
                default: throw new Exception("Unsupported override code type");
            }

            // The result depends on the local date (day of year, month, day of month), so the same
            // order number yields a different code on another day.
            int v_iDayNumber = System.DateTime.Now.DayOfYear;
            int v_iYear = 14 - System.DateTime.Now.Month;
            int v_iDay = 1957 - System.DateTime.Now.Day;
            int v_iOrderNumber = OrderNumber;
            int v_iOrderNumberCountDigits = 0;
            // Despite its name, this loop sums the decimal digits; for example, 123 gives 6. Zero
            // or negative order numbers give 0.
            for (int v_k = v_iOrderNumber; v_k > 0; v_k = v_k / 10)
            {
                v_iOrderNumberCountDigits = v_iOrderNumberCountDigits + (v_k % 10);
            }

            if (newVersion)
            {
                // Adds the digit sum of the order number in base v_iOperation. For 123 in base 31
                // (3*31 + 30), that adds 33, for a total of 39.
                int j = v_iOrderNumber;
                while (j > 0)
                {
                    v_iOrderNumberCountDigits += j % v_iOperation;
                    j /= v_iOperation;
                }
            }

            // In the new version, the digit term is multiplied by the last decimal digit, so an
            // order number ending in 0 contributes nothing. Old version on 1 Jan for 123: 1*13 +
            // 1956 + 6 = 1975.
            int v_iOperationValue = v_iDayNumber * v_iYear + v_iDay + (v_iOrderNumberCountDigits * (newVersion ? v_iOrderNumber % 10 : 1));
            return v_iOperationValue;
        }
    }
}
