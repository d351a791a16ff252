/*
 * Represents a customer request made of item lines and converts it to and from a compact token
 * blob, one request per text line. The string constructor walks TokenBlob fields keyed by the
 * single-character eToken codes and assembles lines as it goes. ToBlob writes the fields back in
 * the order that constructor needs, and ParseSectionBlob splits a multi-request section into
 * Request objects. Fields are readonly once built, though Lines is an ordinary collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.enums;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class Request
    {
        /// <summary>
        /// Lowercase codes tag request-level fields and uppercase codes tag line-level fields. The
        /// codes are the characters written into the blob, so changing one breaks reading blobs
        /// already written.
        /// </summary>
        enum eToken
        {
            RequestNid = 'a', 
            CusNid = 'b', 
            RequestNote = 'c', 
            RequestedByEmpNid = 'd',
            TimeRequested = 'e', 
            ReferenceNumber = 'f',
            RequestSource = 'g',
            RequestType = 'h',

            // Correspond to RequestLine fields
            RequestLineNid = 'A', 
            ItemNid = 'B', 
            Qty = 'C', 
            Status = 'D',
            FulfillingOrderNumber = 'E', 
            TimeProcessed = 'F', 
            ProcessedByEmpNid = 'G', 
        }

        public readonly Int32 RequestNid;
        public readonly Int32 CusNid;
        public readonly eOrderRequestType RequestType; 
        public readonly String RequestNote;
        public readonly Int32? RequestedByEmpNid;
        public readonly DateTime TimeRequested;
        public readonly String ReferenceNumber;
        public readonly eOrderRequestSource RequestSource;

        public readonly ICollection<RequestLine> Lines;  // Must be non-null, may be empty collection

        public Request(String blob)
        {
            Lines = new List<RequestLine>();
            // Defaults to Standard when the blob carries no RequestType token; RequestedByEmpNid
            // likewise stays null when its token is absent.
            RequestType = eOrderRequestType.Standard; 

            // ItemNid and Qty are buffered here and only turned into a line when the
            // RequestLineNid token arrives, so they must come before it. The values carry over, so
            // a line missing them reuses the previous line's values.
            Int32 itemNid = 0;
            Int32 qty = 0;

            foreach (TokenBlob.Field token in TokenBlob.Tokens(blob))
            {
                switch ((eToken)token.Token)
                {
                    case eToken.RequestNid:
                        this.RequestNid = token.IntValue;
                        break;
                    case eToken.CusNid:
                        this.CusNid = token.IntValue;
                        break;
                    case eToken.RequestNote:
                        this.RequestNote = token.StringValue;
                        break;
                    case eToken.RequestedByEmpNid:
                        this.RequestedByEmpNid = token.IntValue;
                        break;
                    case eToken.TimeRequested:
                        this.TimeRequested = token.DateTimeValue;
                        break;
                    case eToken.ReferenceNumber:
                        this.ReferenceNumber = token.StringValue;
                        break;
                    case eToken.RequestSource:
                        this.RequestSource = (eOrderRequestSource)token.IntValue;
                        break;
                    case eToken.ItemNid:
                        itemNid = token.IntValue;
                        break;
                    case eToken.Qty:
                        qty = token.IntValue;
                        break;
                    case eToken.RequestType:
                        this.RequestType = (eOrderRequestType)token.IntValue;
                        break;

                    case eToken.RequestLineNid:
                        // Status and the processing tokens fall to the default case, so parsed
                        // lines are always Pending with no fulfilling order, processor or
                        // processing time.
                        Lines.Add(new RequestLine(token.IntValue, itemNid, qty, null, null, eOrderRequestStatus.Pending, null));
                        break;

                    default:
                        break;
                }
            }
        }

        public Request(Int32 requestNid, Int32 cusNid, String requestNote, Int32? requestedByEmpNid, DateTime timeRequested, String referenceNumber, eOrderRequestSource source, ICollection<RequestLine> lines, eOrderRequestType requestType)
        {
            this.RequestNid = requestNid;
            this.CusNid = cusNid;
            this.RequestNote = requestNote;
            this.RequestedByEmpNid = requestedByEmpNid;
            this.TimeRequested = timeRequested;
            this.ReferenceNumber = referenceNumber;
            this.RequestSource = source;
            // Lines is kept as the caller's collection, so later changes to it show up in ToBlob
            // output.
            this.Lines = lines;
            this.RequestType = requestType;
        }

        public static List<Request> ParseSectionBlob(String sectionBlob)
        {
            // Each newline-separated line is one request; empty lines, such as one after a
            // trailing newline, are skipped.
            var x = sectionBlob.Split(new Char[] { '\n' });

            return x.Where(x2 => !String.IsNullOrEmpty(x2)).Select(x2 => new Request(x2)).ToList();
        }


        public String ToBlob()
        {
            TokenBlob tb = new TokenBlob();
            
            tb.AddInt((Char)eToken.RequestNid, RequestNid);
            tb.AddInt((Char)eToken.CusNid, CusNid);
            tb.AddString((Char)eToken.RequestNote, RequestNote);
            tb.AddString((Char)eToken.ReferenceNumber, ReferenceNumber);
            tb.AddDateTime((Char)eToken.TimeRequested, TimeRequested);
            // Written only when set, matching the constructor leaving it null when the token is
            // missing.
            if (RequestedByEmpNid != null)
                tb.AddInt((Char)eToken.RequestedByEmpNid, (Int32)RequestedByEmpNid);
            tb.AddInt((Char)eToken.RequestSource, (Int32)RequestSource);
            tb.AddInt((Char)eToken.RequestType, (Int32)RequestType);

            foreach (RequestLine rl in Lines)
            {
                // ItemNid and Qty are written before RequestLineNid because the string constructor
                // builds a line when it reads that token.
                tb.AddInt((Char)eToken.ItemNid, rl.ItemNid);
                tb.AddInt((Char)eToken.Qty, rl.Qty);

                tb.AddInt((Char)eToken.RequestLineNid, rl.RequestLineNid);
                tb.AddInt((Char)eToken.Status, (Int32)rl.Status);

                // The three processing fields must be all null or all set; any mix throws, so a
                // line with only TimeProcessed cannot be serialized.
                if ((rl.FulfillingOrderNumber == null && rl.TimeProcessed == null && rl.ProcessedByEmpNid == null)
                    ||
                    (rl.FulfillingOrderNumber != null && rl.TimeProcessed != null && rl.ProcessedByEmpNid != null)
                    )
                {
                    if (rl.FulfillingOrderNumber != null)
                        tb.AddInt((Char)eToken.FulfillingOrderNumber, (Int32)rl.FulfillingOrderNumber);

                    if (rl.TimeProcessed != null)
                        tb.AddDateTime((Char)eToken.TimeProcessed, (DateTime)rl.TimeProcessed);

                    if (rl.ProcessedByEmpNid != null)
                        tb.AddInt((Char)eToken.ProcessedByEmpNid, (Int32)rl.ProcessedByEmpNid);
                }
                else
                    throw new Exception("If supplying FirstOrderNumberThatFulfilledRequestline, TimeProcessed, or ProcessedByEmpNid, then all of these fields are required.");
            }

            return tb.ToString();
        }
    }
}
