using System;

namespace sollevik
{
    /// <summary>
    /// Underlying type is Byte, so values run 0 to 255. Members are implicitly numbered from 0
    /// (Manual = 0, AutoBatch = 4), and inserting or reordering one shifts every later code.
    /// </summary>
    public enum eReplenAssignmentType : Byte
    {
        /// <summary>
        /// actually a manually generated pallet, but shows in task monitor as a manual assignment
        /// </summary>
        Manual,
        /// <summary>
        /// System-generated pallet task
        /// </summary>
        Auto,
        /// <summary>
        /// A pallet generated when the warehouse is dispatching a truck
        /// </summary>
        Dispatch,
        /// <summary>
        /// A manual batch (reserves palletizer and conveyor for 1 hour)
        /// </summary>
        ManualBatch,
        /// <summary>
        /// An automatic batch
        /// </summary>
        AutoBatch,
        /// <summary>
        /// StagePickRoute is 5 and StagePickPallet is 6 by position. eStagePickType copies both
        /// values, so renumbering here changes that enum too.
        /// </summary>
        StagePickRoute,
        StagePickPallet, 
    }

    /// <summary>
    /// Corresponds to the ID field of the RETAIL_INITIATIVE_TYPE table
    /// </summary>
    public enum eRetailInitiativeType : int
    {
        /// <summary>
        /// Explicit values start at 1 to match table IDs, so default(eRetailInitiativeType) is 0
        /// and names no member.
        /// </summary>
        DocumentLink = 1,
        IonReport    = 2,
        Objective    = 3,
    }

    public enum eRetailPlacementType : int
    {
        NoPlacementInfo,
        IsAisle,
        IsRegister,
        Cold
    }

    public enum eRetailerListAutomationLevel : int
    {
        Manual = 0,
        Alphabetical,
        Automatic
    }

    public enum eRetailerListCategory : int
    {
        IsList = 0,
        IsGenericLocation,
        IsBackstock,
        IsDisplay,
        IsWarmShelf,
        IsColdShelf,
        IsCooler,
        IsWalkinCooler,
        IsSmallCooler,
        IsEndCap,
    };

    public enum eRetailerListItemSelection : int
    {
        AllItems,
        NonAlcoholic,
        Beer,
        Wine,
        Spotted,
    };

    public enum eRetailerListSectionBy : int
    {
        Manual = 0,
        NoSections,
        Brand,
        Country,
        Package,
        Category,
        GRavityFlow,
    };

    public enum eRouteTransactionPeriod : int
    {
        Unspecified,
        StartOfDay,
        MidDay,
        EndOfDay,
    };

    public enum eSAPExportType : int
    {
        Transfer,
        PurchaseOrder,
        PurchaseReceipt,
        Sales,
    };

    /// <summary>
    /// Byte-backed, so PerDay = 0 through EntirePeriod = 3 must fit stored byte values. Order sets
    /// the numbers.
    /// </summary>
    public enum eSalesBalancingRulePeriod : byte
    {
        PerDay = 0,
        PerWeek,
        PerMonth,
        EntirePeriod,
    };

    public enum eSessionActivityType : int
    {
        SessionStart = 0,
        SessionPause,
        SessionUnpause,
        SessionEnd,
        CallAnswered,
        CallEnded,
    };


    /// <summary>
    /// Describes the breadth of a short date range filter selection
    /// </summary>
    public enum eShortDateRangeType : int
    {
        /// <summary>
        /// Unknown = 0 makes an unset value read as Unknown rather than as a real range.
        /// </summary>
        Unknown = 0,
        Day,
        IsoWeek,
        CustomWeek,
        Month,
        Quarter,
        Year
    }

    public enum eSinTaxSpecialHandling : int
    {
        NoSinTax,
        CuyahogaCountyOH,
        StateSingleDistributor,
    };

    public enum eSpecialPickMethod : int
    {
        Standard = 0,
        PreferBackstock,
        PreferBackstockLIFO
    };

    public enum eSrsPremiseType : int
    {
        OffPremise,
        OnPremise,
    };

    public enum eStagePickType : byte
    {
        /// <summary>
        /// None = 0 is also the default value for an unset stage pick type.
        /// </summary>
        None = 0,
        /// <summary>
        /// Cast from eReplenAssignmentType so a stage pick type and the matching assignment type
        /// share one byte code (5 here, 6 below). None = 0 overlaps Manual, so 0 alone cannot tell
        /// them apart.
        /// </summary>
        StagePickRoute = (byte)eReplenAssignmentType.StagePickRoute,
        StagePickPallet = (byte)eReplenAssignmentType.StagePickPallet,
    };

    public enum eTask : int
    {
        Presell,
        InsideSales,
        OffTruck,
        DeliverPresoldOrder,
        AlternateDeliveryDriver,
        Merchandiser,
        VendingDriver,
        // Tasks the handheld's files test for by these names; appended so the numbers above keep
        // their values.
        Inspection,
        Floater,
        ExtraVend,
        Fetch,
    };

    public enum eTriggerBasis
    {
        SimpleSums,
        HalfBarrel,
        QuarterBarrel,
        SixthBarrel,
    };

    /// <summary>
    /// selects a column to record the signature of the driver or checker against in the TRUCK_INVENTORY_SIGNATURES table
    /// </summary>
    public enum eTruckInventorySignatureType
    {
        DriverCheckout,
        DriverCheckin,
        CheckerCheckout,
        CheckerCheckin,
    }

    public enum eTruckStripType : int
    {
        AlwaysPrompt,
        Blind,
		NonBlind,
    };

    /// <summary>
    /// These values must stay in sync with the ITEM_TEXT_FIELD_TYPES.FIELD_TYPE enumeration.
    /// </summary>
    public enum eUxFieldType : int
    {
        /// <summary>
        /// A field that is True or False.
        /// </summary>
        IsYesNo,
        /// <summary>
        /// A field that is like 55, 3.
        /// </summary>
        IsInteger,
        /// <summary>
        /// A field that is like 'Whole Heck'.  Fixed size.
        /// </summary>
        IsText,
        /// <summary>
        /// A field that is a date like 1/1/2006 4:21:15 PM.
        /// </summary>
        IsDate,
        /// <summary>
        /// A field that is time, like 1/1/2006 4:21:15 PM, but where only the hour, minute, seconds are significant.
        /// </summary>
        IsTime,
        /// <summary>
        /// A field that is like 3.4.
        /// </summary>
        IsDecimal,
        /// <summary>
        /// A field that is like 3.4.
        /// </summary>
        IsMoney,
        /// <summary>
        /// A field that is an integer referring to a record in another table.
        /// </summary>
        IsRecord,
        /// <summary>
        /// A field that refers to a BLOB in the ITEM_TEXT_FIELDS_BLOB table.
        /// </summary>
        IsImage,
        /// <summary>
        /// A field that is like 3%.
        /// </summary>
        IsPercent,
        /// <summary>
        /// A field that is one of a several options, e.g. a drop down list. 
        /// </summary>
        IsChoice,
        /// <summary>
        /// IsDateTime comes after IsChoice, so it is 11. Appending keeps earlier values aligned
        /// with the stored field types, but inserting in the middle does not.
        /// </summary>
        IsDateTime,
        /// <summary>
        /// Used to provide a unique ID for all of the parts of a multi-part field
        /// </summary>
        IsMultiPartUxField,
        /// <summary>
        /// Indicates that the field is a signature
        /// </summary>
        IsSignature,
    }

    /// <summary>
    /// Codes are explicit and skip 1, so a stored 1 parses to no named member. Any new member needs
    /// a fresh number rather than a position.
    /// </summary>
    public enum eWMSLocationType : Byte
    {
        Unknown = 0,
        Location = 2, 
        Pallet = 3, 
        Employee = 4, 
        Purchase = 5, 
        Order = 6, 

        // transfer out is where products go when they are placed on outbound trucks
        TransferOut = 7, 
        WriteOff = 8, 
        Repack = 9, 
        InTransitLocation = 10, 
        Warehouse = 11, 
        Supplier = 12, 
        TransferIn = 13, 
        Kit = 14, 
        Truck = 15, 
        DropPoint = 16, 
        WarehouseArea = 17, 
        VendTicket = 18, 
        ServiceTicket = 19, 
        LegacyInventory = 20, 
        HotShotOrder = 21,
        OverTheCounterOrder = 22, 
        InventoryCorrection = 23, 
        PurgedMoveStocks = 24, 
        AltPackConversion = 25, 
        CodeDateChange = 26, 
        AutomaticWash = 27, 
        BillAndHold = 28
    }

    public enum eWarehousePrinterExportFileAllowed : int
    {
        Optional,
        Required,
        UserCannotChange,
    }

    public enum eWarehousePrinterTypes : int
    {
        Zebra,
        Standard,
    }

    public enum eWebLinkAudience : int
    {
        Product,
        Retailer,
    }

    public enum eWebLinkRecordType : int
    {
        /// <summary>
        /// None is 0, so an unset record type means no linked record.
        /// </summary>
        None,
        Item,
        Brand,
        Customer,
        Chain,
    }

    public enum eZoneType
    {
        Pick,
        LayerPick,
        Replenishment
    }

    public enum eoTouchApp : int
    {
        PreSell,
        Service,
        Delivery,
        Merchandiser,
        Supervisor,
        BrandManager,
        BusinessReview,
        Executive,
        /// <summary>
        /// None sits in the middle at 8, so apps listed after it have numbers above 8. Reordering
        /// renumbers them.
        /// </summary>
        None,
        SupplierRep,
        KeyAccountManager,
        Warehouse,
        CustomerWeb,
        eoTouchXMerchandiser,
        Oasis,
        RetailSales,
    }
}
