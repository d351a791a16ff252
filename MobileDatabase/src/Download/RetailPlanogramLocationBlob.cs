/*
 * Converts retail planogram locations to and from a compact token string for mobile transfer.
 * Encoding writes the locations in DisplaySequence order. Each location gets a list type token, an
 * optional visual URL, then its items in DisplaySequence order; each item is closed by an item
 * terminator and each location by a location terminator. The result is then made mobile-safe with
 * a space argument. Decoding undoes the safe encoding, fills a pending location and a pending item
 * from the tokens, and emits each one when its terminator arrives, renumbering DisplaySequence
 * from zero.
 */
using System.Collections.Generic;
using System.Linq;

using sollevik;





using MobileDatabase.Upload;



namespace MobileDatabase.Download
{
    public static class RetailPlanogramLocationBlob
    {
        /// <summary>
        /// Each token character tags one value in the blob. The comments give the type of value
        /// each tag carries; the two terminators carry empty strings.
        /// </summary>
        private enum eTokens
        {
            RetailerListTypeNid = 'L',          // int
            LocationVisualURL = 'V',            // string

            LocationTerminator = ';',

            ItemNid = 'i',                      // int
            Par = 'p',                          // decimal2

            ItemTerminator = ',',
        }

        public static string GetBlobFromRetailPlanogramLocations(IEnumerable<RetailPlanogramLocation> retailPlanogramLocations)
        {
            var tb = new TokenBlob();
            foreach (var location in retailPlanogramLocations.OrderBy(location => location.DisplaySequence))
            {
                tb.AddInt((char)eTokens.RetailerListTypeNid, location.RetailerListTypeNid);
                if (!string.IsNullOrEmpty(location.LocationVisualURL))
                {
                    tb.AddString((char)eTokens.LocationVisualURL, location.LocationVisualURL);
                }
                var items = location.RetailPlanogramItems.OrderBy(item => item.DisplaySequence);
                foreach (var item in items)
                {
                    tb.AddInt((char)eTokens.ItemNid, item.ItemNid);
                    // Par is written only when it is set, so a decoded item with no Par token
                    // keeps whatever Par a new RetailPlanogramItem starts with.
                    if (item.Par != null) tb.AddDecimal2((char)eTokens.Par, (decimal)item.Par);
                    tb.AddString((char)eTokens.ItemTerminator, "");
                }
                tb.AddString((char)eTokens.LocationTerminator, "");
            }

            var retVal = tb.ToString();
            retVal = TokenBlob.GetSafeMobileString(' ', retVal);
            return retVal;
        }


        /// <summary>
        /// This is a lazy iterator that yields a location only when it reaches that location's
        /// LocationTerminator, so any tokens after the last terminator are dropped. Example: the
        /// tokens RetailerListTypeNid 5, ItemNid 7, ItemTerminator, LocationTerminator yield one
        /// location with sequence 0 and list type 5, holding one item 7 with sequence 0 and no
        /// visual URL.
        /// </summary>
        public static IEnumerable<RetailPlanogramLocation> GetRetailPlanogramLocationsFromBlob(string blob)
        {
            var decodedBlob = TokenBlob.DecodeSafeMobileString(blob);
            int displaySequence = 0;
            int displaySequenceItem = 0;
            var retailPlanogramLocation = new RetailPlanogramLocation
            {
                DisplaySequence = displaySequence++
            };
            var retailPlanItem = new RetailPlanogramItem
            {
                DisplaySequence = displaySequenceItem++
            };
            
            var tokens = TokenBlob.Tokens(decodedBlob);
            foreach (var token in tokens)
            {
                // Token characters that match no case fall through the switch and are ignored.
                switch ((eTokens)token.Token) 
                {
                    case eTokens.RetailerListTypeNid:
                        retailPlanogramLocation.RetailerListTypeNid = token.IntValue;
                        break;
                    case eTokens.LocationVisualURL:
                        retailPlanogramLocation.LocationVisualURL = token.StringValue;
                        break;
                    case eTokens.LocationTerminator:
                        yield return retailPlanogramLocation;
                        retailPlanogramLocation = new RetailPlanogramLocation
                        {
                            DisplaySequence = displaySequence++
                        };
                        // Item sequence restarts per location, including for the pending item.
                        displaySequenceItem = 0;
                        retailPlanItem.DisplaySequence = displaySequenceItem++;
                        break;
                    case eTokens.ItemNid:
                        retailPlanItem.ItemNid = token.IntValue;
                        break;
                    case eTokens.Par:
                        retailPlanItem.Par = token.Decimal2Value;
                        break;
                    case eTokens.ItemTerminator:
                        retailPlanogramLocation.RetailPlanogramItems.Add(retailPlanItem);
                        retailPlanItem = new RetailPlanogramItem
                        {
                            DisplaySequence = displaySequenceItem++
                        };
                        break;
                }
            }
        }
    }
}
