/*
 * Identifies an inventory holder, such as a bin, pallet, employee, ticket, truck or warehouse, by
 * three values held in an immutable value type: a location type, an integer ID and a host
 * warehouse number. Static type lists sort the types by whether they have WMS levels, are
 * physical, can be moved, can be cleared by managers, carry code dates or sit within the
 * warehouse. Instance properties answer each question by checking this handle's type against the
 * matching list. Handles round-trip through a "Type:ID:Whse" string via ToString and the
 * FromEncodedString parsers, factory methods build each kind of holder, and equality and hashing
 * use all three fields.
 */
namespace sollevik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public struct LocationHandle : IEquatable<LocationHandle>
    {
        private readonly int _ID;
        /// <summary>
        /// Stored as a short, so the constructor narrows the int it receives; in an unchecked
        /// context a value such as 40000 wraps to -25536.
        /// </summary>
        private readonly short _HostWhseNid;
        private readonly eWMSLocationType _LocationType;

        /// <summary>
        /// Maps each type to the table its ID refers to, with null meaning no backing table.
        /// Several types share ItemTransfers or Orders, so a table name alone cannot recover the
        /// type.
        /// </summary>
        private static readonly Dictionary<eWMSLocationType, string> ReferencedTableNames = new Dictionary<eWMSLocationType, string>
        {
            {eWMSLocationType.Unknown, null},
            {eWMSLocationType.Location, "WMSLocations"},
            {eWMSLocationType.Pallet, "WMSPallets"},
            {eWMSLocationType.Employee, "Employees"},
            {eWMSLocationType.Purchase, "Purchases"},
            {eWMSLocationType.Order, "Orders"},
            {eWMSLocationType.TransferOut, "ItemTransfers"},
            {eWMSLocationType.InTransitLocation, "ItemTransfers"},
            {eWMSLocationType.TransferIn, "ItemTransfers"},
            {eWMSLocationType.WriteOff, null},
            {eWMSLocationType.Warehouse, "Warehouses"},
            {eWMSLocationType.Supplier, "Suppliers"},
            {eWMSLocationType.Repack, "ItemTransfers"},
            {eWMSLocationType.Kit, "ItemTransfers"},
            {eWMSLocationType.Truck, "Trucks"},
            {eWMSLocationType.DropPoint, "DropPoints"},
            {eWMSLocationType.WarehouseArea, "WarehouseAreas"},
            {eWMSLocationType.VendTicket, "VendTickets"},
            {eWMSLocationType.ServiceTicket, "ServiceTickets"},
            {eWMSLocationType.LegacyInventory, null},
            {eWMSLocationType.HotShotOrder, "Orders"},
            {eWMSLocationType.OverTheCounterOrder, "Orders"},
            {eWMSLocationType.InventoryCorrection, null},
            {eWMSLocationType.PurgedMoveStocks, null},
            {eWMSLocationType.AltPackConversion, null},
            {eWMSLocationType.CodeDateChange, null},
            {eWMSLocationType.AutomaticWash, null},
            {eWMSLocationType.BillAndHold, "Customers"}
        };
        public static string GetReferencedTableNameForLocationTypeOrNull(eWMSLocationType LocationType)
        {
            // The dictionary indexer throws KeyNotFoundException for any type missing from the
            // map, so a new enum member needs an entry here before its handles can ask for a table
            // name.
            return ReferencedTableNames[LocationType];
        }

        public string GetTableNameOrNull()
        {
            return GetReferencedTableNameForLocationTypeOrNull(LocationType);
        }

        /// <summary>
        /// HasWMSLevels reads only this exclusion list, never the with-levels list below.
        /// </summary>
        private static readonly eWMSLocationType[] _LocationTypesWithNoWMSLevels = new[]
        {
            eWMSLocationType.Unknown,
            eWMSLocationType.Order,
            eWMSLocationType.WriteOff,
            eWMSLocationType.Repack,
            eWMSLocationType.Kit,
            eWMSLocationType.VendTicket,
            eWMSLocationType.ServiceTicket,
            eWMSLocationType.LegacyInventory,
            eWMSLocationType.Supplier,
            eWMSLocationType.InventoryCorrection,
            eWMSLocationType.PurgedMoveStocks,
            eWMSLocationType.AltPackConversion,
            eWMSLocationType.CodeDateChange,
            eWMSLocationType.AutomaticWash
        };
        public static IEnumerable<eWMSLocationType> LocationTypesWithNoWMSLevels => _LocationTypesWithNoWMSLevels;
        /// <summary>
        /// This must stay declared above _LocationTypesWithCodeDates, because static initializers
        /// run in textual order and that filter reads this array through its property. If it were
        /// moved below, the array would still be null and type initialization would fail.
        /// </summary>
        private static readonly eWMSLocationType[] _LocationTypesWithWMSLevels = new[]
        {
            eWMSLocationType.Location,
            eWMSLocationType.Pallet,
            eWMSLocationType.Employee,
            eWMSLocationType.Purchase,
            eWMSLocationType.TransferOut,
            eWMSLocationType.InTransitLocation,
            eWMSLocationType.Warehouse,
            eWMSLocationType.TransferIn,
            eWMSLocationType.Truck,
            eWMSLocationType.DropPoint,
            eWMSLocationType.WarehouseArea,
            eWMSLocationType.HotShotOrder,
            eWMSLocationType.OverTheCounterOrder
        };
        public static IEnumerable<eWMSLocationType> LocationTypesWithWMSLevels => _LocationTypesWithWMSLevels;
        /// <summary>
        /// Because this is a negated exclusion, a type found in neither list counts as having
        /// levels; BillAndHold is one such type.
        /// </summary>
        public bool HasWMSLevels => !LocationTypesWithNoWMSLevels.Contains(this._LocationType);

        private static readonly eWMSLocationType[] _PhysicalLocationTypes = new[]
        {
            eWMSLocationType.Location,
            eWMSLocationType.Pallet,
            eWMSLocationType.Truck,
            eWMSLocationType.DropPoint
        };
        public static IEnumerable<eWMSLocationType> PhysicalLocationTypes => _PhysicalLocationTypes;
        /// <summary>
        /// Only Location, Pallet, Truck and DropPoint give true here.
        /// </summary>
        public bool IsPhysicalLocation => PhysicalLocationTypes.Contains(LocationType);

        private static readonly eWMSLocationType[] _LocationTypesThatManagersCanClear = new[]
        {
            eWMSLocationType.Purchase,
            eWMSLocationType.TransferOut,
            eWMSLocationType.TransferIn,
            eWMSLocationType.HotShotOrder,
            eWMSLocationType.OverTheCounterOrder
        };
        public static IEnumerable<eWMSLocationType> LocationTypesThatManagersCanClear => _LocationTypesThatManagersCanClear;
        /// <summary>
        /// Built from the with-levels list minus the cases below, which leaves Location, Pallet,
        /// Employee, TransferOut, InTransitLocation, Warehouse, TransferIn and WarehouseArea.
        /// </summary>
        public static readonly eWMSLocationType[] _LocationTypesWithCodeDates = LocationTypesWithWMSLevels.Where(x =>
            {
                switch (x)
                {
                    case eWMSLocationType.Purchase:
                    case eWMSLocationType.Truck:
                    case eWMSLocationType.DropPoint:
                    case eWMSLocationType.HotShotOrder:
                    case eWMSLocationType.OverTheCounterOrder:
                    case eWMSLocationType.BillAndHold:
                        return false;
                }
                return true;
            }).ToArray();
        public static IEnumerable<eWMSLocationType> LocationTypesWithCodeDates => _LocationTypesWithCodeDates;
        /// <summary>
        /// A linear search over the eight derived types, run on each read.
        /// </summary>
        public bool HasCodeDates => LocationTypesWithCodeDates.Contains(this._LocationType);
        /// <summary>
        /// IsMovableLocationType tests against this set, so every other type, Unknown included,
        /// counts as movable.
        /// </summary>
        public static readonly HashSet<eWMSLocationType> UnmovableLocationTypes = new HashSet<eWMSLocationType>
        {
            eWMSLocationType.Warehouse,
            eWMSLocationType.WarehouseArea,
            eWMSLocationType.Location,
            eWMSLocationType.DropPoint
        };

        public eWMSLocationType LocationType => this._LocationType;
        public int ID => this._ID;
        /// <summary>
        /// Widens the stored short back to int, so callers see any wrapped value from construction.
        /// </summary>
        public int HostWhseNid => this._HostWhseNid;

        /// <summary>
        /// A negative ID marks a temporary handle. Neither the constructor nor the factories reject
        /// negative values; they pass IDs through unchanged.
        /// </summary>
        public bool IsTempHandle => ID < 0;

        public bool IsEmployee => LocationType == eWMSLocationType.Employee;
        public bool IsLocation => LocationType == eWMSLocationType.Location;
        public bool IsPallet => LocationType == eWMSLocationType.Pallet;
        public bool IsPurchase => LocationType == eWMSLocationType.Purchase;
        public bool IsOrder => LocationType == eWMSLocationType.Order;
        public bool IsRepack => LocationType == eWMSLocationType.Repack;
        public bool IsSupplier => LocationType == eWMSLocationType.Supplier;
        public bool IsTransferIn => LocationType == eWMSLocationType.TransferIn;
        public bool IsTransferOut => LocationType == eWMSLocationType.TransferOut;
        public bool IsTruck => LocationType == eWMSLocationType.Truck;
        public bool IsDropPoint => LocationType == eWMSLocationType.DropPoint;
        public bool IsUnknown => LocationType == eWMSLocationType.Unknown;
        public bool IsWarehouse => LocationType == eWMSLocationType.Warehouse;
        public bool IsWarehouseArea => LocationType == eWMSLocationType.WarehouseArea;
        public bool IsAltPackConversion => LocationType == eWMSLocationType.AltPackConversion;
        public bool IsPurchaseOrTransferIn => IsPurchase || IsTransferIn;
        public bool IsTransferInOrTransferOut => IsTransferIn || IsTransferOut;

        /// <summary>
        /// WriteOff counts as an item-transfer ticket even though it maps to no table, while Kit
        /// and InTransitLocation do not count, although both map to ItemTransfers.
        /// </summary>
        public bool IsItemTransferTicket()
        {
            switch (LocationType)
            {
                case eWMSLocationType.TransferOut:
                case eWMSLocationType.WriteOff:
                case eWMSLocationType.Repack:
                case eWMSLocationType.TransferIn:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This covers all three order variants, whereas IsOrder matches only the plain Order type.
        /// </summary>
        public bool IsOrderTicket()
        {
            switch (LocationType)
            {
                case eWMSLocationType.Order:
                case eWMSLocationType.HotShotOrder:
                case eWMSLocationType.OverTheCounterOrder:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsPurchaseTicket()
        {
            switch (LocationType)
            {
                case eWMSLocationType.Purchase:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// No validation is done, so any type and ID combination is accepted, including Unknown and
        /// negative IDs.
        /// </summary>
        public LocationHandle(eWMSLocationType LocationType, int ID, int HostWhseNid)
        {
            this._LocationType = LocationType;
            this._ID = ID;
            this._HostWhseNid = (short) HostWhseNid;
        }

        public override int GetHashCode()
        {
            // The multipliers push ID and warehouse into different digit ranges before the XOR,
            // and overflow wraps. For example, ID 5 in warehouse 2 gives 50000 ^ 200 = 50072,
            // which is then XORed with the low byte of the type. Equal handles hash equally
            // because the hash reads the same fields that Equals compares.
            return ID*10000 ^ this._HostWhseNid*100 ^ (byte) LocationType;
        }

        public static bool operator ==(LocationHandle X, LocationHandle Y)
        {
            return X.Equals(Y);
        }

        public static bool operator !=(LocationHandle X, LocationHandle Y)
        {
            return !X.Equals(Y);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed LocationHandle can match; null and all other types give false.
            return obj is LocationHandle && Equals((LocationHandle) obj);
        }

        public bool Equals(LocationHandle other)
        {
            return this._LocationType == other._LocationType && this._HostWhseNid == other._HostWhseNid && this._ID == other._ID;
        }

        public static LocationHandle FromEncodedString(string EncodedString)
        {
            try
            {
                // The format is Type:ID:Whse. Segments past the third are ignored and the type
                // name is matched case-insensitively, so "pallet:42:3" yields Pallet, ID 42 and
                // warehouse 3.
                var SplitString = EncodedString.Split(':');
                return new LocationHandle((eWMSLocationType) Enum.Parse(typeof (eWMSLocationType), SplitString[0], true), Int32.Parse(SplitString[1]), Int32.Parse(SplitString[2]));
            }
            catch
            {
                // Any failure here, whether null input, fewer than three segments, an unknown type
                // name or a non-numeric or overflowing number, is replaced by a plain Exception
                // quoting the input. The original exception is not kept as an inner exception.
                throw new Exception(string.Format("Bad EncodedLocationHandle '{0}'", EncodedString));
            }
        }

        public static LocationHandle? FromNullableEncodedString(string EncodedString)
        {
            // Null or empty input yields null instead of failing. Other malformed input throws the
            // raw parse or index exception, unlike FromEncodedString, which wraps it.
            if (string.IsNullOrEmpty(EncodedString)) return null;
            var SplitString = EncodedString.Split(':');
            return new LocationHandle((eWMSLocationType) Enum.Parse(typeof (eWMSLocationType), SplitString[0], true), Int32.Parse(SplitString[1]), Int32.Parse(SplitString[2]));
        }

        public static LocationHandle FromEmpNid(int EmpNid, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Employee, EmpNid, HostWhseNid);
        }

        public static LocationHandle FromLocationNid(int LocationNid, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Location, LocationNid, HostWhseNid);
        }

        public static LocationHandle FromOrderNumber(int TicketNumber, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Order, TicketNumber, HostWhseNid);
        }

        public static LocationHandle FromPalletID(int PalletID, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Pallet, PalletID, HostWhseNid);
        }

        public static LocationHandle FromPurchaseID(int PurchaseID, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Purchase, PurchaseID, HostWhseNid);
        }

        public static LocationHandle FromRepack(int TicketNumber, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Repack, TicketNumber, HostWhseNid);
        }

        public static LocationHandle FromSupplierNid(int SupplierNid, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Supplier, SupplierNid, HostWhseNid);
        }

        public static LocationHandle FromInboundItemTransferID(int TransferID, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.TransferIn, TransferID, HostWhseNid);
        }

        public static LocationHandle FromOutboundItemTransferID(int TransferID, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.TransferOut, TransferID, HostWhseNid);
        }

        public static LocationHandle FromTruck(int TrkNid, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.Truck, TrkNid, HostWhseNid);
        }

        public static LocationHandle FromWriteOff(int TicketNumber, int HostWhseNid)
        {
            return new LocationHandle(eWMSLocationType.WriteOff, TicketNumber, HostWhseNid);
        }

        public static LocationHandle FromWarehouseNid(int WhseNid)
        {
            // A warehouse handle uses the warehouse number as both its ID and its host, matching
            // the fallback in FromWarehouseTruckOrDropPoint.
            return new LocationHandle(eWMSLocationType.Warehouse, WhseNid, WhseNid);
        }

        public static LocationHandle FromWarehouseAreaNid(int WarehouseAreaNid, int WhseNid)
        {
            return new LocationHandle(eWMSLocationType.WarehouseArea, WarehouseAreaNid, WhseNid);
        }
        public static LocationHandle FromHotShot(int orderNumber, int whseNid)
        {
            return new LocationHandle(eWMSLocationType.HotShotOrder, orderNumber, whseNid);
        }

        public static LocationHandle FromWarehouseTruckDropPointOrWMSLocation(int HostWhseNid, int TrkNid, int DropPointNid, eWMSLocationType LocationType, int WMSLocationID)
        {
            // A zero WMSLocationID means there is no specific location, and in that case
            // LocationType is ignored. For example, (3, 0, 7, Pallet, 0) gives DropPoint:7:3,
            // while (3, 0, 7, Pallet, 12) gives Pallet:12:3.
            if (0 == WMSLocationID)
                return FromWarehouseTruckOrDropPoint(HostWhseNid, TrkNid, DropPointNid);
            return new LocationHandle(LocationType, WMSLocationID, HostWhseNid);
        }

        public static LocationHandle FromWarehouseTruckOrDropPoint(int HostWhseNid, int TrkNid, int DropPointNid)
        {
            // A truck takes priority over a drop point. When both numbers are zero, the handle
            // names the host warehouse itself.
            if (0 != TrkNid)
                return FromTruck(TrkNid, HostWhseNid);
            if (0 != DropPointNid)
                return new LocationHandle(eWMSLocationType.DropPoint, DropPointNid, HostWhseNid);
            return new LocationHandle(eWMSLocationType.Warehouse, HostWhseNid, HostWhseNid);
        }

        public override string ToString()
        {
            // Writes the type name and the raw stored warehouse number, for example Pallet:42:3,
            // which is the form FromEncodedString parses back.
            return string.Format("{0}:{1}:{2}", LocationType, ID, this._HostWhseNid);
        }

        /// <summary>
        /// Returns this on a match so the check can be chained with further calls. Called with no
        /// arguments, it always throws.
        /// </summary>
        public LocationHandle RaiseExceptionIfNot(params eWMSLocationType[] LocationTypes)
        {
            // A lambda inside a struct cannot capture this, so the type is copied into a local
            // before the Any call.
            var cLocationType = LocationType;
            if (LocationTypes.Any(t => t == cLocationType))
                return this;
            throw new Exception(string.Format("{0} does not match expected LocationType : {1}", this, string.Join(", ", LocationTypes.Select(x => x.ToString()).ToArray())));
        }

        /// <summary>
        /// Negates membership in UnmovableLocationTypes, so Pallet, Truck, Employee and every
        /// ticket type are movable.
        /// </summary>
        public bool IsMovableLocationType => !UnmovableLocationTypes.Contains(LocationType);

        /// <summary>
        /// Purchases, transfers and the HotShot and OverTheCounter orders appear here, but plain
        /// Order, Truck and DropPoint do not.
        /// </summary>
        private static readonly eWMSLocationType[] _LocationsWithinWarehouse = new[]
        {
            eWMSLocationType.Warehouse,
            eWMSLocationType.Location,
            eWMSLocationType.Pallet,
            eWMSLocationType.Employee,
            eWMSLocationType.Purchase,
            eWMSLocationType.TransferIn,
            eWMSLocationType.TransferOut,
            eWMSLocationType.HotShotOrder,
            eWMSLocationType.OverTheCounterOrder
        };
        public static IEnumerable<eWMSLocationType> LocationsWithinWarehouse => _LocationsWithinWarehouse;
    }
}
