/*
 * Builds the per-bay view of a truck's pallet lines. Each downloaded pallet line is paired with a
 * bay validation, looked for first in the current upload and then in the prior uploads, and that
 * validation replaces the line's bay. The lines are then grouped by bay, merged with the truck's
 * own bay list and sorted for display. Nothing is cached: every call rereads the mobile cache and
 * builds new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class PalletLineInfo
    {
        public string PalletID { get; private set; }
        public int OrderNumber { get; private set; }
        public int ItemNid { get; private set; }
        public int CompletionSeq { get; private set; }
        public int Qty { get; private set; }
        /// <summary>
        /// Set only when a validation record exists; otherwise it stays null.
        /// </summary>
        public string OriginalTrailerLocation { get; private set; }
        public string TrailerLocation { get; private set; }
        public bool LocationHasBeenValidated { get; private set; }
        /// <summary>
        /// True only when the validation came from a prior upload rather than the current one.
        /// </summary>
        public bool InPriorUpload { get; private set; }

        public PalletLineInfo(PalletLineInfoRecord rec)
            : this( rec, null, false )
        {
        }

        /// <summary>
        /// With a validation, the downloaded bay is kept in OriginalTrailerLocation and the
        /// validated NewBay becomes TrailerLocation.
        /// </summary>
        PalletLineInfo( PalletLineInfoRecord downloadedPalletLine, BayPalletValidation validationRecord, bool inPriorUpload )
        {
            PalletID = downloadedPalletLine.PalletID;
            OrderNumber = downloadedPalletLine.OrderNumber;
            ItemNid = downloadedPalletLine.ItemNid;
            CompletionSeq = downloadedPalletLine.CompletionSeq;
            Qty = downloadedPalletLine.Qty;

            if( validationRecord != null )
            {
                OriginalTrailerLocation = downloadedPalletLine.TrailerLocation;
                TrailerLocation = validationRecord.NewBay;
                LocationHasBeenValidated = true;
                InPriorUpload = inPriorUpload;
            }
            else
                TrailerLocation = downloadedPalletLine.TrailerLocation;

            // Applied after the validation choice, so downloaded and validated bays both show
            // "(bottom)" in place of "SPLIT 2", and bay grouping uses the replaced text.
            TrailerLocation = TrailerLocation.Replace( "SPLIT 2", "(bottom)" );
        }

        public static IEnumerable< PalletLineInfo > GetPalletLineInfo( MobileCache mobileCache )
        {
            // Flattens the lines of every order; ToArray snapshots them before the lazy yield
            // starts.
            foreach( var p in mobileCache.MobileDownload.PalletLineInfoByOrderNumber.SelectMany( x => x ).ToArray() )
                yield return GetPalletLineInfo( mobileCache, p );
        }

        public static IEnumerable< PalletLineInfo > GetPalletLineInfoForOrder( MobileCache mobileCache, int orderNumber )
        {
            var palletLineInfoRecords = mobileCache.MobileDownload.PalletLineInfoByOrderNumber[ orderNumber ];
            foreach( var p in palletLineInfoRecords )
                yield return GetPalletLineInfo( mobileCache, p );
        }

        static PalletLineInfo GetPalletLineInfo( MobileCache mobileCache, PalletLineInfoRecord palletLine )
        {
            BayPalletValidation validationRecord;
            bool inPriorUpload = false;
            // The current upload wins. Prior uploads are searched, in order, only when the current
            // upload has no entry, and the first match stops the search.
            if( false == mobileCache.MobileUpload.RecordedBayPalletValidationsByPalletID.TryGetValue( palletLine.PalletID, out validationRecord ) )
            {
                foreach( var rd in mobileCache.PriorMobileUploads )
                {
                    if( rd.RecordedBayPalletValidationsByPalletID.TryGetValue( palletLine.PalletID, out validationRecord ) )
                    {
                        inPriorUpload = true;
                        break;
                    }
                }
            }
            return new PalletLineInfo( palletLine, validationRecord, inPriorUpload );
        }
    }

    public class PalletBayInfo
    {
        public sollevik.Key99 BayName { get; set; }
        /// <summary>
        /// All is true on an empty list, so a bay with no lines counts as done.
        /// </summary>
        public bool Done { get { return PalletLinesInThisBay.All( x => x.LocationHasBeenValidated ); } }
        public string DoneText
        {
            get
            {
                // This bay reports a count of distinct pallets, not lines, and skips the done
                // check.
                if( BayName == "Unknown bay" )
                    return string.Format( "{0} pallets", PalletLinesInThisBay.GroupBy( x => x.PalletID ).Count() );

                if( PalletLinesInThisBay.Any() == false )
                    return "Empty";

                return Done ? "Done" : "To do";
            }
        }
        public List< PalletLineInfo > PalletLinesInThisBay { get; set; }

        public IEnumerable< PalletLineInfo > GetPalletLinesForPalletId( string palletId )
        {
            var linesForPallet = PalletLinesInThisBay.Where( line => string.Equals( line.PalletID, palletId, StringComparison.InvariantCulture ) );
            return linesForPallet;
        }

        public static IEnumerable< PalletBayInfo > GetBayInfosForTruck( MobileCache cache )
        {
            var palletLines = PalletLineInfo.GetPalletLineInfo( cache ).ToArray();
            var palletLinesByBay = palletLines.ToLookup( x => x.TrailerLocation );

            // Union keeps every truck bay even when it has no lines, because the lookup gives an
            // empty group for a missing key. It also adds bays found only on lines and drops
            // duplicates.
            var keys = cache.MobileDownload.HandheldRecord.TruckBays.Union( palletLinesByBay.Select( x => x.Key ) );
            // Lazy, so each enumeration of the result builds new PalletBayInfo objects.
            var palletBayInfos = keys.Select( x => new PalletBayInfo { BayName = x, PalletLinesInThisBay = palletLinesByBay[ x ].ToList() } );
            return palletBayInfos;
        }

        public static PalletBayInfo[] SortPalletBayInfos( IEnumerable< PalletBayInfo > palletBayInfos )
        {
            // If any bay name starts with P or D, all bays are simply ordered by name.
            if( palletBayInfos.Any( x => x.BayName.ToString().StartsWith( "P" ) || x.BayName.ToString().StartsWith( "D" ) ) )
                return palletBayInfos.OrderBy( x => x.BayName ).ToArray();

            var odds = new [] { '1', '3', '5', '7', '9' };
            // Otherwise the bays are split on whether the last character of the first
            // space-separated word is an odd digit. "3 SPLIT 1" gives '3' and goes to the odd
            // group, while "12" gives '2' and goes to the even group. Odd bays come first, and
            // each group is ordered by name.
            var oddsAndEvens = palletBayInfos.ToLookup( x => odds.Contains( x.BayName.ToString().Split( ' ' )[ 0 ].Last() ) );
            return oddsAndEvens[ true ].OrderBy( x => x.BayName ).Concat( oddsAndEvens[ false ].OrderBy( x => x.BayName ) ).ToArray();
        }
    }
}
