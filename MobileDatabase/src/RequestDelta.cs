using System;
using sollevik;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    /// <summary>
    /// A change the handheld made to one line of a customer request (RequestNid, RequestLineNid): its new status and, once
    /// processed, the order that fulfills it. Uploaded as "@@b" lines; the tokens are the line
    /// tokens of Request.
    /// </summary>
    public class RequestDelta
    {
        enum eToken
        {
            RequestNid = 'a',
            RequestLineNid = 'A',
            Status = 'D',
            FulfillingOrderNumber = 'E',
            TimeProcessed = 'F',
            ProcessedByEmpNid = 'G',
        }

        public int RequestNid { get; private set; }
        public int RequestLineNid { get; private set; }
        public eOrderRequestStatus Status { get; private set; }
        /// <summary>
        /// Zero when no order fulfills the line.
        /// </summary>
        public int FulfillingOrderNumber { get; private set; }
        public DateTime TimeProcessed { get; private set; }
        public int ProcessedByEmpNid { get; private set; }

        public RequestDelta(int requestNid, int requestLineNid, eOrderRequestStatus status, int fulfillingOrderNumber, DateTime timeProcessed, int processedByEmpNid)
        {
            this.RequestNid = requestNid;
            this.RequestLineNid = requestLineNid;
            this.Status = status;
            this.FulfillingOrderNumber = fulfillingOrderNumber;
            this.TimeProcessed = timeProcessed;
            this.ProcessedByEmpNid = processedByEmpNid;
        }

        /// <summary>
        /// Unknown tags are skipped, as in Request.
        /// </summary>
        public RequestDelta(string blob)
        {
            foreach (TokenBlob.Field token in TokenBlob.Tokens(blob))
            {
                switch ((eToken)token.Token)
                {
                    case eToken.RequestNid: this.RequestNid = token.IntValue; break;
                    case eToken.RequestLineNid: this.RequestLineNid = token.IntValue; break;
                    case eToken.Status: this.Status = (eOrderRequestStatus)token.IntValue; break;
                    case eToken.FulfillingOrderNumber: this.FulfillingOrderNumber = token.IntValue; break;
                    case eToken.TimeProcessed: this.TimeProcessed = token.DateTimeValue; break;
                    case eToken.ProcessedByEmpNid: this.ProcessedByEmpNid = token.IntValue; break;
                }
            }
        }

        public string ToBlob()
        {
            TokenBlob tb = new TokenBlob();
            tb.AddInt((char)eToken.RequestNid, RequestNid);
            tb.AddInt((char)eToken.RequestLineNid, RequestLineNid);
            tb.AddInt((char)eToken.Status, (int)Status);
            tb.AddInt((char)eToken.FulfillingOrderNumber, FulfillingOrderNumber);
            tb.AddDateTime((char)eToken.TimeProcessed, TimeProcessed);
            tb.AddInt((char)eToken.ProcessedByEmpNid, ProcessedByEmpNid);
            return tb.ToString();
        }
    }
}
