// Stand-in for a store's DEX receiver at the back door (UCS over DEX, ../shared/notes/dex.md), on the handheld's
// serial line: `mono Devices.exe dexstore PTYPATH [--id COMMID] [--line SEQ] [--less N] [--nak N] [--mute]`.
// It takes the handheld's 894 delivery invoices and checks each transaction's G85 integrity check value (CRC-16
// of the text from ST up to G85) and G86 key check; when the handheld then asks to receive, it answers with an 895
// for each invoice, echoing the invoice's check value in G87, where the first invoice's line SEQ (default 1) is
// counted N (default 1) short, as a receiver adjusts a quantity at the back door. It takes the handheld's final 895,
// checking that each G87 echoes the check value of the store's 895, and acknowledges it with a plain 895 when asked
// again. An invoice that fails its checks gets "04" (nothing to send) instead of an 895. --nak N refuses the next N
// blocks (a noisy line); --mute acks the handheld's header and never answers (a hung receiver).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Devices
{
    public class DexStore : DexDevice
    {
        /// <summary>
        /// One transaction set (ST ... SE) as received.
        /// </summary>
        public class Transaction
        {
            public string Type;            // 894 or 895
            public string Kind;            // D delivery, C credit (return)
            public string OrderNumber;     // G82-03 or G87-04
            public string EchoedCheckValue; // G87-05: the check value of the document answered
            public int AdjustmentNumber;   // G87-06
            public string CheckValue;      // G85
            public string ComputedCheckValue;
            public bool KeyChecks = true;  // G86: the CRC of the key matches
            public List<string[]> Lines = new List<string[]>();   // G83 segments

            public bool Checks { get { return CheckValue == ComputedCheckValue && KeyChecks; } }
        }

        public int AdjustedLine { get; set; }
        public int Shortage { get; set; }

        /// <summary>
        /// Every document taken from the handheld, in order.
        /// </summary>
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// Every 895 sent, in order.
        /// </summary>
        public readonly List<string> Sent = new List<string>();

        /// <summary>
        /// The check values of the store's 895s by order number, to match the handheld's final 895 against.
        /// </summary>
        readonly Dictionary<string, string> _answerCheckValues = new Dictionary<string, string>();

        /// <summary>
        /// The final 895s taken whose G87 echoed the store's check value and whose own checks passed.
        /// </summary>
        public readonly List<Transaction> AcceptedFinals = new List<Transaction>();

        string _pending;
        int _controlNumber = 1;
        int _transmissions;

        public DexStore(string portName, string commId, int adjustedLine, int shortage) : base(portName, commId)
        {
            AdjustedLine = adjustedLine;
            Shortage = shortage;
        }

        public DexStore(string portName, string[] options)
            : this(portName, Option(options, "id", "STORE00001"), int.Parse(Option(options, "line", "1")), int.Parse(Option(options, "less", "1")))
        {
            BlocksToRefuse = int.Parse(Option(options, "nak", "0"));
            Mute = options.Contains("--mute");
        }

        public override string ToString()
        {
            return string.Format("DEX store receiver {0} (line {1} counted {2} short)", CommId, AdjustedLine, Shortage);
        }

        protected override void Take(string peerId, string data)
        {
            Received.Add(data);
            var sets = Parse(data);
            foreach (var t in sets)
                Write("{0} {1} order {2}: {3} lines, G85 {4} {5}{6}", t.Type, t.Kind, t.OrderNumber, t.Lines.Count, t.CheckValue,
                    t.CheckValue == t.ComputedCheckValue ? "checks" : "is wrong (computed " + t.ComputedCheckValue + ")", t.KeyChecks ? "" : ", G86 is wrong");
            if (sets.Count == 0 || sets.Any(x => !x.Checks))
            {
                _pending = null;
                return;
            }
            if (sets[0].Type == "894")
            {
                _pending = Adjust(peerId, sets);
                return;
            }
            foreach (var t in sets)
            {
                string mine;
                bool echoes = _answerCheckValues.TryGetValue(t.OrderNumber, out mine) && mine == t.EchoedCheckValue;
                Write("final 895 order {0}, adjustment {1}: {2}", t.OrderNumber, t.AdjustmentNumber, echoes ? "answers the store's 895" : "does not echo the store's check value");
                if (echoes)
                    AcceptedFinals.Add(t);
            }
            _pending = Envelope(peerId, sets.Select(t => Transaction895(t.Kind, t.OrderNumber, t.CheckValue, t.AdjustmentNumber, null)));
        }

        protected override string Answer(string peerId)
        {
            if (_pending != null)
                Sent.Add(_pending);
            return _pending;
        }

        /// <summary>
        /// The 895s answering an 894: the first invoice holding line AdjustedLine gets that line's quantity counted
        /// Shortage short; the others are accepted as they are.
        /// </summary>
        string Adjust(string peerId, List<Transaction> invoices)
        {
            bool adjusted = false;
            var sets = new List<string>();
            foreach (var invoice in invoices)
            {
                string[] line = adjusted ? null : invoice.Lines.FirstOrDefault(x => x[1] == AdjustedLine.ToString(CultureInfo.InvariantCulture));
                string g89 = null;
                if (line != null)
                {
                    adjusted = true;
                    int qty = int.Parse(line[2], CultureInfo.InvariantCulture);
                    int counted = Math.Max(0, qty - Shortage);
                    // G83: seq, qty, pack, retail UPC (4010) or "" UP UPC (5010), case UPC (4010), price, packs, name, UP, case UPC (5010).
                    string retailUpc = line[4] != "" ? line[4] : line[6];
                    string caseUpc = line[7] != "" ? line[7] : (line.Length > 12 ? line[12] : "");
                    g89 = string.Join("*", "G89", line[1], counted.ToString(CultureInfo.InvariantCulture), line[3], retailUpc, "", "", caseUpc, line[8]);
                    Write("order {0} line {1}: {2} delivered, {3} counted", invoice.OrderNumber, line[1], qty, counted);
                }
                sets.Add(Transaction895(invoice.Kind, invoice.OrderNumber, invoice.CheckValue, 1, g89));
            }
            return Envelope(peerId, sets);
        }

        string Transaction895(string kind, string orderNumber, string echoedCheckValue, int adjustmentNumber, string g89)
        {
            string ctl = (_controlNumber++).ToString("0000", CultureInfo.InvariantCulture);
            var segments = new List<string> { "ST*895*" + ctl, string.Join("*", "G87", "R", kind, orderNumber, echoedCheckValue, adjustmentNumber.ToString(CultureInfo.InvariantCulture)) };
            if (g89 != null)
                segments.AddRange(new[] { "LS*0100", g89, "LE*0100" });
            var text = new StringBuilder();
            foreach (var segment in segments)
                text.Append(segment).Append("\r\n");
            string checkValue = CheckValue(text.ToString());
            _answerCheckValues[orderNumber] = checkValue;
            text.Append("G85*").Append(checkValue).Append("\r\n");
            text.AppendFormat("SE*{0}*{1}\r\n", segments.Count + 2, ctl);
            return text.ToString();
        }

        string Envelope(string peerId, IEnumerable<string> sets)
        {
            var list = sets.ToList();
            int transmission = ++_transmissions;
            return string.Format("DXS*{0}*DX*005010UCS*{1}*{2}*P\r\n", CommId, transmission, peerId) + string.Concat(list)
                + string.Format("DXE*{0}*{1}\r\n", transmission, list.Count);
        }

        /// <summary>
        /// The transaction sets of a document, each with its check values computed over the text as received.
        /// </summary>
        public static List<Transaction> Parse(string document)
        {
            var sets = new List<Transaction>();
            Transaction t = null;
            int setStart = 0;
            for (int pos = 0; pos < document.Length; )
            {
                int lineStart = pos;
                pos = document.IndexOf('\n', pos);
                pos = pos < 0 ? document.Length : pos + 1;
                string[] e = document.Substring(lineStart, pos - lineStart).Trim().Split('*');
                if (t == null && e[0] != "ST")
                    continue;
                switch (e[0])
                {
                    case "ST":
                        t = new Transaction { Type = e[1] };
                        setStart = lineStart;
                        break;
                    case "G82":
                        t.Kind = e[1];
                        t.OrderNumber = e[2];
                        break;
                    case "G87":
                        t.Kind = e[2];
                        t.OrderNumber = e[3];
                        t.EchoedCheckValue = e[4];
                        t.AdjustmentNumber = int.Parse(e[5], CultureInfo.InvariantCulture);
                        break;
                    case "G83":
                        t.Lines.Add(e);
                        break;
                    case "G86":
                        t.KeyChecks = e[1] == CheckValue(e[2]);
                        break;
                    case "G85":
                        t.CheckValue = e[1];
                        t.ComputedCheckValue = CheckValue(document.Substring(setStart, lineStart - setStart));
                        break;
                    case "SE":
                        sets.Add(t);
                        t = null;
                        break;
                }
            }
            return sets;
        }
    }
}
