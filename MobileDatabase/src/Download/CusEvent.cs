/*
 * Holds one recurring customer task: the weekdays it falls on, its place in a multi-week cycle,
 * and the employee and optional equipment assigned. For presold deliveries and alternate delivery
 * drivers, the constructor works out which product classes can be delivered. It starts from the
 * customer's class bits and, when the employee has a truck, keeps only the bits that truck also
 * has. IsScheduled tests one date against the weekday flags and the cycle week.
 * GetNextScheduleDateAfter steps forward a day at a time and asks IsScheduled about each day.
 */
using System;


namespace MobileDatabase.Download
{
    public class CusEvent
    {
        /// <summary>
        /// Cycle weeks are counted from this date, which is a Monday, so each cycle week runs
        /// Monday to Sunday; changing it shifts every multi-week schedule.
        /// </summary>
        static DateTime cycleBaseDate = new DateTime(1990, 1, 1);

        sollevik.eTask task;
        bool monday;
        bool tuesday;
        bool wednesday;
        bool thursday;
        bool friday;
        bool saturday;
        bool sunday;
        int cycleLength;
        int weekOfCycle;
        int empNid;
        int? equipNid;

        /// <summary>
        /// Set only for delivery tasks in the constructor; for every other task all ten stay false.
        /// </summary>
        bool deliveryProductClassBit1;
        bool deliveryProductClassBit2;
        bool deliveryProductClassBit3;
        bool deliveryProductClassBit4;
        bool deliveryProductClassBit5;
        bool deliveryProductClassBit6;
        bool deliveryProductClassBit7;
        bool deliveryProductClassBit8;
        bool deliveryProductClassBit9;
        bool deliveryProductClassBit10;


        public sollevik.eTask Task { get { return task; } }
        public bool Monday { get { return monday; } }
        public bool Tuesday { get { return tuesday; } }
        public bool Wednesday { get { return wednesday; } }
        public bool Thursday { get { return thursday; } }
        public bool Friday { get { return friday; } }
        public bool Saturday { get { return saturday; } }
        public bool Sunday { get { return sunday; } }
        public int CycleLength { get { return cycleLength; } }
        public int WeekOfCycle { get { return weekOfCycle; } }
        public int EmpNid { get { return empNid; } }
        public int? EquipNid { get { return equipNid; } }

        public CusEvent(MobileDownload mobileDownload, Customer customer, sollevik.eTask task, bool monday, bool tuesday,
            bool wednesday, bool thursday, bool friday, bool saturday, bool sunday, int cycleLength, int weekOfCycle,
            int empNid, int? equipNid)
        {
            this.task = task;
            this.monday = monday;
            this.tuesday = tuesday;
            this.wednesday = wednesday;
            this.thursday = thursday;
            this.friday = friday;
            this.saturday = saturday;
            this.sunday = sunday;
            this.cycleLength = cycleLength;
            this.weekOfCycle = weekOfCycle;
            this.empNid = empNid;
            this.equipNid = equipNid;

            // Only these two task kinds get product class bits; the remaining steps of the
            // constructor are skipped for all others.
            if (task == sollevik.eTask.DeliverPresoldOrder || task == sollevik.eTask.AlternateDeliveryDriver)
            {
                deliveryProductClassBit1 = customer.ProductClassBit1;
                deliveryProductClassBit2 = customer.ProductClassBit2;
                deliveryProductClassBit3 = customer.ProductClassBit3;
                deliveryProductClassBit4 = customer.ProductClassBit4;
                deliveryProductClassBit5 = customer.ProductClassBit5;
                deliveryProductClassBit6 = customer.ProductClassBit6;
                deliveryProductClassBit7 = customer.ProductClassBit7;
                deliveryProductClassBit8 = customer.ProductClassBit8;
                deliveryProductClassBit9 = customer.ProductClassBit9;
                deliveryProductClassBit10 = customer.ProductClassBit10;
                // A customer with no class bit set counts as taking every class, so only the truck
                // filter below can narrow the result.
                if (!deliveryProductClassBit1 && !deliveryProductClassBit2 && !deliveryProductClassBit3 &&
                    !deliveryProductClassBit4 && !deliveryProductClassBit5 && !deliveryProductClassBit6 &&
                    !deliveryProductClassBit7 && !deliveryProductClassBit8 && !deliveryProductClassBit9 &&
                    !deliveryProductClassBit10)
                {
                    deliveryProductClassBit1 = true;
                    deliveryProductClassBit2 = true;
                    deliveryProductClassBit3 = true;
                    deliveryProductClassBit4 = true;
                    deliveryProductClassBit5 = true;
                    deliveryProductClassBit6 = true;
                    deliveryProductClassBit7 = true;
                    deliveryProductClassBit8 = true;
                    deliveryProductClassBit9 = true;
                    deliveryProductClassBit10 = true;
                }
                var employee = mobileDownload.Employee(empNid);
                // A TrkNid of 0 means the employee has no truck, and the bits stay as derived from
                // the customer.
                if (employee.TrkNid != 0)
                {
                    var truck = mobileDownload.Truck(employee.TrkNid);
                    // A bit stays true only if both the customer and the truck have it. For
                    // example, customer bits 1 and 3 with a truck carrying only class 3 leave just
                    // bit 3.
                    deliveryProductClassBit1 &= truck.ProductClassBit1;
                    deliveryProductClassBit2 &= truck.ProductClassBit2;
                    deliveryProductClassBit3 &= truck.ProductClassBit3;
                    deliveryProductClassBit4 &= truck.ProductClassBit4;
                    deliveryProductClassBit5 &= truck.ProductClassBit5;
                    deliveryProductClassBit6 &= truck.ProductClassBit6;
                    deliveryProductClassBit7 &= truck.ProductClassBit7;
                    deliveryProductClassBit8 &= truck.ProductClassBit8;
                    deliveryProductClassBit9 &= truck.ProductClassBit9;
                    deliveryProductClassBit10 &= truck.ProductClassBit10;
                }
            }
        }

        /// <summary>
        /// True when at least one weekday is set, whatever the cycle.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return monday | tuesday | wednesday | thursday | friday | saturday | sunday;
            }
        }

        /// <summary>
        /// Checks the days after date, never date itself, for one full cycle: max(CycleLength, 1) *
        /// 7 days, so a cycle of 3 checks 21 days. It returns DateTime.MaxValue if none match, for
        /// example when IsActive is false.
        /// </summary>
        public DateTime GetNextScheduleDateAfter(DateTime date)
        {
            for (int i = 0; i < Math.Max(CycleLength, 1) * 7; i++)
            {
                date = date.AddDays(1);
                if (IsScheduled(date))
                {
                    return date;
                }
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Whole days since cycleBaseDate become whole weeks, wrapped into 1..cycleLength. For
        /// example, with cycleLength 2, 1990-01-15 is 14 days and 2 weeks on, giving 1 + 2 % 2 = 1.
        /// Its only caller uses it only when cycleLength &gt; 1, so the modulo never divides by
        /// zero.
        /// </summary>
        private int GetWeekOfCycle(DateTime date)
        {
            int numDays = date.Subtract(cycleBaseDate).Days;
            int numWeeks = numDays / 7;
            int result = 1 + (numWeeks % cycleLength);

            return result;
        }

        public bool IsScheduled(DateTime date)
        {
            // Cycles of 0 or 1 week skip the week test and repeat every week.
            if (cycleLength > 1 && weekOfCycle != GetWeekOfCycle(date))
            {
                return false;
            }
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return monday;
                case DayOfWeek.Tuesday:
                    return tuesday;
                case DayOfWeek.Wednesday:
                    return wednesday;
                case DayOfWeek.Thursday:
                    return thursday;
                case DayOfWeek.Friday:
                    return friday;
                case DayOfWeek.Saturday:
                    return saturday;
                case DayOfWeek.Sunday:
                    return sunday;
            }
            // Reached only if DayOfWeek held a value outside its seven members.
            throw new ApplicationException();
        }
    }
} //mobdb
