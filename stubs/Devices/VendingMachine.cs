// Stand-in for a vending machine's DEX port (EVA-DTS audit over the DEX link, ../shared/notes/dex.md), on the
// handheld's serial line: `mono Devices.exe vending PTYPATH [--serial S] [--model M] [--columns ID=PRICE:VENDS,...]
// [--sell ID=QTY,...]`. When the handheld asks to receive, it sends an EVA-DTS audit made from its own counters:
// ID1 serial and model, CA2/CA3 cash (each sale paid with whole-dollar bills to the stacker and coins to the cash
// box), PA1 column and price in cents, PA2 vends and their value since initialisation and since the last read, EA3
// number of reads, and G85. Each read is a new audit: the read count goes up, the since-last-read counters start over,
// and then the customers buy --sell (default 1=3,2=2,4=1) before the next visit. Columns default to
// 1=125:120,2=125:95,3=150:60,4=100:40 (price in cents, vends since initialisation).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Devices
{
    public class VendingMachine : DexDevice
    {
        public class Column
        {
            public string Id;
            public int Price;                 // cents
            public int Vends, Value;          // since initialisation
            public int IntervalVends, IntervalValue;   // since the last read
        }

        public readonly List<Column> Columns = new List<Column>();
        public readonly Dictionary<string, int> SalesBetweenReads = new Dictionary<string, int>();
        public string Serial { get; set; }
        public string Model { get; set; }
        public int Reads { get; private set; }

        long _cashToBox, _bills, _intervalCashToBox, _intervalBills;

        public VendingMachine(string portName, string serial, string model, string columns, string sales) : base(portName, serial.PadLeft(10, '0').Substring(0, 10))
        {
            Serial = serial;
            Model = model;
            foreach (var pair in Pairs(columns))
            {
                var priceAndVends = pair.Value.Split(':');
                var column = new Column { Id = pair.Key, Price = int.Parse(priceAndVends[0], CultureInfo.InvariantCulture) };
                Columns.Add(column);
                Sell(column, int.Parse(priceAndVends[1], CultureInfo.InvariantCulture));
            }
            foreach (var pair in Pairs(sales))
                SalesBetweenReads[pair.Key] = int.Parse(pair.Value, CultureInfo.InvariantCulture);
        }

        public VendingMachine(string portName, string[] options)
            : this(portName, Option(options, "serial", "0000501"), Option(options, "model", "VM-CS30"),
                  Option(options, "columns", "1=125:120,2=125:95,3=150:60,4=100:40"), Option(options, "sell", "1=3,2=2,4=1"))
        {
        }

        static IEnumerable<KeyValuePair<string, string>> Pairs(string list)
        {
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split('='))
                .Select(x => new KeyValuePair<string, string>(x[0], x[1]));
        }

        public override string ToString()
        {
            return string.Format("vending machine {0} {1} ({2} columns)", Model, Serial, Columns.Count);
        }

        /// <summary>
        /// Customers buy qty from the column, paying cash.
        /// </summary>
        public void Sell(Column column, int qty)
        {
            int value = qty * column.Price;
            column.Vends += qty;
            column.IntervalVends += qty;
            column.Value += value;
            column.IntervalValue += value;
            _bills += qty * (column.Price - column.Price % 100);
            _intervalBills += qty * (column.Price - column.Price % 100);
            _cashToBox += qty * (column.Price % 100);
            _intervalCashToBox += qty * (column.Price % 100);
        }

        protected override void Take(string peerId, string data)
        {
            Write("ignored {0} bytes from {1}: a vending machine only sends", data.Length, peerId);
        }

        protected override string Answer(string peerId)
        {
            Reads++;
            string audit = Audit();
            Write("audit {0}: {1}", Reads, string.Join(", ", Columns.Select(x => x.Id + " " + x.Vends)));
            foreach (var column in Columns)
                column.IntervalVends = column.IntervalValue = 0;
            _intervalCashToBox = _intervalBills = 0;
            foreach (var sale in SalesBetweenReads)
            {
                var column = Columns.FirstOrDefault(x => x.Id == sale.Key);
                if (column != null)
                    Sell(column, sale.Value);
            }
            return audit;
        }

        /// <summary>
        /// The EVA-DTS audit of the machine's counters now, one record a line.
        /// </summary>
        public string Audit()
        {
            var inv = CultureInfo.InvariantCulture;
            long intervalCash = _intervalCashToBox + _intervalBills;
            long cash = _cashToBox + _bills;
            var records = new List<string>
            {
                "ST*001*0001",
                string.Format(inv, "ID1*{0}*{1}*0001**{0}", Serial, Model),
                string.Format(inv, "CA1*C{0}*CHANGER*0001", Serial),
                string.Format(inv, "CA2*{0}*{1}*{2}*{3}", cash, Columns.Sum(x => x.Vends), intervalCash, Columns.Sum(x => x.IntervalVends)),
                string.Format(inv, "CA3*{0}*{1}*0*{2}*{3}*{4}*0*{5}", intervalCash, _intervalCashToBox, _intervalBills, cash, _cashToBox, _bills),
            };
            foreach (var column in Columns)
            {
                records.Add(string.Format(inv, "PA1*{0}*{1}", column.Id, column.Price));
                records.Add(string.Format(inv, "PA2*{0}*{1}*{2}*{3}", column.Vends, column.Value, column.IntervalVends, column.IntervalValue));
            }
            records.Add(string.Format(inv, "EA3*{0}*{1:yyMMdd}*{1:HHmm}", Reads, DateTime.Now));
            var text = new StringBuilder();
            foreach (var record in records)
                text.Append(record).Append("\r\n");
            string set = text.ToString();
            return string.Format("DXS*{0}*VA*V0/6*1\r\n", CommId) + set + "G85*" + CheckValue(set) + "\r\n"
                + string.Format(inv, "SE*{0}*0001\r\nDXE*1*1\r\n", records.Count + 2);
        }
    }
}
