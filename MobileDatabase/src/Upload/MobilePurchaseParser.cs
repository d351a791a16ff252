/*
 * Converts a purchase between a Purchase object and a text blob whose fields are each tagged with
 * one eToken character and encoded by TokenBlob. ToBlob writes the purchase-level fields first. It
 * then writes each line's fields, ending every line with its ItemNid field. FromBlob reads the
 * fields in sequence: it assigns purchase-level fields directly and holds line fields in local
 * buffers until an ItemNid field arrives and turns them into a PurchaseLine. Both sides depend on
 * that order to agree on where each line ends. GetPurchaseNumber pulls only the ticket number out
 * of a blob without building a Purchase.
 */
using System;

using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
    public static class MobilePurchaseParser
    {
        /// <summary>
        /// Each member's value is the character that tags its field in the blob, and FromBlob casts
        /// a field's token character straight back to this enum. Lowercase letters and several
        /// uppercase ones (PlantNid, OriginalTicketNumber, IsNewTicket, PurchaseIsOnHold) hold
        /// purchase-level fields, and the remaining uppercase letters hold per-line fields. A new
        /// member therefore needs a character not already used here.
        /// </summary>
        public enum eToken
        {
            VoidedDate                  = 'a',
            VoidedByNid                 = 'b',
            VerifiedDate                = 'c',
            VerifiedByNid               = 'd',
            ToWhseNid                   = 'e',
            SupplierInvoiceNum          = 'f',
            SupplierBillDueByDate       = 'g',
            SupplierBillDate            = 'h',
            SupplierBillByNid           = 'i',
            ShipperNid                  = 'j',
            ReceivedDate                = 'k',
            ReceivedByNid               = 'l',
            ReceiveConfirmedDate        = 'm',
            ReceiveConfirmedByNid       = 'n',
            PurchaseCategoryNid         = 'o',
            PONum                       = 'p',
            PlacedWith                  = 'q',
            Note                        = 'r',
            InvoicedDate                = 's',
            InvoicedByNid               = 't',
            ExpectedShipDate            = 'u',
            EnteredDate                 = 'v',
            EnteredByNid                = 'w',
            TicketNumber                = 'x',
            Status                      = 'y',
            FromSupNid                  = 'z',

            OrderedDate                 = 'A',
            ExpectedDate                = 'B',
            DiscountAmt                 = 'C',
            IsVoided                    = 'D',
            ItemNid                     = 'E',
            ItemNameOverride            = 'F',
            QtyForecast                 = 'G',
            QtyOrdered                  = 'H',
            QtyReceived                 = 'I',
            CheckedIn                   = 'J',
            SupItemAlias                = 'K',
            PurchaseIsOnHold            = 'L',
            PlantNid                    = 'P',
            OriginalTicketNumber        = 'T',
            LineItemNid                 = 'Q',
            DateCodes                   = 'X',
            IsNewTicket                 = 'Z',
        }

        /// <summary>
        /// Reads just the ticket number: 'x' is the TicketNumber character. The method returns the
        /// IntValue of the first field the enumeration yields, or 0 when it yields none, so a blob
        /// with several such fields reports only the first.
        /// </summary>
        public static int GetPurchaseNumber(string blob)
        {
            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob, 'x'))
            {
                return field.IntValue;
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds a Purchase from a blob in one pass. Purchase-level fields may appear anywhere,
        /// because they are assigned straight onto the purchase. Line fields only take effect when
        /// a later ItemNid field closes the line, so line fields after the last ItemNid are
        /// discarded. databaseCache decides whether an item is known, and orderCalculatorCache is
        /// handed to the new Purchase.
        /// </summary>
        public static Purchase FromBlob(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache, string blob)
        {
            Purchase purchase = new Purchase(orderCalculatorCache, 0, false);
            
            // Needed for mobile transactions specifically
            string lineItemNameOverride = null;
            // These buffers hold the line currently being read. They start at the values a line
            // gets when its fields are absent, so a line sent with no QtyForecast field ends up
            // with a null forecast rather than a value left over from another line.
            int? lineQtyForecast = null;
            int lineQtyOrdered = 0;
            int lineQtyReceived = 0;
            long lineLineItemNid = 0;
            string lineDateCodes = null;
            bool lineCheckedIn = false;
            string lineSupItemAlias = "";

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                // A character with no matching member reaches no case in the switch, so that field
                // is skipped without error.
                eToken token = (eToken)field.Token;

                switch (token)
                {
                    case eToken.FromSupNid                  : purchase.FromSupNid = field.GetRecNid(); break;

                    case eToken.VoidedDate                  : purchase.VoidedDate = field.DateTimeValue; break;
                    case eToken.VoidedByNid                 : purchase.VoidedByNid = field.GetRecNid(); break;
                    case eToken.VerifiedDate                : purchase.VerifiedDate = field.DateTimeValue; break;
                    case eToken.VerifiedByNid               : purchase.VerifiedByNid = field.GetRecNid(); break;
                    case eToken.ToWhseNid                   : purchase.ToWhseNid = field.GetRecNid(); break;
                    case eToken.SupplierInvoiceNum          : purchase.SupplierInvoiceNum = field.StringValue; break;
                    case eToken.SupplierBillDueByDate       : purchase.SupplierBillDueByDate = field.DateTimeValue; break;
                    case eToken.SupplierBillDate            : purchase.SupplierBillDate = field.DateTimeValue; break;
                    case eToken.SupplierBillByNid           : purchase.SupplierBillByNid = field.GetRecNid(); break;
                    case eToken.ShipperNid                  : purchase.ShipperNid = field.GetRecNid(); break;
                    case eToken.ReceivedDate                : purchase.ReceivedDate = field.DateTimeValue; break;
                    case eToken.ReceivedByNid               : purchase.ReceivedByNid = field.GetRecNid(); break;
                    case eToken.ReceiveConfirmedDate        : purchase.ReceiveConfirmedDate = field.DateTimeValue; break;
                    case eToken.ReceiveConfirmedByNid       : purchase.ReceiveConfirmedByNid = field.GetRecNid(); break;
                    case eToken.PurchaseCategoryNid         : purchase.PurchaseCategoryNid = field.GetRecNid(); break;
                    case eToken.PlantNid                    : purchase.PlantNid = field.GetRecNid(); break;
                    case eToken.PONum                       : purchase.PONum = field.StringValue; break;
                    case eToken.PlacedWith                  : purchase.PlacedWith = field.StringValue; break;
                    case eToken.Note                        : purchase.Note = field.StringValue; break;
                    case eToken.InvoicedDate                : purchase.InvoicedDate = field.DateTimeValue; break;
                    case eToken.InvoicedByNid               : purchase.InvoicedByNid = field.GetRecNid(); break;
                    case eToken.ExpectedShipDate            : purchase.ExpectedShipDate = field.DateTimeValue; break;
                    case eToken.EnteredDate                 : purchase.EnteredDate = field.DateTimeValue; break;
                    case eToken.EnteredByNid                : purchase.EnteredByNid = field.GetRecNid(); break;
                    case eToken.TicketNumber                : purchase.TicketNumber = field.IntValue; break;
                    // Status travels as its integer value and the enum cast does not validate it,
                    // so the numbering of Purchase.eStatus must match on both sides.
                    case eToken.Status                      : purchase.Status = (Purchase.eStatus)field.IntValue; break;
                    case eToken.OrderedDate                 : purchase.OrderedDate = field.DateTimeValue; break;
                    case eToken.ExpectedDate                : purchase.ExpectedDate = field.DateTimeValue; break;
                    case eToken.DiscountAmt                 : purchase.DiscountAmt = field.Decimal4Value; break;
                    case eToken.IsVoided                    : purchase.IsVoided = field.BoolValue; break;
                    case eToken.IsNewTicket                 : purchase.IsNewTicket = field.BoolValue; break;
                    case eToken.OriginalTicketNumber        : purchase.OriginalTicketNumber = field.IntValue; break;

                    // line fields:
                    case eToken.ItemNameOverride            : lineItemNameOverride = field.StringValue; break;
                    case eToken.QtyForecast                 : lineQtyForecast = field.IntValue; break;
                    case eToken.QtyOrdered                  : lineQtyOrdered = field.IntValue; break;
                    case eToken.QtyReceived                 : lineQtyReceived = field.IntValue; break;
                    case eToken.CheckedIn                   : lineCheckedIn = field.BoolValue; break;
                    case eToken.SupItemAlias                : lineSupItemAlias = field.StringValue; break;
                    case eToken.LineItemNid                 : lineLineItemNid = field.LongValue; break;
                    case eToken.DateCodes                   : lineDateCodes = field.StringValue; break;
                    // PurchaseIsOnHold is a purchase-level field even though it sits among the
                    // line cases. A value of 1 sets OnHold, and any other value, such as 0, sets
                    // OK.
                    case eToken.PurchaseIsOnHold            : purchase.HandheldPurchaseStatus = field.IntValue == 1 ? Purchase.ePurchaseStatus.OnHold : Purchase.ePurchaseStatus.OK; break;

                    // Sync the line to the purchase
                    case eToken.ItemNid:
                        // ItemNid is the last field written for each line, so it marks the line's
                        // end and triggers building the line from the buffered values.
                        int syncItemNid = field.GetRecNid();
                        // A line is kept when the item nid is 0 or databaseCache returns info for
                        // it. For a nid the cache does not know, the buffered values are dropped
                        // without adding a line, and the buffers are still cleared below.
                        if (syncItemNid == 0 || databaseCache.GetItemInfo(syncItemNid) != null)
                        {
                            PurchaseLine line    = new PurchaseLine(databaseCache);
                            line.ItemNid         = syncItemNid; // Item must be set first or setting other line properties such as QtyForecast will fail. This is because the TritonNE handheld app does not send QtyPerCase in the upload, so we don't know whether the item is by the case
                            line.ItemNameOverride= lineItemNameOverride;
                            line.QtyForecast     = lineQtyForecast;
                            line.QtyOrdered      = lineQtyOrdered;
                            line.QtyReceived     = lineQtyReceived;
                            line.LineItemNid     = lineLineItemNid;
                            line.DateCodes       = lineDateCodes;
                            line.CheckedIn       = lineCheckedIn;
                            // Seq is read from purchase.Lines.Count before AddLine runs, so it
                            // follows the order in which the ItemNid fields appear in the blob.
                            line.Seq             = purchase.Lines.Count;
                            line.SupItemAlias    = lineSupItemAlias;
                            purchase.AddLine(line);
                        }
                        // clear these out for next line
                        lineItemNameOverride = null;
                        lineQtyForecast      = null;
                        lineQtyOrdered       = 0;
                        lineQtyReceived      = 0;
                        lineLineItemNid      = 0;
                        lineDateCodes        = null;
                        break;
                }
            }

            purchase.EndConstructor(false); // We know all totals calculated on handheld are accurate, so skip calculating them again

            return purchase;
        }

        /// <summary>
        /// Writes a purchase as a blob. Optional purchase fields are written only when they hold a
        /// value. Each line's fields come before that line's ItemNid, so FromBlob can rebuild the
        /// lines in order.
        /// </summary>
        public static string ToBlob(Purchase purchase)
        {
            TokenBlob b = new TokenBlob();

            // Nullable dates and nids are skipped when null, and strings when null or empty.
            // FromBlob then leaves the matching property as the newly constructed Purchase had it.
            if (purchase.VoidedDate != null)
            {
                b.AddDateTime((char)eToken.VoidedDate, purchase.VoidedDate.Value);
            }
            if (purchase.VoidedByNid != null)
            {
                b.AddInt((char)eToken.VoidedByNid, purchase.VoidedByNid.Value);
            }
            if (purchase.VerifiedDate != null)
            {
                b.AddDateTime((char)eToken.VerifiedDate, purchase.VerifiedDate.Value);
            }
            if (purchase.VerifiedByNid != null)
            {
                b.AddInt((char)eToken.VerifiedByNid, purchase.VerifiedByNid.Value);
            }
            if (purchase.ToWhseNid != null)
            {
                b.AddInt((char)eToken.ToWhseNid, purchase.ToWhseNid.Value);
            }
            if (!String.IsNullOrEmpty(purchase.SupplierInvoiceNum))
            {
                b.AddString((char)eToken.SupplierInvoiceNum, purchase.SupplierInvoiceNum);
            }
            if (purchase.SupplierBillDueByDate != null)
            {
                b.AddDateTime((char)eToken.SupplierBillDueByDate, purchase.SupplierBillDueByDate.Value);
            }
            if (purchase.SupplierBillDate != null)
            {
                b.AddDateTime((char)eToken.SupplierBillDate, purchase.SupplierBillDate.Value);
            }
            if (purchase.SupplierBillByNid != null)
            {
                b.AddInt((char)eToken.SupplierBillByNid, purchase.SupplierBillByNid.Value);
            }
            if (purchase.ShipperNid != null)
            {
                b.AddInt((char)eToken.ShipperNid, purchase.ShipperNid.Value);
            }
            if (purchase.ReceivedDate != null)
            {
                b.AddDateTime((char)eToken.ReceivedDate, purchase.ReceivedDate.Value);
            }
            if (purchase.ReceivedByNid != null)
            {
                b.AddInt((char)eToken.ReceivedByNid, purchase.ReceivedByNid.Value);
            }
            if (purchase.ReceiveConfirmedDate != null)
            {
                b.AddDateTime((char)eToken.ReceiveConfirmedDate, purchase.ReceiveConfirmedDate.Value);
            }
            if (purchase.ReceiveConfirmedByNid != null)
            {
                b.AddInt((char)eToken.ReceiveConfirmedByNid, purchase.ReceiveConfirmedByNid.Value);
            }
            if (purchase.PurchaseCategoryNid != null)
            {
                b.AddInt((char)eToken.PurchaseCategoryNid, purchase.PurchaseCategoryNid.Value);
            }
            if (purchase.PlantNid != null)
            {
                b.AddInt((char)eToken.PlantNid, purchase.PlantNid.Value);
            }
            if (!String.IsNullOrEmpty(purchase.PONum))
            {
                b.AddString((char)eToken.PONum, purchase.PONum);
            }
            if (!String.IsNullOrEmpty(purchase.PlacedWith))
            {
                b.AddString((char)eToken.PlacedWith, purchase.PlacedWith);
            }
            if (!String.IsNullOrEmpty(purchase.Note))
            {
                b.AddString((char)eToken.Note, purchase.Note);
            }
            if (purchase.InvoicedDate != null)
            {
                b.AddDateTime((char)eToken.InvoicedDate, purchase.InvoicedDate.Value);
            }
            if (purchase.InvoicedByNid != null)
            {
                b.AddInt((char)eToken.InvoicedByNid, purchase.InvoicedByNid.Value);
            }
            if (purchase.ExpectedShipDate != null)
            {
                b.AddDateTime((char)eToken.ExpectedShipDate, purchase.ExpectedShipDate.Value);
            }
            if (purchase.EnteredDate != null)
            {
                b.AddDateTime((char)eToken.EnteredDate, purchase.EnteredDate.Value);
            }
            if (purchase.EnteredByNid != null)
            {
                b.AddInt((char)eToken.EnteredByNid, purchase.EnteredByNid.Value);
            }
            // IsNewTicket, TicketNumber, FromSupNid, OrderedDate and ExpectedDate are written
            // unconditionally, so GetPurchaseNumber finds a TicketNumber field in every blob this
            // method produces.
            b.AddBool((char)eToken.IsNewTicket, purchase.IsNewTicket);
            b.AddInt((char)eToken.TicketNumber, purchase.TicketNumber);
            // Status is left out when it is New. DiscountAmt and IsVoided are likewise written
            // only when they differ from zero and false.
            if (purchase.Status != Purchase.eStatus.New)
            {
                b.AddInt((char)eToken.Status, (int)purchase.Status);
            }
            b.AddInt((char)eToken.FromSupNid, purchase.FromSupNid);
            b.AddDateTime((char)eToken.OrderedDate, purchase.OrderedDate);
            b.AddDateTime((char)eToken.ExpectedDate, purchase.ExpectedDate);
            if (purchase.DiscountAmt != 0)
            {
                b.AddDecimal4((char)eToken.DiscountAmt, purchase.DiscountAmt);
            }
            if (purchase.IsVoided)
            {
                b.AddBool((char)eToken.IsVoided, purchase.IsVoided);
            }
            if (purchase.OriginalTicketNumber != null)
            {
                b.AddInt((char)eToken.OriginalTicketNumber, purchase.OriginalTicketNumber.Value);
            }
            // The on-hold state is always written, as 1 for OnHold and 0 otherwise, which is
            // exactly the mapping FromBlob reads back.
            if (purchase.HandheldPurchaseStatus == Purchase.ePurchaseStatus.OnHold)
            {
                b.AddInt((char)eToken.PurchaseIsOnHold, 1);
            } else
            {
                b.AddInt((char)eToken.PurchaseIsOnHold, 0);
            }
            // Per-line fields follow all purchase fields. A null QtyForecast and empty DateCodes
            // or ItemNameOverride are omitted, and FromBlob reads them back as null because it
            // clears those buffers after each ItemNid.
            foreach(PurchaseLine line in purchase.Lines)
            {
                if (!String.IsNullOrEmpty(line.DateCodes))
                {
                    b.AddString((char)eToken.DateCodes, line.DateCodes);
                }
                // LineItemNid is written as a long and read back through LongValue, matching the
                // long buffer in FromBlob.
                b.AddLong((char)eToken.LineItemNid, line.LineItemNid);
                if (!String.IsNullOrEmpty(line.ItemNameOverride))
                {
                    b.AddString((char)eToken.ItemNameOverride, line.ItemNameOverride);
                }

                if (line.QtyForecast != null)
                {
                    b.AddInt((char)eToken.QtyForecast, line.QtyForecast.Value);
                }

                b.AddInt((char)eToken.QtyOrdered, line.QtyOrdered);
                b.AddInt((char)eToken.QtyReceived, line.QtyReceived);
                b.AddBool((char)eToken.CheckedIn, line.CheckedIn);
                b.AddString((char)eToken.SupItemAlias, line.SupItemAlias);

                // The Item MUST be added last so that:
                // a) it serves as the marker for where the line starts (when doing the full field iteration in FromBlob)
                // b) if it were added before other line fields it would trigger the line sync to Purchase logic
                b.AddRecNid((char)eToken.ItemNid, line.ItemNid);
            }

            return b.ToString();
        }
    }
}
