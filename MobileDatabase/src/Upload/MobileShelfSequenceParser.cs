/*
 * Converts a shelf sequence (customer nid, employee nid, entry time and an ordered list of item
 * nids) to and from a TokenBlob string. The item list is stored as one repeated field per item and
 * rebuilt by appending each field in the order it is read.
 */
using System;

using sollevik;

namespace MobileDatabase.Upload
{
    public static class MobileShelfSequenceParser
    {        
        enum eToken
        {
            CusNid                  = 'a',
            EmpNid                  = 'b',
            EntryTime               = 'c',
            ItemNid                 = 'd',     
        }

        public static MobileShelfSequence FromBlob(string blob)
        {
            MobileShelfSequence shelfSequence = new MobileShelfSequence();

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)field.Token;

                switch (token)
                {
                    case eToken.CusNid      : shelfSequence.CusNid = field.GetRecNid(); break;
                    case eToken.EmpNid      : shelfSequence.EmpNid = field.GetRecNid(); break;
                    case eToken.EntryTime   : shelfSequence.EntryTime = field.DateTimeValue; break;
                    // Each ItemNid field appends one entry, so the order and any duplicates in the
                    // blob carry straight into ItemNids.
                    case eToken.ItemNid     : shelfSequence.ItemNids.Add(field.IntValue); break;
                }
            }

            return shelfSequence;
        }

        public static string ToBlob(MobileShelfSequence shelfSequence)
        {
            TokenBlob b = new TokenBlob();

            b.AddRecNid((char)eToken.CusNid, shelfSequence.CusNid);
            b.AddRecNid((char)eToken.EmpNid, shelfSequence.EmpNid);
            // EntryTime is omitted when it is DateTime.MinValue, so FromBlob leaves it as the new
            // MobileShelfSequence had it.
            if (shelfSequence.EntryTime != DateTime.MinValue)
            {
                b.AddDateTime((char)eToken.EntryTime, shelfSequence.EntryTime);
            }
            if (shelfSequence.ItemNids.Count > 0)
            {
                foreach(int itemNid in shelfSequence.ItemNids)
                {
                    b.AddInt((char)eToken.ItemNid, itemNid);
                }
            }

            return b.ToString();
        }
    }
}
