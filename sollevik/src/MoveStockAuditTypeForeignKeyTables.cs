/*
 * Groups eMoveStockAuditType values into static arrays, one per table that a move-stock audit
 * type's foreign key refers to, plus two lists of types that have no such key. The class has no
 * lookup logic of its own, so code that uses it checks whether a type appears in one of these
 * arrays. A type can sit in more than one array: LegacyMoveStock, Upgrade and PurgeBalanceForward
 * appear both in InventoryBatcheLevelsSyncedWithoutFK and in NO_FOREIGN_KEY. A new enum value
 * belongs to no array until it is added to one here.
 */
namespace sollevik
{
    public static class MoveStockAuditTypeForeignKeyTables
    {
        /// <summary>
        /// DataCorrection appears only in this list and in none of the table lists below. The other
        /// three entries also appear in NO_FOREIGN_KEY.
        /// </summary>
        public static readonly eMoveStockAuditType[] InventoryBatcheLevelsSyncedWithoutFK = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.LegacyMoveStock,
            eMoveStockAuditType.Upgrade,
            eMoveStockAuditType.PurgeBalanceForward,
            eMoveStockAuditType.DataCorrection

        };

        /// <summary>
        /// Includes None. Most of the _eoWarehouse types are here, but ReceivePurchases_eoWarehouse
        /// is in PurchasesTable, and ReceiveTransfers_eoWarehouse and SendTransfers_eoWarehouse are
        /// in ItemTransfersTable.
        /// </summary>
        public static readonly eMoveStockAuditType[] NO_FOREIGN_KEY = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.None,
            eMoveStockAuditType.LegacyMoveStock,
            eMoveStockAuditType.Upgrade,
            eMoveStockAuditType.PurgeBalanceForward,
            //Begin V11.17.2.7 Changelist 680038
            eMoveStockAuditType.MoveStocks_eoWarehouse,
            eMoveStockAuditType.PutAway_eoWarehouse,
            eMoveStockAuditType.Replenishment_eoWarehouse,
            eMoveStockAuditType.QuickPutAway_eoWarehouse,
            eMoveStockAuditType.SpecialPicking_eoWarehouse,
            eMoveStockAuditType.Returns_eoWarehouse
            //End V11.17.2.7 Changelist 680038
        };

        /// <summary>
        /// This is one of four single-type tables, along with ServiceTicketsTable, PalletsTable and
        /// CountSessionsTable.
        /// </summary>
        public static readonly eMoveStockAuditType[] VendTicketsTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.VendTicket
        };

        public static readonly eMoveStockAuditType[] ServiceTicketsTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.ServiceTicket
        };

        /// <summary>
        /// Over-the-counter picks and restocks both refer to orders, as do off-truck and presell
        /// orders.
        /// </summary>
        public static readonly eMoveStockAuditType[] OrdersTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.OverTheCounterPick,
            eMoveStockAuditType.OverTheCounterRestock,
            eMoveStockAuditType.OffTruckOrder,
            eMoveStockAuditType.PresellOrder
        };

        /// <summary>
        /// Purchases entered directly and purchases received through the warehouse both refer to
        /// the same table.
        /// </summary>
        public static readonly eMoveStockAuditType[] PurchasesTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.Purchase,
            //Begin V11.17.2.7 Changelist 680038
            eMoveStockAuditType.ReceivePurchases_eoWarehouse
            //End V11.17.2.7 Changelist 680038
        };

        public static readonly eMoveStockAuditType[] PalletsTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.PickPalletLine
        };

        public static readonly eMoveStockAuditType[] CountSessionsTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.Reconciliation
        };

        /// <summary>
        /// This is the largest list. It covers write-offs, repacks, kits, loads, and transfers
        /// between trucks, drop points and warehouses, including the warehouse send and receive
        /// types.
        /// </summary>
        public static readonly eMoveStockAuditType[] ItemTransfersTable = new eMoveStockAuditType[]
        {
            eMoveStockAuditType.WriteOff,
            eMoveStockAuditType.Repack,
            eMoveStockAuditType.Kit,
            eMoveStockAuditType.Add,
            eMoveStockAuditType.Cut,
            eMoveStockAuditType.PreorderedLoad,
            eMoveStockAuditType.SummaryTransfer,
            eMoveStockAuditType.Load,
            eMoveStockAuditType.SummaryTransferFromOTL,
            eMoveStockAuditType.InterWarehouseTransfer,
            eMoveStockAuditType.InterWarehouseTransferOut,
            eMoveStockAuditType.InterWarehouseTransferIn,
            eMoveStockAuditType.StripTruck,
            eMoveStockAuditType.HotShotTransferOut,
            eMoveStockAuditType.HotShotTransferIn,
            eMoveStockAuditType.TruckToTruckTransfer,
            eMoveStockAuditType.TruckToDropPointTransfer,
            eMoveStockAuditType.TruckToWarehouseTransfer,
            eMoveStockAuditType.DropPointToTruckTransfer,
            eMoveStockAuditType.DropPointToDropPointTransfer,
            eMoveStockAuditType.DropPointToWarehouseTransfer,
            eMoveStockAuditType.WarehouseToTruckTransfer,
            eMoveStockAuditType.WarehouseToDropPointTransfer,
            //Begin V11.17.2.7 Changelist 680038
            eMoveStockAuditType.ReceiveTransfers_eoWarehouse,
            eMoveStockAuditType.SendTransfers_eoWarehouse
            //End V11.17.2.7 Changelist 680038
        };

    }
}
