/*
 * Holds a table of customer labels with their web server addresses, and calls a remote ASMX
 * service under /eonetservice/r1.asmx on a given address. Each site-level method takes an address
 * string that may end in ':port' and splits off the port. It then sends a form-encoded POST
 * through GetHtml, where HtmlHelper builds and writes the request and GetHtmlCore reads the reply.
 * The reply is either parsed as XML into MobileSession and FileInfo objects keyed by download file
 * name, or treated as a server path that is then fetched by GET into a local folder. The methods
 * keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using sollevik;

namespace CommonTypes
{
    public static class CustomerWebServerAccessData
    {
        /// <summary>
        /// Maps a display label to one or more addresses; each address is a host or IP, optionally
        /// followed by ':port' in the form the methods below parse (one entry holds two addresses).
        /// </summary>
        public static Dictionary<string, String[]> CustomerWebServers =
    new Dictionary<string, string[]>()
    {   
        { "Test webservice" , new[] { "10.10.10.64" } },
        { "Customer 01" , new[] { "203.0.113.1" } },
        { "Customer 02 (NO SQL)" , new[] { "" } },
        { "Customer 03" , new[] { "" } },
        { "Customer 04" , new[] { "eonet.customer04.example" } },
        { "Customer 05" , new[] { "203.0.113.2" } },
        { "Customer 06" , new[] { "203.0.113.3" } },
        { "Customer 07" , new[] { "sollevik.customer07.example" } },
        { "Customer 08" , new[] { "SolleVik.customer08.example" } },
        { "Customer 09" , new[] { "www4.hub.example" } },
        { "Customer 10" , new[] { "customer10.example" } },
        { "Customer 11" , new[] { "web4.customer11.example" } },
        { "Customer 12" , new[] { "203.0.113.4" } },
        { "Customer 13" , new[] { "mail.customer13.example" } },        
        { "Customer 14 AZ" , new[] { "az-webdeploy.customer14.example" } },     
        { "Customer 14 LA" , new[] { "la-webdeploy.customer14.example" } },
        { "Customer 15" , new[] {"203.0.113.5" } },
        { "Customer 16" , new[] { "203.0.113.6" } },
        { "Customer 17 SQL" , new[] { "" } },
        { "Customer 18" , new[] { "web1.customer18.example" } },
        { "Customer 19" , new[] { "eostarweb.enterprise.customer19.example" } },
        { "Customer 20" , new[] { "sollevik.customer20.example" } },
        { "Customer 21" , new[] { "sollevik.customer21.example" } },
        { "Customer 22" , new[] { "" } },
        { "Customer 23" , new[] { "sollevik.customer23.example" } },
        { "Customer 24" , new[] { "203.0.113.7" } },
        { "Customer 25" , new[] { "192.168.0.6s" } },
        { "Customer 26" , new[] { "dock.customer26.example:81" } },
        { "Customer 27" , new[] { "203.0.113.8" } },
        { "Customer 28" , new[] { "www2.hub.example" } },
        { "Customer 29" , new[] { "203.0.113.9:8080" } },
        { "Customer 30 BEER" , new[] { "203.0.113.10" } },
        { "Customer 30 LIQUOR" , new[] { "203.0.113.11" } },
        { "Customer 31" , new[] { "203.0.113.12:3333" } },
        { "Customer 32" , new[] { "203.0.113.13" } },
        { "Customer 33" , new[] { "customer33.example" } },
        { "Customer 34 - Site A" , new[] { "203.0.113.14" } },
        { "Customer 34 - Site B" , new[] { "mobile.customer34.example" } },
        { "Customer 35" , new[] { "203.0.113.15" } },        
        { "Customer 36" , new[] { "192.168.12.109", "203.0.113.16" } },
        { "Customer 37" , new[] { "203.0.113.17" } },
        { "Customer 38" , new[] { "" } },
        { "Customer 39" , new[] { "portal.customer39.example" } },
        { "Customer 40 SQL" , new[] { "sollevik-iis.customer40.example" } },
        { "Customer 41" , new[] { "203.0.113.18" } },        
        { "Customer 42 (No VPN)" , new[] { "" } },
        { "Customer 43" , new[] { "" } },
        { "Customer 44 FL" , new[] { "fl.customer44.example" } },
        { "Customer 44 MN" , new[] { "mn.customer44.example" } },
        { "Customer 45" , new[] { "203.0.113.19" } },
        { "Customer 46" , new[] { "server.customer46.example" } },
        { "Customer 47" , new[] { "172.21.1.8" } },
        { "Customer 48" , new[] { "www3.hub.example" } },
        { "Customer 49" , new[] { "203.0.113.20:8082" } },
        { "Customer 50" , new[] { "sollevik.customer50.example" } },
        { "Customer 51" , new[] { "203.0.113.21:8081" } },
        { "Customer 52" , new[] { "203.0.113.22" } },
        { "Customer 53" , new[] { "10.1.2.22" } },
        { "Customer 54" , new[] { "203.0.113.23" } },
        { "Customer 55" , new[] { "eonet.customer55.example" } },
        { "Customer 56" , new[] { "eostarweb.customer56.example" } },
        { "Customer 57" , new[] { "sollevik.customer57.example" } },
        { "Customer 58" , new[] { "203.0.113.24" } },
        { "Customer 59" , new[] { "datahub.customer59.example" } },
        { "Customer 60" , new[] { "203.0.113.25" } },
        { "Customer 61" , new[] { "" } },
        { "Customer 62" , new[] { "203.0.113.26" } },
        { "Customer 63" , new[] { "" } },
        { "Customer 64" , new[] { "www.hub.example" } },
        { "Customer 65" , new[] { "10.2.1.227" } },
        { "Customer 66" , new[] { "" } },
        { "Customer 67" , new[] { "sollevik.customer67.example" } },
        { "Customer 68" , new[] { "sollevik.customer68.example" } },
        { "Customer 69" , new[] { "" } },
        { "Customer 70" , new[] { "" } },
        { "Customer 71" , new[] { "203.0.113.27" } },
        { "Customer 72" , new[] { "172.24.1.44" } },
        { "Customer 73 SQL" , new[] { "" } },
        { "Customer 74" , new[] { "" } },
        { "Customer 75" , new[] { "203.0.113.28" } },
        { "Customer 76" , new[] { "203.0.113.29" } },
        { "Customer 77" , new[] { "hh.customer77.example" } },
        { "Customer 78" , new[] { "203.0.113.30" } },
        { "Customer 79" , new[] { "sync.customer79.example:6962" } },
        { "Customer 80" , new[] { "203.0.113.31" } },
        { "Customer 81" , new[] { "203.0.113.32" } },
        { "Customer 82" , new[] { "203.0.113.33" } }
    };

        /// <summary>
        /// Queries every site in turn through the single-site overload, flattens all their sessions
        /// into one sequence and re-keys them by download file name. An empty array yields an empty
        /// dictionary. If two sites report the same download file name, ToDictionary throws
        /// ArgumentException, so no partial result is returned.
        /// </summary>
        public static Dictionary<string, MobileSession> GetMobileSessionLog(string[] mobileWebSites, string webLogin, string handheldRecKey, string fromDate, string thruDate, bool https)
        {
            var sessionsDictionary = new Dictionary<string, MobileSession>();
            
            // Get mobile session log for all download file names    
            sessionsDictionary = mobileWebSites
                .SelectMany(x => GetMobileSessionLog(x, webLogin, handheldRecKey, fromDate, thruDate, https).Values)
                .ToDictionary(x => x.MobileDownload.FileName);

            return sessionsDictionary;
        }

        /// <summary>
        /// One download file together with the upload files that belong to it; the login, handheld
        /// key and time are read through from the download.
        /// </summary>
        public class MobileSession
        {
            public string WebLogin { get { return MobileDownload.WebLogin; } }
            public string HandheldRecKey { get { return MobileDownload.HandheldRecKey; } }
            public DateTime CreationTime { get { return MobileDownload.CreationTime; } }

            public FileInfo MobileDownload { get; private set; }
            public FileInfo[] MobileUploads { get; private set; }
            /// <summary>
            /// An upload whose IsPostedToSql is null counts in neither total; for uploads flagged
            /// true, false and null this gives 1 success and 1 failure.
            /// </summary>
            public int SuccessfulMobileUploadCount { get { return MobileUploads.Where(x => x.IsPostedToSql == true).Count(); } }
            public int FailedMobileUploadCount { get { return MobileUploads.Where(x => x.IsPostedToSql == false).Count(); } }
            /// <summary>
            /// Set only by the XML constructor; the other constructor leaves it null.
            /// </summary>
            public string WebServerAddress { get; private set; }

            public MobileSession(FileInfo mobileDownload, IEnumerable<FileInfo> mobileUploads)
            {
                MobileDownload = mobileDownload;
                // Copied to an array so the two count properties do not enumerate the caller's
                // sequence again on each read.
                MobileUploads = mobileUploads.ToArray();
            }

            /// <summary>
            /// Builds a session from one MobileSession element. Its WebLogin and HandheldRecKey
            /// attributes sit on the session element, not on the file elements, so they are copied
            /// onto the download and onto every upload. A missing attribute becomes null through
            /// the string cast, while a missing MobileDownload child passes null into FileInfo and
            /// fails there.
            /// </summary>
            public MobileSession(string webServer, XElement xml)
            {
                WebServerAddress = webServer;

                MobileDownload = new FileInfo(xml.Element("MobileDownload"));
                MobileDownload.WebLogin = (string)xml.Attribute("WebLogin");
                MobileDownload.HandheldRecKey = (string)xml.Attribute("HandheldRecKey");

                MobileUploads = xml.Elements("MobileUpload").Select(x => new FileInfo(x)).ToArray();
                foreach (var mobileUpload in MobileUploads)
                {
                    mobileUpload.WebLogin = MobileDownload.WebLogin;
                    mobileUpload.HandheldRecKey = MobileDownload.HandheldRecKey;
                }
            }
        }

        /// <summary>
        /// Inside this class the name FileInfo resolves to this nested type, not
        /// System.IO.FileInfo.
        /// </summary>
        public class FileInfo // for MobileDownloads and MobileUploads
        {
            public string FileName { get; set; }
            public string WebLogin { get; set; }
            public string HandheldRecKey { get; set; }
            public string UploadGuid { get; set; }
            /// <summary>
            /// A download is recognised only by the absence of an UploadGuid attribute.
            /// </summary>
            public bool IsMobileDownload { get { return UploadGuid == null; } }
            public DateTime CreationTime { get; set; }
            public Boolean? IsPostedToSql { get; set; }

            public FileInfo(XElement xml)
            {
                FileName = (string)xml.Attribute("FileName");
                UploadGuid = (string)xml.Attribute("UploadGuid");
                // The explicit DateTime cast throws if the attribute is missing, so every file
                // element must carry CreationTime.
                CreationTime = (DateTime)xml.Attribute("CreationTime");
                // The nullable cast yields null when the attribute is absent, which leaves the
                // file out of both upload counts.
                IsPostedToSql = (Boolean?)xml.Attribute("IsPostedToSql");
            }
        }

        /// <summary>
        /// Asks the service to pack the named download and upload files into an archive. It then
        /// reads the archive's server path from the reply and saves that file under localPath,
        /// overwriting any file of the same name.
        /// </summary>
        public static void GetMobileCacheArchive(string mobileWebSite, string cacheArchiveDownloadFile, string[] cacheArchiveUploadFiles, string localPath, bool https)
        {
            int mobileWebSitePortNumber = 80;
            string[] addressAndPort = mobileWebSite.Split(':');
            if (addressAndPort.Length == 2)
            {
                mobileWebSitePortNumber = int.Parse(addressAndPort[1]);
                if (!https)
                    mobileWebSite = addressAndPort[0];
            }

            // Values are inserted as given and the upload names are joined with commas, e.g. files
            // a and b give commaDelimitedListUploadFiles=a,b.
            String theBody = String.Format("downloadFile={0}&commaDelimitedListUploadFiles={1}", cacheArchiveDownloadFile, String.Join(",", cacheArchiveUploadFiles));
            String result = GetHtml(mobileWebSite, mobileWebSitePortNumber, "GetMobileCacheArchiveWithSpecificUploadFiles", theBody, https);

            // Keeps the reply from the first 'eonetservice' onward to use as a URL path. If the
            // text is absent, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
            String relativePath = result.Substring(result.IndexOf("eonetservice"));

            String url;
            if (https)
                url = String.Format("https://{0}/{1}", mobileWebSite, relativePath);
            else
                url = String.Format("http://{0}:{1}/{2}", mobileWebSite, mobileWebSitePortNumber, relativePath);

            var myReq = (HttpWebRequest)WebRequest.Create(url);
            myReq.Method = "GET";
            // Copies the response to disk in 4096-byte chunks until Read returns 0; the local name
            // is the last path segment of the reply.
            using (var myResp = (HttpWebResponse)myReq.GetResponse())
            using (var stream = myResp.GetResponseStream())
            using (var output = new FileStream(Path.Combine(localPath, GetFileName(result)), FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[4096];
                int size = stream.Read(buffer, 0, buffer.Length);
                while (size > 0)
                {
                    output.Write(buffer, 0, size);
                    size = stream.Read(buffer, 0, buffer.Length);
                }
            }
        }

        /// <summary>
        /// Creates the POST for one web method and writes the UTF-8 body before returning. The
        /// request is only sent and answered when GetHtmlCore calls GetResponse. ContentLength is
        /// set before the request stream is opened, as HttpWebRequest requires headers to be fixed
        /// before the body is written. The timeout of 300000 ms is five minutes.
        /// </summary>
        private static HttpWebRequest HtmlHelper(string MobileWebSite, int MobileWebSitePortNumber, string WebMethodName, string theBody, bool https)
        {
            String url = GetURL(MobileWebSite, MobileWebSitePortNumber, WebMethodName, https);
            var srv = (WebRequest.Create(url) as HttpWebRequest);
            srv.Timeout = 300000;
            srv.Method = "POST";            
            srv.ContentType = "application/x-www-form-urlencoded";
            byte[] byteData         = Encoding.UTF8.GetBytes(theBody);
            srv.ContentLength = byteData.Length;
            using (System.IO.Stream stream = srv.GetRequestStream())
                stream.Write(byteData, 0, byteData.Length);
            return srv;
        }

        /// <summary>
        /// Reads the whole reply as UTF-8 text; a non-success HTTP status surfaces as a
        /// WebException from GetResponse.
        /// </summary>
        private static string GetHtmlCore(HttpWebRequest srv)
        {
            String html;
            using (var resp = ((HttpWebResponse)srv.GetResponse()))
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                html = reader.ReadToEnd();
            return html;
        }

        /// <summary>
        /// The https form has no explicit port, so the default 443 applies unless the host string
        /// still carries its own ':port'.
        /// </summary>
        private static string GetURL(String mobileWebSite, int mobileWebSitePortNumber, string webMethodName, bool https)
        {
            String url;
            if (https)
                url = String.Format("https://{0}/eonetservice/r1.asmx/{1}", mobileWebSite, webMethodName);
            else
                url = String.Format("http://{0}:{1}/eonetservice/r1.asmx/{2}", mobileWebSite, mobileWebSitePortNumber, webMethodName);

            return url;
        }

        private static string GetHtml(string mobileWebSite, int mobileWebSitePortNumber, String webMethodName, String theBody, bool https)
        {
            HttpWebRequest srv = HtmlHelper(mobileWebSite, mobileWebSitePortNumber, webMethodName, theBody, https); return GetHtmlCore(srv);
        }

        private static string GetMobileSessionsLogString(string webLogin, string handheldRecKey, string fromDate, string thruDate)
        {
            return
                String.Format(
                    "WebLogin={0}&HandheldRecKey={1}&FromDate={2}&ThruDate={3}",
                    webLogin, handheldRecKey, fromDate, thruDate);
        }

        /// <summary>
        /// Turns a server path into a local file name. If the path ends with a separator, the whole
        /// string is passed to CleanStringForFileName. Otherwise the text after the last '/' or '\'
        /// is kept: 'eonetservice/cache/a.zip' gives 'a.zip', and a path with no separator is
        /// returned whole, because -1 + 1 is 0.
        /// </summary>
        private static string GetFileName(string serverPath)
        {
            if (serverPath.EndsWith("/") || serverPath.EndsWith("\\"))
                return serverPath.CleanStringForFileName();
            else
                return serverPath.Substring(serverPath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// Fetches one site's session log for the given login, handheld key and date range, parses
        /// the reply's root element and turns each MobileSession child into an object tagged with
        /// the address. With http that address is the host without its port. Duplicate or missing
        /// download file names make ToDictionary throw.
        /// </summary>
        public static Dictionary<string, MobileSession> GetMobileSessionLog(string mobileWebSite, string webLogin, string handheldRecKey, string fromDate, string thruDate, bool https)
        {
            int mobileWebSitePortNumber = 80;
            string[] addressAndPort = mobileWebSite.Split(':');
            if (addressAndPort.Length == 2)
            {
                mobileWebSitePortNumber = int.Parse(addressAndPort[1]);
                if (!https)
                    mobileWebSite = addressAndPort[0];
            }
            string body = GetHtml(mobileWebSite, mobileWebSitePortNumber, "GetMobileSessionLog", GetMobileSessionsLogString(webLogin, handheldRecKey, fromDate, thruDate), https);            
            var mobileSessionLog = XElement.Parse(body, LoadOptions.PreserveWhitespace);
            
            return mobileSessionLog.Elements("MobileSession").Select(x => new MobileSession(mobileWebSite, x)).ToDictionary(x => x.MobileDownload.FileName);
        }
    }
}
