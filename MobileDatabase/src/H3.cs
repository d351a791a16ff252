/*
 * Calls methods of a remote ASMX web service and turns its replies into plain text or into files
 * on disk. Every h3 overload ends in the seven-argument form. That form builds the URL with GetURL
 * and sends the body as a form POST, or as a GET when the body is empty. It then passes the
 * response through GetResponseBody and then GetWebServiceResponse. GetResponseBody saves non-text
 * responses under tempFolder and returns a synthetic string element, so the same unwrapping step
 * applies to them. GetLoginConnectionString builds the form body for login calls, and
 * DownloadFileUrl copies a file by path, running a cancellation check on each chunk.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using sollevik;
using System.Threading;
using System.Security.Policy;

namespace MobileDatabase
{
    public static class H3
    {        public static string GetURL(string MobileWebSite, int MobileWebSitePortNumber, string WebMethodName, bool https)
        {
            if (https)
                return String.Format("https://{0}/eonetservice/h3.asmx/{1}", MobileWebSite, WebMethodName);
            else
                return String.Format("http://{0}:{1}/eonetservice/h3.asmx/{2}", MobileWebSite, MobileWebSitePortNumber, WebMethodName);
        }

        /// <summary>
        /// Applies the default timeout of 300 seconds.
        /// </summary>
        public static string h3(Config MobileConfig, string WebMethodName, string theBody, string tempFolder)
        {
            return h3(MobileConfig, WebMethodName, theBody, 300, tempFolder);
        }
        public static string h3(Config MobileConfig, string WebMethodName, string theBody, int timeoutSeconds, string tempFolder)
        {
            return h3(MobileConfig.MobileWebSite, MobileConfig.MobileWebSitePortNumber, WebMethodName, theBody, MobileConfig.https, timeoutSeconds, tempFolder);
        }
        public static string h3(string MobileWebSite, int MobileWebSitePortNumber, string WebMethodName, string theBody, bool https, string tempFolder)
        {
            return h3(MobileWebSite, MobileWebSitePortNumber, WebMethodName, theBody, https, 300, tempFolder);
        }
        public static string h3(string MobileWebSite, int MobileWebSitePortNumber, string WebMethodName, string theBody, bool https, int timeoutSeconds, string tempFolder)
        {
            var url = GetURL(MobileWebSite, MobileWebSitePortNumber, WebMethodName, https);

            var webrequest = (HttpWebRequest)WebRequest.Create(url);
            // The timeout is set in milliseconds, so the default 300 seconds becomes 300000.
            webrequest.Timeout = timeoutSeconds * 1000;
            webrequest.Method = "GET";
            var bytes = Encoding.UTF8.GetBytes(theBody);
            webrequest.ContentLength = bytes.Length;
            // An empty body keeps the request a GET and opens no request stream. Any non-empty
            // body turns it into a form-encoded POST, so the body must already be URL-encoded, as
            // GetLoginConnectionString produces.
            if (bytes.Any())
            {
                webrequest.Method = "POST";
                webrequest.ContentType = "application/x-www-form-urlencoded";
                // The request stream is written and disposed here, before GetResponseBody calls
                // GetResponse.
                using (var stream = webrequest.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            return GetWebServiceResponse(GetResponseBody(webrequest, tempFolder));
        }

        /// <summary>
        /// Returns the text between the string element tags of the reply and turns server error
        /// text into exceptions.
        /// </summary>
        private static string GetWebServiceResponse(string html)
        {
            string retVal = null;
            //There is a problem where I need to return the empty string in some cases.
            const string KeyEmpty = @"<string xmlns=""http://sollevik.com/"" />";
            const string KeyStart = @"<string xmlns=""http://sollevik.com/"">";
            // A self-closing element means an empty reply; it has no closing tag for the index
            // search below to find.
            if (html.Contains(KeyEmpty))
                return "";

            // The first closing tag found is taken as the end, so text holding a literal closing
            // tag would be cut at that point.
            int contentStart = html.IndexOf(KeyStart, StringComparison.OrdinalIgnoreCase);
            int contentEnd = html.IndexOf(@"</string>", StringComparison.OrdinalIgnoreCase);

            // A reply without both tags is thrown whole as the exception message.
            if (contentStart < 0 || contentEnd < 0) 
                   throw new Exception(html);
            
                // For "<string xmlns=...>abc</string>", startIndex falls just past the opening
                // tag, and contentEnd - startIndex is 3, which gives "abc".
                var startIndex = contentStart + KeyStart.Length;
                // Only the &amp; entity is decoded; other escaped characters stay encoded in the
                // returned text.
                retVal = html.Substring(startIndex, contentEnd - startIndex).Replace("&amp;", "&");

                const string MessageExceptionStart = @"MessageException: ";
                const string ExceptionStart = @"Exception: ";
                // For a MessageException the prefix is stripped from the message; a plain
                // "Exception: " reply is thrown with its full text.
                if (retVal.StartsWith(MessageExceptionStart))
                    throw new sollevik.MessageException(retVal.Substring(MessageExceptionStart.Length));

                else if (retVal.StartsWith(ExceptionStart)) 
                    throw new Exception(retVal); 
               
                return retVal;
        }

        public static string GetResponseBody(HttpWebRequest srv, string tempFolder)
        {
            using (var response = (HttpWebResponse)srv.GetResponse())
            {
                // Any content type containing "text", such as text/xml, is read whole as UTF-8 and
                // unwrapped by the caller.
                if (response.ContentType.Contains("text"))
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string content = streamReader.ReadToEnd();
                        return content;
                    }
                }
                else if (response.ContentType.Contains("pdf"))
                {
                    // A new GUID in "N" format (32 hex digits, no dashes) gives each PDF its own
                    // file name in tempFolder.
                    var guid = Guid.NewGuid();
                    var path = Path.Combine(tempFolder, guid.ToString("N") + @".pdf");
                    using (Stream output = new FileStream(path, FileMode.OpenOrCreate))
                    {
                        const int bufferSize = 4096;
                        var buffer = new byte[bufferSize];
                        int bytesRead;

                        while ((bytesRead = response.GetResponseStream().Read(buffer, 0, buffer.Length)) != 0)
                            output.Write(buffer, 0, bytesRead);
                    }

                    // The saved path is wrapped in a string element, so GetWebServiceResponse
                    // returns the path to the caller.
                    return String.Format(@"<string xmlns=""http://sollevik.com/"">{0}</string>", path);
                }
                else
                {
                    //this is where it handles when a file we need to download is provided here on the xml stream.
                    //for example the images in the work flow.
                    var fileheader = response.Headers["Content-Disposition"];
                    // Takes the text after the first '=' in the header, and Path.GetFileName drops
                    // any directory part. For example, "attachment; filename=img.png" gives
                    // "img.png". A missing header or one without '=' throws before anything is
                    // written.
                    var fileName = Path.GetFileName(fileheader.Split('=')[1]);
                    if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                        throw new Exception("Invalid file name in Content-Disposition header: " + fileheader);
                    var path = Path.Combine(tempFolder, fileName);
                    // FileMode.Create overwrites any existing file of the same name.
                    using (Stream output = new FileStream(path, FileMode.Create))
                    {
                        const int bufferSize = 4096;
                        var buffer = new byte[bufferSize];
                        int bytesRead;

                        while ((bytesRead = response.GetResponseStream().Read(buffer, 0, buffer.Length)) != 0)
                            output.Write(buffer, 0, bytesRead);
                    }

                    // The caller receives the word "downloaded", not the path of the file.
                    return String.Format(@"<string xmlns=""http://sollevik.com/"">downloaded</string>");
                }
            }
        }

        public static string GetLoginConnectionString(Config MobileConfig, string SessionGuid)
        {
            return GetLoginConnectionString(MobileConfig.MobileUserName, MobileConfig.MobilePassword, SessionGuid);
        }
        public static string GetLoginConnectionString(string MobileUserName, string MobilePassword, string SessionGuid)
        {
            string username;
            // With a session guid, user "u1" and guid "abc" log in as "u1.abc".
            if (String.IsNullOrEmpty(SessionGuid))
                username = MobileUserName;
            else
                username = MobileUserName + @"." + SessionGuid;

            // Each value is escaped with Uri.EscapeDataString, so an '&' or '=' inside a password
            // stays within its own field. The result is the body for an h3 POST.
            return String.Format("Login={0}&Password={1}&AppVersion={2}&AppName={3}&AppPlatform={4}",
                      Uri.EscapeDataString(username),
                      Uri.EscapeDataString(MobilePassword),
                      Uri.EscapeDataString(MobileCache.MobileDevice.ApplicationVersion),
                      Uri.EscapeDataString(MobileCache.MobileDevice.ApplicationName),
                      Uri.EscapeDataString(MobileCache.MobileDevice.PlatformVersionString)
                      );
        }
        
        /// <summary>
        /// Downloads a json file to the device
        /// </summary>
        /// <returns>Full path of the downloaded file</returns>
        public static string DownloadFileUrl(string processPickupLocation, string downloadTargetLocalFile, Config Config, CheckForThreadCancellationFn CheckForCancelDelegate)
        {
            // Keeps the pickup location from "eonetservice" onward and takes the host from config.
            // If that text is absent, IndexOf returns -1 and Substring throws.
            var localPath = processPickupLocation.Substring(processPickupLocation.IndexOf("eonetservice"));

            string url;
            if (Config.https)
                url = string.Format("https://{0}/{1}", Config.MobileWebSite, localPath);
            else
                url = string.Format("http://{0}:{1}/{2}", Config.MobileWebSite, Config.MobileWebSitePortNumber, localPath);

            var webrequest = (HttpWebRequest)WebRequest.Create(url);
            webrequest.Method = "GET";

            var filename = downloadTargetLocalFile;

            // The response is closed in the finally block, even when a write or the cancellation
            // check throws.
            var response = (HttpWebResponse)webrequest.GetResponse();
            try
            {
                using (Stream stream = response.GetResponseStream())
                using (Stream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    var buffer  = new byte[4096];
                    var bytesRead = stream.Read(buffer, 0, buffer.Length);
                    while (bytesRead > 0)
                    {
                        // Runs once for each chunk of up to 4096 bytes before that chunk is
                        // written; a null delegate skips the check. A throw from it ends the copy
                        // and leaves a partial file.
                        CheckForCancelDelegate?.Invoke();
                        output.Write(buffer, 0, bytesRead);
                        bytesRead = stream.Read(buffer, 0, buffer.Length);
                    }
                }
            }
            finally
            {
                response.Close();
            }

            return filename;
        }

       

        /// <summary>
        /// Returns nothing, so it can only stop a download by throwing.
        /// </summary>
        public delegate void CheckForThreadCancellationFn();
    }

    public class NidNotDownloadedException : Exception
    {
        /// <summary>
        /// Builds a message such as "Order Nid 5 was not downloaded" from the type name and record
        /// number.
        /// </summary>
        public NidNotDownloadedException(Type type, int recNid) : base($"{type.Name} Nid {recNid} was not downloaded")
        {

        }
    }

    
}
