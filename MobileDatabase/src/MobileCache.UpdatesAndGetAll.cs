using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;

namespace MobileDatabase
{
    public partial class MobileCache : IDatabaseCache
    {
        #region UPDATES

        /// <summary>
        /// Update the transfer statuses of the item transfers
        /// according to the transfers that were uploaded.
        /// 2009-09-16:  All "queued" for transfer are uploaded, therefore after sending
        /// all downloaded transfers with the status of queued for transfer are 
        /// retrieved from the local cache and updated to be "transfer successful".
        /// However the status may be updated again when the data is downloaded
        /// from the server.
        /// </summary>
        public IEnumerable<ItemTransfer> GetAndSubmitTransferUpdates()
        {
            var ticketsFound = new System.Collections.Generic.HashSet<int>();
            var ticketsViewed = new System.Collections.Generic.HashSet<int>();

            // Only downloaded transfers still queued are considered. Any other status is left out,
            // and with none queued the method yields nothing.
            foreach( var itemTransferDownloaded in MobileDownload.GetItemTransfers( OrderCalculatorCache ) )
                if( itemTransferDownloaded.Status == ItemTransfer.eStatus.TransferQueued )
                    ticketsFound.Add( itemTransferDownloaded.TicketNumber );

            int numberOfTickets = ticketsFound.Count;
            if( numberOfTickets <= 0 )
                yield break;

            foreach( var priorUpload in PriorMobileUploads )
            {
                foreach( var itemTransferUploaded in priorUpload.ItemTransfers )
                    if( ticketsFound.Contains( itemTransferUploaded.TicketNumber ) )
                    {
                        ticketsViewed.Add( itemTransferUploaded.TicketNumber );
                        // Transfers in prior uploads with a queued ticket are reported as
                        // successful.
                        itemTransferUploaded.HandheldTransferStatus = ItemTransfer.eTransferStatus.Uploaded;
                        yield return itemTransferUploaded;
                    }
            }
                    
            // Current upload takes precedence
            foreach( var itemTransferUploaded in MobileUpload.ItemTransfers.Where
                ( it => ticketsFound.Contains( it.TicketNumber ) ) )
            {
                ticketsViewed.Add( itemTransferUploaded.TicketNumber );
                // A ticket in both a prior and the current upload is yielded twice. The current
                // upload's copy comes later and is marked unsuccessful, so a caller applying
                // results in order keeps this status.
                itemTransferUploaded.HandheldTransferStatus = ItemTransfer.eTransferStatus.ReadyToUpload;
                yield return itemTransferUploaded;
            }

            // The remaining were not found in currently cached route stops.  Must be in out of order route.
            foreach( var itemTransferDownloaded in MobileDownload.GetItemTransfers( OrderCalculatorCache ) )
                if( itemTransferDownloaded.Status == ItemTransfer.eStatus.TransferQueued
                    && !ticketsViewed.Contains( itemTransferDownloaded.TicketNumber ) )
                {
                    // A clone is yielded for tickets in neither upload, so setting the status does
                    // not alter the downloaded record.
                    var transfer = MobileDownload.GetItemTransferClone( OrderCalculatorCache, itemTransferDownloaded.TicketNumber );
                    transfer.HandheldTransferStatus = ItemTransfer.eTransferStatus.Unprocessed;
                    yield return transfer;
                }
        }
    
        #endregion UPDATES

        #region GETALL

        /// <summary>
        /// Queries for the stored payments of the customer
        /// from the current upload and from the prior uploads.
        /// </summary>
        public IEnumerable<MobilePayment> GetMobilePayments( int cusNid )
        {
            // Current-upload payments come first, then prior ones. GetRecordedMobilePayments uses
            // the opposite order.
            foreach( var pmt in MobileUpload.RecordedPayments )
                if( pmt.CusNid == cusNid )
                    yield return pmt;

            foreach( var priorMobileUpload in PriorMobileUploads )
                foreach( var pmt in priorMobileUpload.RecordedPayments )
                    if( pmt.CusNid == cusNid )
                        yield return pmt;
        }

        /// <summary>
        /// Returns the payments of the customer recorded in the prior uploads.
        /// </summary>
        public IEnumerable<MobilePayment> GetPendingMobilePayments( int cusNid )
        {
            // Same as GetMobilePayments without the current upload.
            foreach( var priorMobileUpload in PriorMobileUploads )
                foreach( var pmt in priorMobileUpload.RecordedPayments )
                    if( pmt.CusNid == cusNid )
                        yield return pmt;
        }
        
        /// <summary>
        /// Returns all recorded payments, those of the prior uploads first,
        /// then those of the current upload.
        /// </summary>
        public IEnumerable<MobilePayment> GetRecordedMobilePayments()
        {
            foreach( var priorMobileUpload in PriorMobileUploads )
                foreach( var pmt in priorMobileUpload.RecordedPayments )
                    yield return pmt;

            foreach( var pmt in MobileUpload.RecordedPayments )
                yield return pmt;
        }

        /// <summary>
        /// Returns the promo items of the given promo sections.
        /// </summary>
        public IEnumerable<PromoItem> GetPromoItems( List<int> promoSectionNids )
        {
            foreach( var promoSectionNid in promoSectionNids )
            {
                // Each nid is looked up on its own, so repeated nids yield their items repeatedly.
                var promoSection = mobileDownload.PromoSectionRecord( promoSectionNid );
                foreach( var promoItem in promoSection.PromoItems )
                    yield return promoItem;
            }
        }

        /// <summary>
        /// Returns the details of the tax schedule; none when no tax schedule is given.
        /// </summary>
        public IEnumerable<CachedTaxScheduleDetail> GetTaxScheduleDetails( int taxScheduleNid )
        {
            // Zero means no tax schedule, so nothing is looked up.
            if( taxScheduleNid == 0 )
                yield break;

            // Each detail is copied into a new cache object per enumeration, so edits do not reach
            // the download.
            foreach( var detail in mobileDownload.GetTaxScheduleDetails( taxScheduleNid ) )
                yield return new CachedTaxScheduleDetail( detail.FromAmount, detail.ThruAmount, detail.TaxAmount );
        }

        #endregion GETALL

        #region QUANTS
                
        #endregion QUANTS

        #region VALIDATE
#if ORIGINAL_UNBUILT // needs the download's vending par records (WhereContentNotLoadedMap, GetVendingParRecord) and order lines with item lists, which exist nowhere
        /// <summary>
        /// Surely there is a better way than this book-keeping method,
        /// but I don't know how to do it in LINQ!
        /// </summary>
        /// <param name="order">Will always be order session
        /// because handheld cannot load/delete orders from database
        /// like the back office can.
        /// </param>
        private IEnumerable<VendingParAndOrderLine> LinkSessionOrderLinesToVendingPars
            ( Order order, int equipmentModelNid )
        {
            var mappedVendingPars = MobileDownload.WhereContentNotLoadedMap.VendingParNids ( equipmentModelNid );

            // Sorting by nid makes the pairing positional: the lowest par nid goes with the first
            // order line, the next with the second, and so on.
            mappedVendingPars.Sort();

            var orderLine = order.OrderLines.GetEnumerator();
            var nextOrderLine = true;

            foreach( var nid in mappedVendingPars )
            {
                // Each par advances the enumerator once. An order line with no items is skipped by
                // one extra MoveNext, but only one, so two empty lines in a row leave an empty
                // current line for the check below.
                if( nextOrderLine )
                    if( nextOrderLine = orderLine.MoveNext() )
                        if( orderLine.Current != null )
                            if( orderLine.Current.Items.Count < 1 )
                                nextOrderLine = orderLine.MoveNext();

                if( nextOrderLine )
                    if( nextOrderLine = ( orderLine.Current != null ) && ( orderLine.Current.Items.Count > 0 ) )
                    {
                        // Only the first item of the line is paired. Any further items on the same
                        // line are not reported.
                        var itemNid = orderLine.Current.Items[0].ItemNid;
                        var quantity = orderLine.Current.Items[0].PackagedQty;

                        var record = MobileDownload.GetVendingParRecord( nid );

                        yield return new VendingParAndOrderLine( record, orderLine.Current, itemNid, quantity );
                    }
                    else
                        yield return new VendingParAndOrderLine( null, null, 0, 0 );
                else
                    yield return new VendingParAndOrderLine( null, null, 0, 0 );
            }
        }

#endif
        #endregion
    }
}
