using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    // useful methods for Vend entry for a particular customer, to do the following:

    // 1) stuff that's changed locally, instead of just read-only values from the Handheld-Upload tables
    // 2) intelligent linking of VendMachines to EquipRecords, including with respect to multi assignments

    public class UpdatableCustomerRecord
    {
        MobileCache MobileCache;

        /// <summary>
        /// Reads return the value changed on the device if there is one, otherwise the downloaded
        /// value. Writes record a change tagged with the route employee.
        /// </summary>
        public UpdatableCustomerRecord(MobileCache MobileCache) { this.MobileCache = MobileCache; }

        public string GetOrderNote(int CusNid)
        {
            return MobileCache.GetMobileChangeValue(MobileChange.eChange.CustomerOrderNote, CusNid,
              MobileCache.MobileDownload.Customer(CusNid).OrderNote);
        }
        public void SetOrderNote(int CusNid, string OrderNote)
        {
            MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.CustomerOrderNote, CusNid, OrderNote, MobileCache.RouteEmpNid);
        }

        public string GetLiquorLicenseNumber(int CusNid)
        {
            return MobileCache.GetMobileChangeValue(MobileChange.eChange.CustomerLiquorLicenseNumber, CusNid,
              MobileCache.MobileDownload.Customer(CusNid).LiquorLicenseNumber);
        }
        public void SetLiquorLicenseNumber(int CusNid, string LiquorLicenseNumber)
        {
            MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.CustomerLiquorLicenseNumber, CusNid,
              LiquorLicenseNumber, MobileCache.RouteEmpNid);
        }

        public DateTime GetLiquorLicenseExpirationDate(int CusNid)
        {
            // The date travels as a yyyyMMdd string both ways, and ParseExact throws if a stored
            // change holds any other format.
            string s = MobileCache.GetMobileChangeValue(MobileChange.eChange.CustomerLiquorLicenseExpirationDate, CusNid,
              MobileCache.MobileDownload.Customer(CusNid).LiquorLicenseExpirationDate.ToString("yyyyMMdd"));

            return DateTime.ParseExact(s, "yyyyMMdd", null);
        }
        public void SetLiquorLicenseExpirationDate(int CusNid, DateTime LiquorLicenseExpirationDate)
        {
            MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.CustomerLiquorLicenseExpirationDate, CusNid,
              LiquorLicenseExpirationDate.ToString("yyyyMMdd"), MobileCache.RouteEmpNid);
        }

        public string GetLiquorLicenseTo(int CusNid)
        {
            // A null downloaded value becomes an empty string.
            return MobileCache.GetMobileChangeValue(MobileChange.eChange.CustomerLiquorLicenseTo, CusNid,
              MobileCache.MobileDownload.Customer(CusNid).LiquorLicenseTo ?? "");
        }

        // 17.04.6
        public void SetCustomerHasDraftBeerFlag(int CusNid, bool HasDraftBeer)
        {
            MobileCache.MobileUpload.AddMobileChangeValue(MobileDatabase.Upload.MobileChange.eChange.CustomerHasDraftBeerFlag, CusNid,
              HasDraftBeer ? "1" : "0", MobileCache.RouteEmpNid);
        }

        // 17.04.6
        public bool GetCustomerHasDraftBeerFlag(int CusNid)
        {
            string s = MobileCache.MobileDownload.Customer(CusNid).HasDraftBeer ? "1" : "0";
            // A stored change wins over the downloaded flag, and only "1" counts as true.
            string t = MobileCache.GetMobileChangeValue(MobileDatabase.Upload.MobileChange.eChange.CustomerHasDraftBeerFlag, CusNid, s);

            return t == "1";
        }

        // 17.08.4
        public IEnumerable<int> GetStopEquipNids(int cusNid)
        {
            // emps that may use stops: usually routemen, but potentially primaryorder emps for after-hours trucks..
            // ..but we don't allow use of stopnids across reps, so we're ok
            int EmpNid = SharedCache.LoggedInEmpNid;

            // Prefers the locally changed stop list over the downloaded one.
            var cr = MobileCache.MobileDownload.Customer(cusNid);
            string stopEquipNidsBlob = cr.StopEquipNidsBlob;
            string stopEquipNidsBlob2 = MobileCache.GetMobileChangeValue(MobileChange.eChange.StopEquipNids, cusNid, stopEquipNidsBlob);

            // Without a stop list, the order is whatever GetVendMachines returns for this
            // customer.
            if (string.IsNullOrEmpty(stopEquipNidsBlob2))
            {
                foreach (VendMachine vm in VendMachine.GetVendMachines(MobileCache, EmpNid, cusNid))
                {
                    yield return vm.EquipNid;
                }
            }
            else
            {
                // The list is comma-separated EquipNids. An empty item or any non-numeric text
                // makes int.Parse throw.
                int[] stopEquipNids = stopEquipNidsBlob2.Split(',').Select(x => int.Parse(x)).ToArray(); // equipnids actually in stop, including deleted ones

                // (EquipNid,CustomerId) of each assignment recorded in the customer's stop
                IEnumerable<IGrouping<int, int>> a = stopEquipNids.GroupBy(equipNid => MobileCache.MobileDownload.EquipmentRecord(equipNid).CusNid);

                // loop locations..
                foreach (IGrouping<int, int> assignments in a)
                {
                    // Groups take the order of first appearance in the stop list, so machines stay
                    // grouped by their assigned customer.
                    int CustomerIDAtEquipNid = assignments.Key;

                    // (EquipNid) of vending machines with the same CustomerID that are for LoggedInEmpNid per route setup..
                    // ..this is so new machines will get loaded in, even in existing customer's stop
                    List<int> equipNids = assignments.ToList(); // @ return order
                    foreach (VendMachine vm in VendMachine.GetVendMachines(MobileCache, EmpNid, CustomerIDAtEquipNid))
                    {
                        // New machines are added after the ones already in the stop, and
                        // duplicates are skipped.
                        if (!equipNids.Contains(vm.EquipNid))
                            equipNids.Add(vm.EquipNid);
                    }

                    // equipnids in that location
                    foreach (int equipNid in equipNids)
                    {
                        yield return equipNid;
                    }
                }
            }

        }

        // 17.08.4
        public void SetStopEquipNids(int cusNid, int[] equipNids)
        {
            // Stored in the format GetStopEquipNids splits on. An empty array stores an empty
            // string, which reads back as no stop list.
            string s = string.Join(",", equipNids.Select(x => x.ToString()).ToArray());
            MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.StopEquipNids, cusNid, s, MobileCache.RouteEmpNid);
        }
    }
}
