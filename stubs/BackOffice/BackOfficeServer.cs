// Stand-in for the back office's web service that the handheld syncs with (004's H3.cs and MobileSync.cs): the
// h3.asmx methods and the u3.aspx uploads under http://127.0.0.1:PORT/eonetservice/, answered from the files in one
// folder. `mono BackOffice.exe PORT FOLDER` runs it until the process is killed; BackOfficeServer.Start hosts it in
// another program (tests). In FOLDER:
//   download.dat             the database RequestAndDownloadDatabase(ForEmpNid) sends, as is, as an attachment
//   inventory.txt            sellable inventory, lines WHSENID<TAB>ITEMNID<TAB>QTY (# starts a comment line)
//   upload {GUID}.txt        each upload received on u3.aspx, inflated; ProcessUpload counts its records
//   DEX Log {GUID}.txt       each DEX log received on u3.aspx with DEX=1, inflated
// Photos, documents, program update, goals and driver preorders get an empty answer; a method it does not know gets
// ASP.NET's "method name is not valid" fault. Logins are not checked.
//
// The sample route in data/ (download.dat in the plain UTF-8 download format; inventory.txt):
//   handheld 1 HH01: route employee 7, warehouse 1 MAIN, truck 1 TRK1, order numbers 1000-1399, transfer numbers
//     5000-5399, 2 price decimals; distributor DEX ids DUNS 987654321, comm ID SOLLEVIK01, location 0001.
//   employees: 7 JSMITH John Smith (driver and preseller, full-service vending), access password 1234;
//     8 MJONES Mary Jones (preseller), access password 5678.
//   customers: 101 CORNER Corner Market (price sheet STD, taxable, terms NET30, one open invoice 166.71, set up for
//     DEX: trading partner 1 MARKETCO, comm ID MARKET0101, DUNS 123456789, location 0101);
//     102 HARBOR Harbor Deli (STD, taxable, COD, two past-due invoices, 120.00); 103 WESTOFF Westside Office
//     (price sheet OFFICE, STD + 10%, not taxable, NET30, vending machine 501).
//   items (STD price, UPC): 1001 COLA24 Cola 12oz can 24pk 15.99 049000000443 (also 049000050103), 1002 DCOLA24
//     Diet Cola 15.99 049000000450, 1003 LEMLIME20 24.00 049000012781, 1004 WATER24 6.99 012000001291,
//     1005 ORANGE2L 11.50 078000003154, 1006 TEA12 14.25 012000161155; deposit 1.20 a case on 1001 and 1002;
//     sales tax 7.25% (tax area 1; 1006 has no tax class, so is not taxed); promotions for all three customers:
//     1 COLADEAL 1.00 off on 1001 and 1002, 2 ORANGEDEAL 0.50 off on 1005 from 5 cases on.
//   101 is split into invoices by payment terms: product set 1 TEA (1006) on COD; 102 may not buy 1005 (blacklisted).
//   schedule: 101, 102, 103 every day, 102, 101, 103 on Mondays; to-do events for employee 7; AR and item history.
//   vending machine 501 VM-501 at 103: columns 1-4 holding items 1001-1004 (par 20, 20, 16, 24; price 1.50, 1.50,
//     2.00, 1.25; levels 12, 9, 10, 15), a cash meter at 452.50 and a unit meter at 3120 vends @ 1.50, planogram 1 PLAN-A.
//   UX survey 1 Cooler check (customers 101, 102); truck inspection items 1-3 in 2 categories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace BackOffice
{
    public class BackOfficeServer : IDisposable
    {
        public const string DownloadFileName = "download.dat";
        public const string InventoryFileName = "inventory.txt";
        /// <summary>
        /// Version the handheld reads with GetWebServiceVersion; 15.7.8.0 and later select the
        /// RequestAndDownloadDatabase methods.
        /// </summary>
        public const string WebServiceVersion = "15.7.8.0";

        private const string ReplyStart = @"<string xmlns=""http://sollevik.com/"">";
        private const string ReplyEnd = @"</string>";

        private readonly HttpListener _listener;
        private readonly Thread _thread;
        private bool _stopped;

        /// <summary>
        /// The folder the download and inventory are read from and the uploads are stored in.
        /// </summary>
        public string Folder { get; private set; }
        public int Port { get; private set; }
        /// <summary>
        /// When set, one line per request is written here.
        /// </summary>
        public TextWriter Log { get; set; }

        private BackOfficeServer(int port, string folder)
        {
            Port = port;
            Folder = Path.GetFullPath(folder);
            _listener = new HttpListener();
            _listener.Prefixes.Add(String.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "BackOffice" };
            _thread.Start();
        }

        /// <summary>
        /// Starts answering on 127.0.0.1:port from the files in folder; Dispose (or Stop) ends it.
        /// </summary>
        public static BackOfficeServer Start(int port, string folder)
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);
            return new BackOfficeServer(port, folder);
        }

        public void Stop()
        {
            lock (_listener)
            {
                if (_stopped) return;
                _stopped = true;
                _listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !Int32.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: BackOffice.exe PORT FOLDER");
                return 2;
            }
            var server = Start(port, args[1]);
            server.Log = Console.Out;
            Console.WriteLine("BackOffice answering on http://127.0.0.1:{0}/eonetservice/ from {1}", port, server.Folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            var log = Log;
            try
            {
                const string h3 = "/eonetservice/h3.asmx/";
                if (path.StartsWith(h3, StringComparison.OrdinalIgnoreCase))
                {
                    var method = path.Substring(h3.Length);
                    var form = ParseForm(request.HttpMethod == "POST" ? ReadBody(request) : request.Url.Query.TrimStart('?'));
                    CallMethod(method, form, response);
                }
                else if (path.Equals("/eonetservice/u3.aspx", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
                {
                    ReceiveUpload(ParseForm(request.Url.Query.TrimStart('?')), request, response);
                }
                else
                {
                    SendText(response, 404, "text/plain", "Not found: " + path);
                }
            }
            catch (Exception ex)
            {
                try { SendText(response, 500, "text/plain", ex.ToString()); } catch { }
            }
            finally
            {
                if (log != null)
                {
                    lock (log) log.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, request.HttpMethod, path, response.StatusCode);
                }
                try { response.Close(); } catch { }
            }
        }

        private void CallMethod(string method, Dictionary<string, string> form, HttpListenerResponse response)
        {
            switch (method)
            {
                case "RequestServerTime":
                    SendReply(response, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
                    break;
                case "GetWebServiceVersion":
                    SendReply(response, WebServiceVersion);
                    break;
                case "Ping":
                case "Logout":
                    SendReply(response, "OK");
                    break;
                case "RequestAndDownloadDatabase":
                case "RequestAndDownloadDatabaseForEmpNid":
                    SendDownload(response);
                    break;
                case "RequestItemPhotos":
                case "RequestMobileDocuments":
                case "RequestMobileApplicationUpdate":
                    SendReply(response, "");
                    break;
                case "GetGoalsForEmpNid":
                    SendReply(response, "<Goal></Goal>");
                    break;
                case "GetLatestDriverPeorders":
                    SendReply(response, "<Preorder></Preorder>");
                    break;
                case "GetSellableInventory":
                    SendReply(response, GetSellableInventory(Field(form, "whseNidList")));
                    break;
                case "ProcessUpload":
                    SendReply(response, ProcessUpload(Field(form, "GuidUploadedFileName")));
                    break;
                default:
                    // What ASP.NET answers for a method the service does not have; MobileSync looks for this text.
                    SendText(response, 500, "text/plain; charset=utf-8",
                        "System.InvalidOperationException: " + method + " Web Service method name is not valid.");
                    break;
            }
        }

        private void SendDownload(HttpListenerResponse response)
        {
            var file = Path.Combine(Folder, DownloadFileName);
            if (!File.Exists(file))
            {
                SendReply(response, "MessageException: No database for this handheld");
                return;
            }
            var bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentType = "application/octet-stream";
            response.AddHeader("Content-Disposition", "attachment; filename=" + DownloadFileName);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// u3.aspx: the body is the raw Deflate of an upload (or of a DEX log with DEX=1); it is stored inflated under
        /// its GUID and answered OK, after which the handheld calls ProcessUpload.
        /// </summary>
        private void ReceiveUpload(Dictionary<string, string> query, HttpListenerRequest request, HttpListenerResponse response)
        {
            var guid = UploadGuid(Field(query, "Guid"));
            var isDexLog = Field(query, "DEX") == "1";
            var file = Path.Combine(Folder, String.Format(isDexLog ? "DEX Log {0}.txt" : "upload {0}.txt", guid));
            byte[] inflated;
            try
            {
                using (var deflate = new DeflateStream(request.InputStream, CompressionMode.Decompress))
                using (var ms = new MemoryStream())
                {
                    deflate.CopyTo(ms);
                    inflated = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                SendText(response, 200, "text/html; charset=utf-8", "Upload could not be inflated: " + ex.Message);
                return;
            }
            File.WriteAllBytes(file, inflated);
            SendText(response, 200, "text/html; charset=utf-8", "OK");
        }

        /// <summary>
        /// Reads back the upload stored under this GUID and answers how many records it holds: every non-empty line
        /// after the first (the status and GUID line).
        /// </summary>
        private string ProcessUpload(string guidText)
        {
            var file = Path.Combine(Folder, String.Format("upload {0}.txt", UploadGuid(guidText)));
            if (!File.Exists(file)) return "MessageException: Upload " + guidText + " was not received";
            var lines = File.ReadAllText(file, Encoding.UTF8).Split('\n');
            var records = lines.Skip(1).Count(x => x.Trim('\r', '\0').Length > 0);
            return String.Format(CultureInfo.InvariantCulture, "{0} records read", records);
        }

        /// <summary>
        /// The upload's name in the folder: the GUID the handheld sent, letters, digits and '-' only.
        /// </summary>
        private static string UploadGuid(string text)
        {
            var name = new string((text ?? "").Where(c => c < 128 && (Char.IsLetterOrDigit(c) || c == '-')).ToArray());
            if (name.Length == 0) throw new ArgumentException("No upload GUID: " + text);
            return name;
        }

        /// <summary>
        /// The inventory file's quantities for the warehouses asked for, in the handheld's blob form: "5w" starts
        /// warehouse 5, "12i" sets the item, "10q" (or "10Q", negative) gives its quantity and moves on to the next item.
        /// </summary>
        private string GetSellableInventory(string whseNidList)
        {
            var wanted = (whseNidList ?? "").Split(',').Where(x => x.Trim().Length > 0).Select(x => Int32.Parse(x.Trim(), CultureInfo.InvariantCulture)).Distinct().ToList();
            var file = Path.Combine(Folder, InventoryFileName);
            var rows = new List<int[]>();
            if (File.Exists(file))
            {
                foreach (var line in File.ReadAllLines(file))
                {
                    var fields = line.Split('\t');
                    if (line.StartsWith("#") || fields.Length < 3) continue;
                    rows.Add(fields.Take(3).Select(x => Int32.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray());
                }
            }
            var sb = new StringBuilder();
            foreach (var whseNid in wanted)
            {
                var items = rows.Where(x => x[0] == whseNid).GroupBy(x => x[1]).OrderBy(x => x.Key).ToList();
                if (items.Count == 0) continue;
                sb.Append(whseNid).Append('w');
                var nextItemNid = -1;
                foreach (var item in items)
                {
                    if (item.Key != nextItemNid) sb.Append(item.Key).Append('i');
                    var qty = item.Last()[2];
                    sb.Append(Math.Abs(qty)).Append(qty < 0 ? 'Q' : 'q');
                    nextItemNid = item.Key + 1;
                }
            }
            return sb.ToString();
        }

        private static string Field(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in body.Split('&'))
            {
                if (pair.Length == 0) continue;
                var eq = pair.IndexOf('=');
                var name = Unescape(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? "" : Unescape(pair.Substring(eq + 1));
                if (form.ContainsKey(name)) form[name] += "," + value; // repeated fields (RowVersion) join like ASP.NET's
                else form[name] = value;
            }
            return form;
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>
        /// A web-service answer: the value XML-escaped inside the string element; an empty value as the self-closing
        /// element.
        /// </summary>
        private static void SendReply(HttpListenerResponse response, string value)
        {
            var body = @"<?xml version=""1.0"" encoding=""utf-8""?>" + "\r\n" + (String.IsNullOrEmpty(value)
                ? @"<string xmlns=""http://sollevik.com/"" />"
                : ReplyStart + value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + ReplyEnd);
            SendText(response, 200, "text/xml; charset=utf-8", body);
        }

        private static void SendText(HttpListenerResponse response, int status, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
