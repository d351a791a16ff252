/*
 * Serializes a DisplayLocation to a compact TokenBlob string keyed by single letters, and parses
 * such a string back. ToBlob always writes the nid but leaves out members still at their empty
 * value: non-positive ints, nulls and Inactive status. FromBlob starts from a new DisplayLocation
 * and sets only the members whose tokens it finds, so any member left out keeps the value the new
 * object starts with.
 */
using sollevik;

using MobileDatabase.Upload;


namespace MobileDatabase
{
    public static class DisplayLocationBlob
    {
        /// <summary>
        /// These letters are the keys stored in blobs; changing or reusing one makes existing blobs
        /// decode into the wrong member.
        /// </summary>
        enum eTokens
        {
            DisplayLocationNid = 'A',
            DisplayLocationTypeNid = 'B',
            CusNid = 'C',
            Sequence = 'D',
            FiveStarRating = 'E',
            Description = 'F',
            Note = 'G',
            Status = 'H',
        }
        public static string ToBlob(this DisplayLocation displayLocation)
        {
            TokenBlob blob = new TokenBlob();
            blob.AddInt((char)eTokens.DisplayLocationNid, displayLocation.DisplayLocationNid);
            // Zero and negative values are not written, so after FromBlob such a member holds
            // whatever a new DisplayLocation holds instead.
            if (displayLocation.DisplayLocationTypeNid > 0)
            {
                blob.AddInt((char)eTokens.DisplayLocationTypeNid, displayLocation.DisplayLocationTypeNid);
            }
            if (displayLocation.CusNid > 0)
            {
                blob.AddInt((char)eTokens.CusNid, displayLocation.CusNid);
            }
            if (displayLocation.Sequence > 0)
            {
                blob.AddInt((char)eTokens.Sequence, displayLocation.Sequence);
            }
            if (displayLocation.FiveStarRating != null)
            {
                blob.AddInt((char)eTokens.FiveStarRating, displayLocation.FiveStarRating.Value);
            }
            if (displayLocation.Description != null)
            {
                blob.AddString((char)eTokens.Description, displayLocation.Description);
            }
            if (displayLocation.Note != null)
            {
                blob.AddString((char)eTokens.Note, displayLocation.Note);
            }
            // Inactive is left out, so FromBlob yields an Inactive status only if a new
            // DisplayLocation starts that way.
            if (displayLocation.Status != eDisplayLocationStatus.Inactive)
            {
                blob.AddInt((char)eTokens.Status, (int)displayLocation.Status);
            }
            return blob.ToString();
        }

        public static DisplayLocation FromBlob(string blob)
        {
            var displayLoc = new DisplayLocation();
            var tokens = TokenBlob.Tokens(blob);
            foreach (var token in tokens)
            {
                // A token whose letter is not in eTokens matches no case and is skipped without
                // error.
                switch ((eTokens)token.Token)
                {
                    case eTokens.DisplayLocationNid: displayLoc.DisplayLocationNid = token.IntValue; break;
                    case eTokens.DisplayLocationTypeNid: displayLoc.DisplayLocationTypeNid = token.IntValue; break;
                    case eTokens.CusNid: displayLoc.CusNid = token.IntValue; break;
                    case eTokens.Sequence: displayLoc.Sequence = token.IntValue; break;
                    case eTokens.FiveStarRating: displayLoc.FiveStarRating = token.IntValue; break;
                    case eTokens.Description: displayLoc.Description = token.StringValue; break;
                    case eTokens.Note: displayLoc.Note = token.StringValue; break;
                    // The int passes through byte before the enum cast, keeping only its low eight
                    // bits, so 258 becomes 2.
                    case eTokens.Status: displayLoc.Status = (eDisplayLocationStatus)(byte)token.IntValue; break;
                }
            }

            return displayLoc;
        }
    }
}
