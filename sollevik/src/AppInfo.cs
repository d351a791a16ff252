using System;

namespace sollevik
{
    /// <summary>
    /// Identifying information about a particular client app built for use with the solleVik platform
    /// </summary>
    /// <remarks>
    /// Note: was originally designed to hold more info such as AppGuid.ToString(), and ClientSecret. Moved those 
    /// out to separate classes. Could rename this to AppId or AppIdentityInfo at some point, for clarity.
    /// </remarks>
    public struct AppInfo
    {
        /// <summary>
        /// The client app executable name. We typically check ProductName.StartsWith("eoTouch") (eoTouch.PreSell or eoTouch.Merchandiser
        /// for historial reasons) within iPhone/Android code, or EoTouchApp (eoTouchApp enum) within naked firefox
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The client version, e.g. "17.9.1119" same rules as .NET Framework's Version class (major.minor.build)
        /// </summary>
        public readonly Version Version;

        /// <summary>
        /// The client platform (e.g. "Firefox 36.0", "iOS 9.1.3 64bit")
        /// </summary>
        public readonly string Platform;

        /// <summary>
        /// Whether the client is an eoTouch (or subapp) client.
        /// </summary>
        public readonly bool IsEoTouch;

        /// <summary>
        /// Whether the client is a full solroRio client (not an eoTouch "lite").
        /// </summary>
        public readonly bool IsSolroRio;

        /// <summary>
        /// Whether the app is running on a tablet. (if Name == "eoTablet").
        /// </summary>
        public readonly bool IsEoTablet;

        /// <summary>
        /// Whether the client is running on an iPhone, iPod, or iPad.
        /// </summary>
        public readonly bool iOS;

        /// <summary>
        /// Whether the client is running in the Android environment, on an Android device.
        /// </summary>
        public readonly bool Android;

        /// <summary>
        /// Server side detection of eoTouch subapps
        /// </summary>
        public readonly eoTouchApp EoTouchApp;

        public bool IsEoTouchPresellApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.PreSell; } }
        public bool IsEoTouchServiceApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Service; } }
        public bool IsEoTouchDeliveryApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Delivery; } }
        public bool IsEoTouchMerchandiserApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Merchandiser; } }
        public bool IsEoTouchSupervisorApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Supervisor; } }
        public bool IsEoTouchAppThatUsesSkinnyData { get { return IsEoTouch && (EoTouchApp == eoTouchApp.BrandManager || EoTouchApp == eoTouchApp.SupplierRep || EoTouchApp == eoTouchApp.KeyAccountManager); } }
        public bool IsEoTouchBrandManagerApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.BrandManager; } }
        public bool IsEoTouchSupplierRepApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.SupplierRep; } }
        public bool IsEoTouchBusinessReviewApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.BusinessReview; } }
        public bool IsEoTouchExecutiveApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Executive; } }
        public bool IsEoTouchKeyAccountManager { get { return IsEoTouch && EoTouchApp == eoTouchApp.KeyAccountManager; } }
        public bool IsEoTouchWarehouseApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.Warehouse; } }
        public bool IsEoTouchXMerchandiserApp { get { return IsEoTouch && EoTouchApp == eoTouchApp.eoTouchXMerchandiser; } }

        /// <summary>
        /// True only for eoTouch clients whose subapp is listed below. Service, Merchandiser,
        /// Warehouse, None and any unlisted subapp return false.
        /// </summary>
        public bool DownloadSalesHistoryFromJanuaryLastYear
        {
            get
            {
                if (!IsEoTouch)
                {
                    return false;
                }
                switch (EoTouchApp)
                {
                    case eoTouchApp.PreSell:
                    case eoTouchApp.Delivery:
                    case eoTouchApp.Supervisor:
                    case eoTouchApp.BrandManager:
                    case eoTouchApp.BusinessReview:
                    case eoTouchApp.Executive:
                    case eoTouchApp.SupplierRep:
                    case eoTouchApp.KeyAccountManager:
                    case eoTouchApp.eoTouchXMerchandiser:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// debug only for now
        /// </summary>
        /// <returns>string for debug breakpoint</returns>
        public override string ToString()
        {
            return string.Format("App={0} Version={1} Platform{2}", Name, Version, Platform);
        }

        /// <summary>
        /// Builds a fixed eoTouch identity for the given subapp: iOS platform, with a version made
        /// from today's date.
        /// </summary>
        public AppInfo(eoTouchApp eoTouchApp)
        {
            Name = "eoTouch." + eoTouchApp;
            var today = DateTime.Today;
            // The version is YY.M.D.0 (two-digit year, then month, then day), so it changes every
            // day and never matches a real client build.
            Version = new Version(today.Year % 100, today.Month, today.Day, 0);
            Platform = "iOS";
            IsEoTouch = true;
            IsSolroRio = false;
            IsEoTablet = false;

            iOS = true;
            Android = false;
            EoTouchApp = eoTouchApp;
        }

        /// <summary>
        /// Parses the identity a client reports. A null platform becomes "unknown" so the
        /// StartsWith checks below never see null.
        /// </summary>
        public AppInfo(string name, string version, string platform)
        {
            Name = name;

            Platform = platform ?? "unknown";
            if (String.IsNullOrEmpty(version))
            {
                Version = new Version(0, 0);
            }
            else
            {
                try
                {
                    Version = new Version(version);
                }
                catch
                {
                    Version = new Version(0, 0);
                }
            }

            // Platform prefixes are case-sensitive: "iOS 9.1.3 64bit" sets iOS, but "ios" would
            // not.
            iOS = Platform.StartsWith("iOS");
            Android = Platform.StartsWith("Android");
            IsEoTouch = false;
            IsSolroRio = false;
            IsEoTablet = false;
            // Name matching is case-insensitive. At most one of IsEoTouch, IsSolroRio and
            // IsEoTablet ends up true, and a null or empty name leaves all three false.
            if (!String.IsNullOrEmpty(name))
            {
                var low = name.ToLower();
                if (low.StartsWith("eotouch"))
                {
                    IsEoTouch = true;
                }
                else if (low == "mobiletester" || low == "raltevan")     // "RalteVan" is the solroRio app (uses schema "solrorio")
                {
                    IsSolroRio = true;
                }
                else if (low == "eotablet")
                {
                    IsEoTablet = true;
                }
            }
            // EoTouchApp is None for every non-eoTouch client. An eoTouch client always gets a
            // subapp, and PreSell is the fallback.
            if (IsEoTouch)
            {
                // solleVik.Service.Schema's eoApp::eoTouchApp enum (should be synced always...)
                var dotIndex = name.IndexOf('.');
                // A plain "eoTouch" with no dot is treated as the PreSell app.
                if (dotIndex < 0)
                {
                    EoTouchApp = eoTouchApp.PreSell;
                }
                else
                {
                    // The text after the first dot is parsed ignoring case, so "eoTouch.delivery"
                    // gives Delivery. An unknown name makes Enum.Parse throw, and that is caught
                    // as PreSell.
                    try
                    {
                        // eoTouch subapps start with "eoTouch." (e.g. "eoTouch.Delivery")
                        EoTouchApp = (eoTouchApp)Enum.Parse(typeof(eoTouchApp), name.Substring(dotIndex + 1), true);    // e.g. "Delivery" is eoApp::eoTouchApp.Delivery (see solleVik.Service.Schema eoApp area)
                    }
                    catch
                    {
                        EoTouchApp = eoTouchApp.PreSell;
                    }
                }
            }
            else
            {
                EoTouchApp = eoTouchApp.None;
            }
        }
    }
}
