/*
 * Converts a customer's retailer info, meaning its retailer lists with their sections and items
 * plus its retailer item notes, to and from a compact string. In that string each value is written
 * as text followed by one marker character that names its field. GetTokens walks the string,
 * gathering digits, sign, decimal point or tilde-quoted text until a marker character ends the
 * value. GetRetailerInfo then fills working list, section, item and note objects field by field.
 * Some markers close the current object and attach it, so the writers must emit every field of an
 * object before its closing marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MobileDatabase
{
    public static class RetailerInfoBlob
    {
        /// <summary>
        /// One parsed value. nValue holds the signed integer built from all digits with any decimal
        /// point removed. nDecimals counts the digits after the point, and sValue holds
        /// tilde-quoted text, or null when there was none.
        /// </summary>
        private class MyToken
        {
            public eToken Token { get; set; }
            public int nValue { get; set; }
            public int nDecimals { get; set; }
            public string sValue { get; set; }
        }

        /// <summary>
        /// Each value is cast to a char and written after its value. All values lie between 67 and
        /// 122, so none collides with the digits, '-', '.' or '~' that GetTokens treats as value
        /// characters.
        /// </summary>
        public enum eToken
        {
            RetailerListEnd = 113, // marks end of data for one customer
            EraseWhenPostingToSQL = 122,
            CusNid = 99,
            RetailerListTypeNid = 108,
            Description = 100,
            PlacementType = 116,
            ListSectionBy = 120,
            ManualSectionName = 109,
            SectionSectionBy = 115,
            ItemSelection = 105,
            AisleOrRegisterNumber = 97,
            SectionRecNid = 114,
            ItemNid = 102,
            Alphabetical = 98,
            LocationPar = 111,
            DisplaySequence = 112,
            UseRetailerPacks = 117,
            Automatic = 103,
            RetailerItemNote_ItemNid = 73,
            RetailerItemNote_NumericNote = 67,
            RetailerItemNote_EmpNid = 69,
            RetailerItemNote_NoteEntryDate = 68,
            RetailerItemNote_EraseWhenPostingToSQL = 90
        }

        /// <summary>
        /// An empty string writes the marker alone, which parses as nValue 0 with no text.
        /// </summary>
        private static void AddToken(StringBuilder sb, eToken Token, string Value)
        {
            sb.Append(Value);
            sb.Append((char)Token);
        }

        private static void AddToken(StringBuilder sb, eToken Token, int Value)
        {
            sb.Append(Value);
            sb.Append((char)Token);
        }

        /// <summary>
        /// False writes nothing before the marker; the parser then reads 0, which it treats as
        /// false, while true writes '1'.
        /// </summary>
        private static void AddToken(StringBuilder sb, eToken Token, bool Value)
        {
            if (Value)
            {
                sb.Append('1');
            }
            sb.Append((char)Token);
        }

        /// <summary>
        /// Same as the two-argument overload with decimal location pars allowed.
        /// </summary>
        public static string GetBlob(sollevik.RetailerList x)
        {
            return GetBlob(x, true);
        }

        /// <summary>
        /// Serializes one retailer list and always ends it with RetailerListEnd, which is what
        /// makes the parser attach the list.
        /// </summary>
        public static string GetBlob(sollevik.RetailerList x, bool allowDecimalLocationPar)
        {
            StringBuilder sb = new StringBuilder();
            AddToken(sb, eToken.RetailerListTypeNid, x.RetailerListTypeNid);
            // An erased list carries only its type nid and the erase marker.
            if (x.EraseWhenPostingToSQL)
            {
                AddToken(sb, eToken.EraseWhenPostingToSQL, "");
            }
            else
            {
                AddToken(sb, eToken.DisplaySequence, x.DisplaySequence);

                if(!string.IsNullOrEmpty(x.Description))
                {
                    // The tokenizer ends text at the next tilde and has no escape, so embedded
                    // tildes are stripped: "A~B" is written as "~AB~".
                    AddToken(sb, eToken.Description, "~" + x.Description.Replace("~", "") + "~");
                }

                AddToken(sb, eToken.ListSectionBy, (int)x.SectionBy);

                AddToken(sb, eToken.ItemSelection, (int)x.ItemSelection);

                AddToken(sb, eToken.PlacementType, (int)x.PlacementType);

                AddToken(sb, eToken.Alphabetical, x.IsAlphabetical);

                AddToken(sb, eToken.Automatic, x.IsAutomatic);

                AddToken(sb, eToken.UseRetailerPacks, x.UsesRetailerPacks);

                if (x.AisleOrRegisterNumber != null)
                {
                    AddToken(sb, eToken.AisleOrRegisterNumber, x.AisleOrRegisterNumber.Value);
                }

                foreach (sollevik.RetailerListSection s in x.SectionsExcludingGravityPoint)
                {
                    foreach (sollevik.RetailerListItem i in s.ItemsExcludingGravityPoint)
                    {
                        // LocationPar must come before ItemNid, because the parser attaches the
                        // item as soon as it reads ItemNid.
                        if (i.LocationPar != null)
                        {
                            AddToken(sb, eToken.LocationPar, i.LocationPar.Value.ToStringWithNoTrailingZeros(allowDecimalLocationPar));
                        }

                        AddToken(sb, eToken.ItemNid, i.ItemNid);
                    }

                    // Section fields follow the section's items, and SectionRecNid goes last
                    // because reading it attaches the section to the list.
                    if (!string.IsNullOrEmpty(s.ManualSectionName))
                    {
                        AddToken(sb, eToken.ManualSectionName, "~" + s.ManualSectionName.Replace("~", "") + "~");
                    }

                    AddToken(sb, eToken.SectionSectionBy, (int)s.SectionBy);

                    AddToken(sb, eToken.SectionRecNid, s.SectionRecNid);
                }
            }
            AddToken(sb, eToken.RetailerListEnd, "");
            return sb.ToString();
        }

        /// <summary>
        /// Writes CusNid first, then each list's blob, then the notes. No RetailerListEnd follows
        /// the notes.
        /// </summary>
        public static string GetBlob(sollevik.RetailerInfo RetailerInfo, bool allowDecimalLocationPar)
        {
            StringBuilder sb = new StringBuilder();
            AddToken(sb, eToken.CusNid, RetailerInfo.CusNid);
            // A zero CusNid is rejected, matching the zero the parser starts with when no CusNid
            // marker is present.
            if (RetailerInfo.CusNid == 0) { throw new Exception(); }
            foreach (sollevik.RetailerList x in RetailerInfo.ActiveAndErasedRetailerLists)
            {
                sb.Append(GetBlob(x, allowDecimalLocationPar));
            }

            // Each note ends with its ItemNid, which the parser uses to store the note and start a
            // new one. An erased note sends only the erase marker before it.
            foreach (sollevik.RetailerItemNote x in RetailerInfo.RetailerItemNotes.AllNotes)
            {
                if (x.EraseWhenPostingToSQL)
                {
                    AddToken(sb, eToken.RetailerItemNote_EraseWhenPostingToSQL, "");
                }
                else
                {
                    AddToken(sb, eToken.RetailerItemNote_EmpNid, x.EmpNid);
                    // The date goes out in its yyyyMMdd form and is rebuilt from the parsed
                    // integer value.
                    AddToken(sb, eToken.RetailerItemNote_NoteEntryDate, x.NoteEntryDate.yyyyMMdd);
                    AddToken(sb, eToken.RetailerItemNote_NumericNote, x.NumericNote);
                }
                AddToken(sb, eToken.RetailerItemNote_ItemNid, x.ItemNid);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds retailer info by feeding each token into working objects. Closing markers hand
        /// the object to its parent and replace it with a fresh one. An empty blob gives info with
        /// CusNid 0 and nothing else.
        /// </summary>
        public static sollevik.RetailerInfo GetRetailerInfo(string blob)
        {
            sollevik.RetailerInfo ret = new sollevik.RetailerInfo(0);
            sollevik.RetailerList x = new sollevik.RetailerList();
            sollevik.RetailerListSection xSection = new sollevik.RetailerListSection();
            sollevik.RetailerListItem xItem = new sollevik.RetailerListItem();
            sollevik.RetailerItemNote xRetailerItemNote = new sollevik.RetailerItemNote();
            foreach (MyToken t in GetTokens(blob))
            {
                switch (t.Token)
                {
                    // Note fields collect into xRetailerItemNote until its ItemNid arrives.
                    case eToken.RetailerItemNote_EraseWhenPostingToSQL:
                        xRetailerItemNote.EraseWhenPostingToSQL = true;
                        break;
                    case eToken.RetailerItemNote_EmpNid:
                        xRetailerItemNote.EmpNid = t.nValue;
                        break;
                    case eToken.RetailerItemNote_NoteEntryDate:
                        xRetailerItemNote.NoteEntryDate = new sollevik.ShortDate(t.nValue);
                        break;
                    case eToken.RetailerItemNote_NumericNote:
                        xRetailerItemNote.NumericNote = t.nValue;
                        break;
                    case eToken.RetailerItemNote_ItemNid:
                        xRetailerItemNote.ItemNid = t.nValue;
                        // AddOrReplaceNote stores the note, and the fresh object keeps the next
                        // note's fields from leaking into this one.
                        ret.RetailerItemNotes.AddOrReplaceNote(xRetailerItemNote);
                        xRetailerItemNote = new sollevik.RetailerItemNote();
                        break;

                    case eToken.CusNid:
                        ret.CusNid = t.nValue;
                        break;
                    case eToken.EraseWhenPostingToSQL:
                        x.EraseWhenPostingToSQL = true;
                        break;
                    case eToken.RetailerListTypeNid:
                        x.RetailerListTypeNid = t.nValue;
                        break;
                    case eToken.DisplaySequence:
                        x.DisplaySequence = t.nValue;
                        break;
                    case eToken.Description:
                        x.Description = t.sValue;
                        break;
                    case eToken.ListSectionBy:
                        x.SectionBy = (sollevik.eRetailerListSectionBy)t.nValue;
                        break;
                    case eToken.ItemSelection:
                        x.ItemSelection = (sollevik.eRetailerListItemSelection)t.nValue;
                        break;
                    case eToken.PlacementType:
                        x.PlacementType = (sollevik.eRetailPlacementType)t.nValue;
                        break;
                    case eToken.AisleOrRegisterNumber:
                        x.AisleOrRegisterNumber = t.nValue;
                        break;
                    case eToken.LocationPar:
                        // The value arrives as a scaled integer plus digit count: "12.5" gives
                        // nValue 125 and nDecimals 1.
                        xItem.LocationPar = sollevik.Decimal2.FromScaledInteger(t.nValue, t.nDecimals);
                        break;
                    case eToken.ItemNid:
                        xItem.ItemNid = t.nValue;
                        // The item belongs to the section being built, which only joins the list
                        // when SectionRecNid appears.
                        xSection.Items.Add(xItem);
                        xItem = new sollevik.RetailerListItem();
                        break;
                    case eToken.ManualSectionName:
                        xSection.ManualSectionName = t.sValue;
                        break;
                    case eToken.SectionSectionBy:
                        xSection.SectionBy = (sollevik.eRetailerListSectionBy)t.nValue;
                        break;
                    case eToken.SectionRecNid:
                        xSection.SectionRecNid = t.nValue;
                        x.Sections.Add(xSection);
                        xSection = new sollevik.RetailerListSection();
                        break;
                    case eToken.RetailerListEnd:
                        // Every RetailerListEnd adds the list built so far, including an erased
                        // list that holds just a type nid.
                        ret.AddRetailerLists(new sollevik.RetailerList[] { x });
                        x = new sollevik.RetailerList();
                        break;
                    case eToken.Alphabetical:
                        // Only a value of exactly 1 counts as true; an empty value parses as 0.
                        x.IsAlphabetical = t.nValue == 1;
                        break;
                    case eToken.Automatic:
                        x.IsAutomatic = t.nValue == 1;
                        break;
                    case eToken.UseRetailerPacks:
                        x.UsesRetailerPacks = t.nValue == 1;
                        break;
                    // These marker codes, and any other unknown marker, are read and ignored
                    // without changing state.
                    case (eToken)70: break;
                    case (eToken)71: break;
                    case (eToken)72: break;
                    case (eToken)91: break;
                    case (eToken)92: break;
                    case (eToken)93: break;
                    case (eToken)94: break;
                    case (eToken)95: break;
                    case (eToken)96: break;
                    case (eToken)101: break;
                    case (eToken)104: break;
                    case (eToken)106: break;
                    case (eToken)107: break;
                    case (eToken)110: break;
                    case (eToken)118: break;
                    case (eToken)119: break;
                    case (eToken)121: break;
                    default:
                        break;
                }
            }

            return GetRetailInfoCleanedUpAfterFromBlob(ret);
        }

        /// <summary>
        /// Lists and notes carry no customer in the blob, so the parsed CusNid is copied into each
        /// of them after all tokens are read.
        /// </summary>
        private static sollevik.RetailerInfo GetRetailInfoCleanedUpAfterFromBlob(sollevik.RetailerInfo retailerInfo)
        {
            foreach (sollevik.RetailerList thisRetailerList in retailerInfo.ActiveAndErasedRetailerLists)
            {
                thisRetailerList.CusNid = retailerInfo.CusNid;
                thisRetailerList.ResequenceSections();
            }
            retailerInfo.RetailerItemNotes.SetCustomer(retailerInfo.CusNid);
            return retailerInfo;
        }

        /// <summary>
        /// Parses lazily as the caller enumerates. Value characters after the last marker never
        /// produce a token.
        /// </summary>
        private static IEnumerable<MyToken> GetTokens(string blob)
        {
            bool bWasTilde = false;
            StringBuilder sb = null;
            bool bNegative = false;
            bool bDecimal = false;
            int nDecimals = 0;
            int nswap = 0;
            foreach (char cc in blob)
            {
                // Inside quoted text every character except the closing tilde is kept, so a tilde
                // can never appear in the text itself.
                if (bWasTilde)
                {
                    if (cc == '~')
                    {
                        bWasTilde = false; // can't have 2 in a row of these beasties
                    }
                    else
                    {
                        sb.Append(cc);
                    }
                    continue;
                }
                if (cc == '~')
                {
                    bWasTilde = true;
                    // The builder is created only when text starts, so tokens without quoted text
                    // get a null sValue.
                    sb = new StringBuilder();
                    continue;
                }
                if (Char.IsDigit(cc))
                {
                    if (bDecimal)
                    {
                        ++nDecimals;
                    }
                    // Digits accumulate with the point ignored. "-12.50" ends with nswap 1250,
                    // nDecimals 2 and negative set, so nValue is -1250.
                    nswap = (nswap * 10) + (cc - '0');
                    continue;
                }
                if (cc == '-')
                {
                    // A '-' anywhere in the value makes the whole value negative.
                    bNegative = true;
                    continue;
                }
                if (cc == '.')
                {
                    bDecimal = true;
                    nDecimals = 0;
                    continue;
                }
                // Any character that is not a value character ends the value, and its code becomes
                // the token type, even when no eToken member matches it.
                yield return new MyToken
                    {
                        sValue = sb == null ? null : sb.ToString(),
                        nValue = (bNegative ? -nswap : nswap),
                        nDecimals = nDecimals,
                        Token = (eToken)cc
                    };
                // Resetting all state keeps each token's value independent of the one before it.
                sb = null;
                bWasTilde = false;
                bNegative = false;
                nDecimals = 0;
                bDecimal = false;
                nswap = 0;

            }
        }

    }

}
