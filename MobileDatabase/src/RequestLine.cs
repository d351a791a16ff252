/*
 * Holds one immutable line of a request: item, quantity, status and optional processing details.
 * Request.ToBlob accepts the three nullable processing fields only when all are null or all are
 * set. Request's blob constructor always creates them null, with Pending status.
 */
using System;
using sollevik;

namespace MobileDatabase
{
    public class RequestLine
    {
        public readonly Int32 RequestLineNid;
        public readonly Int32 ItemNid;
        public readonly Int32 Qty;
           
        public readonly Int32? FulfillingOrderNumber;
        public readonly Int32? ProcessedByEmpNid;
        public readonly eOrderRequestStatus Status;
        public readonly DateTime? TimeProcessed;

        public RequestLine(Int32 requestLineNid, Int32 itemNid, Int32 qty, Int32? fulfillingOrderNumber, Int32? processedByEmpNid, eOrderRequestStatus status, DateTime? timeProcessed)
        {
            RequestLineNid = requestLineNid;
            ItemNid = itemNid;
            Qty = qty;
            FulfillingOrderNumber = fulfillingOrderNumber;
            ProcessedByEmpNid = processedByEmpNid;
            Status = status;
            TimeProcessed = timeProcessed;
        }
    }
}
