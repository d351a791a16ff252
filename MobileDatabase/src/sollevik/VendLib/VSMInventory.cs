using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace sollevik.VendLib
{
    /// <summary>
    /// The machine-level part of an equipment record's vend inventory blob: the setup lines still
    /// to be put in the machine, its transfers, brand, change fund and lock key. They travel in the
    /// same token blob as the stock that MobileVendInventoryParser reads, under tokens of their
    /// own, so each reader skips the other's.
    /// </summary>
    public class VSMInventory
    {
        enum eToken
        {
            EquipNid = 'a',             // shared with MobileVendInventoryParser
            VendSetupLines = 'S',       // VendSetupLine.GetBlob format
            TransferDate = 'T',         // starts a transfer
            TransferSkipServiceNext = 'N',
            BrandNid = 'B',
            ChangeFund = 'F',           // Money2 raw value
            LockKeyNumber = 'K',
        }

        /// <summary>
        /// One move of the machine; SkipServiceNext asks that the next scheduled service be skipped.
        /// </summary>
        public class EquipmentTransfer
        {
            public DateTime TransferDate { get; set; }
            public bool SkipServiceNext { get; set; }
        }

        public VendSetupLine[] VendSetupLines { get; private set; }
        public EquipmentTransfer[] EquipmentTransferEntries { get; private set; }
        /// <summary>
        /// -1 when the machine has no brand.
        /// </summary>
        public int BrandNid { get; private set; }
        public Money2 ChangeFund { get; private set; }
        public string LockKeyNumber { get; private set; }

        /// <summary>
        /// Null for an empty blob. Tokens of the stock part are ignored.
        /// </summary>
        public static VSMInventory FromBlob(string blob)
        {
            if (string.IsNullOrEmpty(blob))
                return null;

            int equipNid = 0;
            string setupBlob = null;
            var transfers = new List<EquipmentTransfer>();
            var result = new VSMInventory { BrandNid = -1, ChangeFund = Money2.Zero, LockKeyNumber = "" };
            foreach (var field in TokenBlob.Tokens(TokenBlob.DecodeSafeMobileString(blob)))
            {
                switch ((eToken)field.Token)
                {
                    case eToken.EquipNid: equipNid = field.IntValue; break;
                    case eToken.VendSetupLines: setupBlob = field.StringValue; break;
                    case eToken.TransferDate: transfers.Add(new EquipmentTransfer { TransferDate = field.DateTimeValue }); break;
                    case eToken.TransferSkipServiceNext: if (transfers.Count > 0) transfers[transfers.Count - 1].SkipServiceNext = field.BoolValue; break;
                    case eToken.BrandNid: result.BrandNid = field.IntValue; break;
                    case eToken.ChangeFund: result.ChangeFund = Money2.FromRawValue(field.IntValue); break;
                    case eToken.LockKeyNumber: result.LockKeyNumber = field.StringValue; break;
                }
            }
            result.VendSetupLines = VendSetupLine.FromBlob(equipNid, setupBlob).ToArray();
            result.EquipmentTransferEntries = transfers.ToArray();
            return result;
        }
    }
}
