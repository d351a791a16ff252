/*
 * Builds display text about a customer's contacts. The constructor copies a downloaded contact
 * record into editable properties. The static helpers make role and info captions.
 * GetEmployeeRoleTexts sorts an employee's assignments, then sends each through GetSingleRoleText.
 * GetSingleRoleText picks a localized label and appends a product-class suffix from the sales or
 * driver helper. The sales helper reads the customer's per-class seller numbers, the driver helper
 * reads the employee's truck class bits, and both look up class names through the cache's
 * MobileDownload.
 */
using MobileDatabase.Download;
using System;
using System.Linq;
using System.Collections.Generic;
using sollevik;
namespace MobileDatabase
{
    public class MobileContact
    {
        public string Name { get; set; }
        public string Role { get; set; }
        public string AdditionalInfo { get; set; }
        public string PrimaryPhoneNumber { get; set; }
        public string PrimaryPhoneDescription { get; set; }
        public string SecondaryPhoneNumber { get; set; }
        public string SecondaryPhoneDescription { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// The constructor never sets this; it stays null unless a caller assigns it.
        /// </summary>
        public UpdatableContactRecord CustomerContactOrNull { get; set; }
        public Employee EmployeeContactOrNull { get; set; }

        /// <summary>
        /// A downloaded contact of a customer, with the employee the contact is (null when none).
        /// </summary>
        public MobileContact(ContactRecord contact, Employee employee)
        {
            // Only the name, title, both phone numbers and the email are copied; AdditionalInfo,
            // both phone descriptions and CustomerContactOrNull stay null.
            Name = contact.ContactName;
            Role = contact.ContactTitle;
            PrimaryPhoneNumber = contact.PhoneNumber;
            SecondaryPhoneNumber = contact.PhoneNumber2;
            EmailAddress = contact.Email;
            EmployeeContactOrNull = employee;
        }

        /// <summary>
        /// Joins localized flag captions in a fixed order, then the contact note, with ", ". For
        /// example, OrdersFlag and PaymentsFlag set with note "Back door" give "Can order,
        /// Payables, Back door" in translated form; no flags and an empty note give an empty
        /// string. The record must not be null.
        /// </summary>
        public static string GetCustomerAdditionalInfo(UpdatableContactRecord customerContact)
        {
            List<string> result = new List<string>();
            if (customerContact.OrdersFlag)
                result.Add(eoLocale.GetText("Can order"));
            if (customerContact.DecisionMakerFlag)
                result.Add(eoLocale.GetText("Can decide"));
            if (customerContact.PaymentsFlag)
                result.Add(eoLocale.GetText("Payables"));
            if (customerContact.ServiceFlag)
                result.Add(eoLocale.GetText("Service"));
            // The note is appended as entered, untranslated, after the flag captions.
            if (!string.IsNullOrEmpty(customerContact.ContactNote))
                result.Add(customerContact.ContactNote);
            string resultText = string.Join(", ", result.ToArray());
            return resultText;
        }

        /// <summary>
        /// At least one assignment is required: indexing the first element of an empty sequence
        /// throws. Assignments are sorted by their Task value, so the lowest-valued task becomes
        /// the primary role. The rest are joined with "; ", which gives an empty string when there
        /// is only one assignment.
        /// </summary>
        public static void GetEmployeeRoleTexts(MobileCache cache, Customer customer, Employee employee, IEnumerable<CusEvent> assignments, out string primaryRoleText, out string otherRolesText)
        {
            // OrderBy is stable, so assignments with equal tasks keep their input order.
            CusEvent[] orderedAssignments = assignments.OrderBy(assignment => assignment.Task).ToArray();
            CusEvent firstAssignment = orderedAssignments[0];
            IEnumerable<CusEvent> remainingAssignments = orderedAssignments.Skip(1);
            primaryRoleText = GetSingleRoleText(cache, customer, employee, firstAssignment);
            otherRolesText = string.Join("; ", remainingAssignments.Select(assignment => GetSingleRoleText(cache, customer, employee, assignment)).ToArray());
        }

        /// <summary>
        /// The three selling tasks get the sales suffix, and the three driving tasks get the driver
        /// suffix. Merchandiser gets no suffix. Any other task value throws, which also aborts
        /// GetEmployeeRoleTexts.
        /// </summary>
        private static string GetSingleRoleText(MobileCache cache, Customer customer, Employee employee, CusEvent assignment)
        {
            switch (assignment.Task)
            {
                case eTask.Presell: // Sales Rep.
                    string salesText = eoLocale.GetText("Sales rep") + GetSalesProductClassesText(cache, customer, employee);
                    return salesText;
                case eTask.InsideSales: // Inside
                    string inSalesText = eoLocale.GetText("Inside sales rep") + GetSalesProductClassesText(cache, customer, employee);
                    return inSalesText;
                case eTask.OffTruck: // Off-Truck
                    string offTruckText = eoLocale.GetText("Off-truck sales") + GetSalesProductClassesText(cache, customer, employee);
                    return offTruckText;
                case eTask.DeliverPresoldOrder: // Driver
                    string driverText = eoLocale.GetText("Delivery driver") + GetDriverProductClassesText(cache, customer, employee);
                    return driverText;
                case eTask.AlternateDeliveryDriver: // Alt.
                    string altDriverText = eoLocale.GetText("Alternate driver") + GetDriverProductClassesText(cache, customer, employee);
                    return altDriverText;
                case eTask.Merchandiser: // Merchandiser
                    string merchandiserText = eoLocale.GetText("Merchandiser");
                    return merchandiserText;
                case eTask.VendingDriver: // Vend Driver
                    string vendDriverText = eoLocale.GetText("Vend driver") + GetDriverProductClassesText(cache, customer, employee);
                    return vendDriverText;
                default:
                    throw new Exception("Unrecognized value: " + assignment.Task);
            }
        }

        /// <summary>
        /// A customer's main seller gets only " - Main seller". Otherwise product classes 1 to 10
        /// are checked, and the names of those whose seller number matches the employee are listed.
        /// Example: matches on classes 2 and 5 give " - Name2, Name5"; no match returns an empty
        /// string, leaving the label bare.
        /// </summary>
        private static string GetSalesProductClassesText(MobileCache cache, Customer customer, Employee employee)
        {
            const int ProductClassCount = 10;
            bool isMainSeller = customer.SlsEmpNid == employee.RecNid;
            if (isMainSeller)
                return eoLocale.GetText(" - Main seller");
            List<string> productClassNames = new List<string>();
            for (int index = 0; index < ProductClassCount; index++)
            {
                // Product class numbers are 1-based while the loop index starts at 0.
                int productClassNumber = index + 1;
                int productClassSalesEmpNid = customer.GetSlsEmpNid(productClassNumber);
                if (productClassSalesEmpNid == employee.RecNid)
                {
                    // If the name lookup throws, that class is left out and the loop goes on with
                    // the next class.
                    try
                    {
                        productClassNames.Add(cache.MobileDownload.ProductClass(productClassNumber).RecName);
                    }
                    catch { }
                }
            }
            if (productClassNames.Any())
                return " - " + string.Join(", ", productClassNames.ToArray());
            else
                return string.Empty;
        }

        /// <summary>
        /// A customer's main driver gets only " - Main driver". Otherwise the employee's truck, if
        /// any, supplies a bit per product class, and the set classes are listed the same way as
        /// for sellers.
        /// </summary>
        private static string GetDriverProductClassesText(MobileCache cache, Customer customer, Employee employee)
        {
            const int ProductClassCount = 10;
            bool isMainDriver = customer.DriverNid == employee.RecNid;
            if (isMainDriver)
                return eoLocale.GetText(" - Main driver");
            // A truck number of 0 skips the truck lookup, so the result is an empty string.
            if (employee.TrkNid != 0)
            {
                MobileDatabase.Download.Truck truck = cache.MobileDownload.Truck(employee.TrkNid);
                List<string> productClassNames = new List<string>();
                bool[] productClassBits = truck.GetAllProductClassBits();
                for (int index = 0; index < ProductClassCount; index++)
                {
                    int productClassNumber = index + 1;
                    // The bit array is indexed by class number 1 to 10, so it needs at least 11
                    // entries, and entry 0 is never read.
                    if (productClassBits[productClassNumber])
                    {
                        try
                        {
                            productClassNames.Add(cache.MobileDownload.ProductClass(productClassNumber).RecName);
                        }
                        catch { }
                    }
                }
                if (productClassNames.Any())
                    return " - " + string.Join(", ", productClassNames.ToArray());
            }
            // Reached both with no truck and with a truck whose classes 1 to 10 are all unset.
            return string.Empty;
        }
    }
}
