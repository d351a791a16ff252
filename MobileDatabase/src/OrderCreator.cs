using System;
using sollevik.PricingLogic;
using MobileDatabase.Download;

namespace MobileDatabase
{
    /// <summary>
    /// Makes the new, empty orders a stop adds (for instance to carry returns), set up the way
    /// OrderHelper.GetVendPresellOrder sets up a vend presell order.
    /// </summary>
    public static class OrderCreator
    {
        /// <summary>
        /// A new order for the customer, numbered from the presell or the off-truck sequence,
        /// dated now and credited to empNid. The pricing cache chooses the product set from the
        /// customer and warehouse, so productSetNid only names the set the caller sells from.
        /// </summary>
        public static Order PrepareNewOrder(MobileCache mobileCache, Customer customer, int productSetNid, int empNid, bool isPresell, bool isOffTruck, bool lookupPaymentTerms)
        {
            var orderNumber = mobileCache.GetNextAvailableOrderNumber(isPresell);
            var o = new Order(mobileCache.OrderCalculatorCache, orderNumber, true);
            o.ToCusNid = customer.RecNid;
            o.OrderedDate = DateTime.Now;
            o.ShippedDate = isPresell ? DateTime.Today.AddDays(1) : DateTime.Now;
            o.IsPresell = isPresell;
            o.IsOffTruck = isOffTruck;
            o.SlsEmpNid = empNid;
            o.DrvEmpNid = isOffTruck ? empNid : 0;
            o.EnteredDate = DateTime.Now;
            o.EnteredByNid = empNid;
            o.OrderType = isPresell ? eOrderType.FreshPresellOrder : eOrderType.FreshOfftruckOrder;
            o.IsTaxable = customer.IsTaxable;
            o.OrderCalculatorCache.CusNid = o.ToCusNid;
            o.OrderCalculatorCache.ShipDate = (sollevik.ShortDate)o.ShippedDate;
            o.OrderCalculatorCache.SlsEmpNid = o.SlsEmpNid;
            if (lookupPaymentTerms)
                o.LookupPaymentTerms();
            o.EndConstructor(true);
            return o;
        }
    }
}
