using System;
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Grouping key of the minimum order quantity check (Order.8): one delivery is one driver on
    /// one date. Compared by value, so GroupBy puts the partitions of one delivery together.
    /// </summary>
    public struct df<TDriverNid, TDeliveryDate> : IEquatable<df<TDriverNid, TDeliveryDate>>
    {
        public readonly TDriverNid DriverNid;
        public readonly TDeliveryDate DeliveryDate;

        public df(TDriverNid driverNid, TDeliveryDate deliveryDate)
        {
            this.DriverNid = driverNid;
            this.DeliveryDate = deliveryDate;
        }

        public bool Equals(df<TDriverNid, TDeliveryDate> other)
        {
            return EqualityComparer<TDriverNid>.Default.Equals(DriverNid, other.DriverNid)
                && EqualityComparer<TDeliveryDate>.Default.Equals(DeliveryDate, other.DeliveryDate);
        }

        public override bool Equals(object obj)
        {
            return obj is df<TDriverNid, TDeliveryDate> && Equals((df<TDriverNid, TDeliveryDate>)obj);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<TDriverNid>.Default.GetHashCode(DriverNid) * 31 + EqualityComparer<TDeliveryDate>.Default.GetHashCode(DeliveryDate);
        }
    }

    /// <summary>
    /// Grouping key of package fill layer rounding (Order.8): items of one package with the same
    /// cases per layer fill a layer together. Compared by value.
    /// </summary>
    public struct di : IEquatable<di>
    {
        public readonly int PackageNid;
        public readonly int CasesPerLayer;

        public di(int packageNid, int casesPerLayer)
        {
            this.PackageNid = packageNid;
            this.CasesPerLayer = casesPerLayer;
        }

        public bool Equals(di other)
        {
            return PackageNid == other.PackageNid && CasesPerLayer == other.CasesPerLayer;
        }

        public override bool Equals(object obj)
        {
            return obj is di && Equals((di)obj);
        }

        public override int GetHashCode()
        {
            return PackageNid * 31 + CasesPerLayer;
        }
    }
}
