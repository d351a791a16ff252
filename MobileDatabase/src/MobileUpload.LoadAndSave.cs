/*
 * Keeps each upload as a line-per-record journal. Every change appends a token line such as "@a"
 * followed by a blob to the primary file and, when set, to a backup file. Loading replays those
 * lines in file order through LoadBlob: a "!!" value removes a record, and a later line for the
 * same key replaces an earlier one. SaveFileToPrimaryStorage instead rewrites the whole file from
 * the in-memory state, starting with a status-and-GUID line and then one section per record kind.
 * A line that fails to parse is kept as a message in _badBlobs and reported through ErrorMessage,
 * and loading does not stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    /// <summary>
    /// Gets one formatted message for each journal line that threw while loading. The message holds
    /// the exception text, up to 500 characters of the line and the full stack trace.
    /// </summary>
    private List<string> _badBlobs = new List<string>();

    public IEnumerable<string> BadBlobs { get { return _badBlobs; } }

    /// <summary>
    /// Puts AdditionalErrorMessage first and then every bad-line message, joined with CRLF. It
    /// returns null, not an empty string, when there is neither. ToString relies on that null to
    /// decide whether to add the [ERROR] tag.
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        var retVal = new List<string>();
        if (!string.IsNullOrEmpty(AdditionalErrorMessage))
        {
          retVal.Add(AdditionalErrorMessage);
        }
        if (BadBlobs.Any())
        {
          retVal.AddRange(_badBlobs);
        }
        // With one additional message and two bad lines, the result is three CRLF-separated parts.
        return (!retVal.Any() ? null : string.Join("\r\n", retVal.ToArray()));
      }
    }

    /// <summary>
    /// LoadFromFile sets this false when no status line in the data supplied a GUID.
    /// </summary>
    public bool HasGuidInData { get; set; }
    public string AdditionalErrorMessage { get; set; }

    #region " Open, Closed, Finalized, etc. "

    private string _MobileUploadGUID;
    public string MobileUploadGUID { get { return _MobileUploadGUID; } }
    /// <summary>
    /// Written as the first token of a saved file through ConvertStatusToBlobString, which cannot
    /// write Unknown.
    /// </summary>
    public eMobileUploadStatus UploadStatus { get; set; }

    private bool IsOpen { get { return (UploadStatus == eMobileUploadStatus.Open); } }
    private bool IsClosed { get { return (UploadStatus == eMobileUploadStatus.Closed); } }
    private bool IsFinalized { get { return (UploadStatus == eMobileUploadStatus.Finalized); } }
    private bool IsOpenOrClosed { get { return (IsOpen || IsClosed); } }
    /// <summary>
    /// True only while the upload is Open or Closed and at least one record is counted. A Finalized
    /// or Unknown upload reports false whatever it holds.
    /// </summary>
    [Obsolete ( "Use the UploadabilityInfo instead" )]
    public bool HasStuffToUpload { get { return IsOpenOrClosed && (NbrThingsToUpload > 0); } }
    /// <summary>
    /// Adds up the per-kind counts. A truck count adds one when present.
    /// NbrTapSurveyCustomersChanged counts customers whose tap surveys changed, so one customer
    /// with two tap entries adds three here: two entries plus one changed customer. Learned
    /// barcodes count through NewBarcodes.Count, and message acknowledgements and learned locations
    /// through their list counts.
    /// </summary>
    public int NbrThingsToUpload
    {
      get
      {
        var totalCount =
                        NbrCrashDumps +
                        NbrMobileChanges +
                        NbrRecordedPayments +
                        NbrModifiedShelfSequences +
                        NbrRecordedSurveys +
                        NbrNonServiceVisits +
                        (HasTruckCount ? 1 : 0) +
                        NbrTruckInventorySignatures +
                        NbrPurchases +
                        NbrItemTransfersToUpload +
                        NbrOrders +
                        NbrMboGoalCompletions +
                        NbrWarehouseAreaCounts +
                        NewBarcodes.Count +
                        NbrTapSurveyEntries +
                        NbrTapSurveyCustomersChanged +
                        NbrWBTGSurveyEntries +
                        NbrQualifiedPromos +
                        NbrSampleRequests +
                        NbrPOSRequests +
                        NbrPOSPlacementPickups +
                        NbrPOSSurveys +
                        NbrPOSRemovals +
                        MessageAcknowledgements.Count +
                        NbrOfTruckInspections +
                        NbrRecordedUxSurveys +
                        NbrVendTickets +
                        NewLocations.Count +
                        NbrOfRecordedObjectives +
                        NbrRecordedAdAlertComplianceLogEntries +
                        NbrRetailerInfos +
                        NbrWalkarounds +
                        NbrOfCustomerDEXErrorLogEntries +
                        NbrOfVendingDEXErrorLogEntries +
                        NbrOfVendingMachineDEXDumpEntries +
                        NbrOfVendSetupVerificationEntries +
                        NbrRecordedRetailPriceOverrides +
                        NbrOfC2CEntries +
                        NbrOfActionItemsToUpload +
                        NbrOfEmptyCountEntriesToUpload +
                        NbrOfTradeReturnsToUpload +
                        NbrCusPaymentApplies +
                        NbrOrderRequestDeltasToUpload +
                        NbrOfCustomerNotesToUpload +
                        NbrCompanyGroupNotesToUpload +
                        NbrServiceTicketsToUpload +
                        NbrReplenishmentOrdersToUpload +
                        NbrRecordedRetailDatecodes +
                        NbrDisplayLocations +
                        NbrDisplayLocationSurveys +
                        NbrCustomerRetailPlanograms;

        return totalCount;
      }
    }

    #endregion
    #region " SessionLog "

    /// <summary>
    /// Splits the session log into events. Each BeginEvent opens an event, which closes at the next
    /// EndEvent or at the next BeginEvent; that BeginEvent also opens a new event. Take entries
    /// Begin, Entry, End, Entry, Begin, Entry at indexes 0 to 5: one event spans 0 to 2, entry 3
    /// belongs to none, and the Begin at 4 yields nothing because no Begin or End follows it. The
    /// events come back in log order.
    /// </summary>
    public RouteAnalyzerEvent[] GetRouteAnalyzerEvents()
    {
      var ret = new List<RouteAnalyzerEvent>();

      // i0 holds the index of the open BeginEvent, or -1 when no event is open.
      int i0 = -1;
      for ( int i = 0; i < SessionLogEntries.Count; i++ )
      {
        var logEntry = SessionLogEntries[i];
        if ( logEntry.EntryType == NewSessionLogEntry.eEntryType.BeginEvent )
        {
          if ( i0 != -1 )
          {
            ret.Add ( GetRouteAnalyzerEvent ( i0, i ) );
          }
          // A BeginEvent that is still open is closed above before this one takes its place, so
          // events never nest.
          i0 = i;
        }
        if ( logEntry.EntryType == NewSessionLogEntry.eEntryType.EndEvent )
        {
          if ( i0 != -1 )
          {
            ret.Add ( GetRouteAnalyzerEvent ( i0, i ) );
          }
          // An EndEvent with nothing open is passed over. Resetting i0 to -1 stops a later
          // BeginEvent from emitting this span a second time.
          i0 = -1;
        }
      }

      return ret.ToArray();
    }

    /// <summary>
    /// Builds one event from the span StartIndex to EndIndex. If the span ends with an EndEvent,
    /// that entry supplies EndTime and is left out of Details. If the span ends at the next
    /// BeginEvent, EndTime stays null and that entry's description becomes the last Details line.
    /// For example, Start 2 and End 5 with an EndEvent gives nEntries = 1 + 5 - 2 - 1 = 3, so
    /// entries 2, 3 and 4 form Details, one description per line.
    /// </summary>
    private RouteAnalyzerEvent GetRouteAnalyzerEvent(int StartIndex, int EndIndex)
    {
      NewSessionLogEntry startEntry = SessionLogEntries[StartIndex];
      NewSessionLogEntry endEntry = SessionLogEntries[EndIndex];
      
      int nEntries = (1 + EndIndex - StartIndex);
      DateTime? EndTime = null;
      if ( endEntry.EntryType == NewSessionLogEntry.eEntryType.EndEvent )
      {
        EndTime = endEntry.TimeStamp;
        nEntries--;
      }

      var Sb = new StringBuilder ();
      for ( int i = 0; i < nEntries; i++ )
      {
        Sb.AppendLine(SessionLogEntries[StartIndex + i].Description);
      }
      string Details = Sb.ToString();

      var cusNid = startEntry.CusNid;
      var eventDescription = startEntry.Description;
      // The event description is the start entry's description cut to its first 256 characters.
      if ( startEntry.Description.Length > 256 )
      {
        eventDescription = startEntry.Description.Substring ( 0, 256 );
      }
      var details = Details;
      // Details is cut to its first 1024 characters after every line has been joined, so a long
      // log keeps only its first lines.
      if ( Details.Length > 1024 )
      {
        details = Details.Substring( 0, 1024 );
      }
      return new RouteAnalyzerEvent
               {
                 CusNid = cusNid,
                 Description = eventDescription,
                 EmpNid = startEntry.EmpNid.GetValueOrDefault(),
                 StartTime = startEntry.TimeStamp,
                 EndTime = EndTime,
                 Details = details
               };
    }

    #endregion

    #region " Constructors "

    /// <summary>
    /// The order parsers use this cache on every order load, and the order gauntlet uses it on each
    /// OvercommittedQtyInfos enumeration.
    /// </summary>
    private IDatabaseCache databaseCache { get; set; }
    public string PrimaryMobileUploadFileName { get; set; }
    public string BackupMobileUploadFileName { get; set; }
    public sollevik.PricingLogic.OrderCalculatorCache OrderCalculatorCache { get; private set; }

    /// <summary>
    /// Returns an empty upload that is Open and has a new GUID. No file names are set, and every
    /// add or save writes to PrimaryMobileUploadFileName, so the caller assigns it first.
    /// </summary>
    internal static MobileUpload GetNewMobileUpload(IDatabaseCache mobileCache, OrderCalculatorCache OrderCalculatorCache)
    {
      return new MobileUpload(mobileCache, OrderCalculatorCache);
    }
    /// <summary>
    /// Every constructor chains here. So every upload starts Open, with a new GUID and with the
    /// device taken from MobileCache.MobileDevice. Loading can then replace the status, the GUID
    /// and the device.
    /// </summary>
    private MobileUpload(IDatabaseCache databaseCache, sollevik.PricingLogic.OrderCalculatorCache OrderCalculatorCache)
    {
      this.databaseCache = databaseCache;
      this.OrderCalculatorCache = OrderCalculatorCache;

      MobileDevice = MobileCache.MobileDevice;
      _MobileUploadGUID = Guid.NewGuid().ToString();
      UploadStatus = eMobileUploadStatus.Open;
    }
    /// <summary>
    /// Shows the primary file name without its folder, the status, HasStuffToUpload and the GUID.
    /// It appends " [ERROR]" when ErrorMessage is not null, for example "up1.txt(Closed
    /// HasStuffToUpload=True GUID=...) [ERROR]".
    /// </summary>
    public override string ToString()
    {
      var value = string.Format("{0}({1} HasStuffToUpload={2} GUID={3})",
                                Path.GetFileName(PrimaryMobileUploadFileName),
                                UploadStatus,
                                HasStuffToUpload,
                                MobileUploadGUID);
      if (ErrorMessage != null)
      {
        value += " [ERROR]";
      }
      return value;
    }
    /// <summary>
    /// Reads the journal from the stream as UTF-8. The file name passed on is null, and that null
    /// is what makes LoadFromStreamOrFile use the stream.
    /// </summary>
    public MobileUpload(IDatabaseCache mobileCache, sollevik.PricingLogic.OrderCalculatorCache OrderCalculatorCache, System.IO.Stream stream) : this(mobileCache, OrderCalculatorCache, stream, null)
    {
    }
    /// <summary>
    /// Reads the journal from the named file. The stream passed on is null and is not touched.
    /// </summary>
    public MobileUpload(IDatabaseCache mobileCache, sollevik.PricingLogic.OrderCalculatorCache OrderCalculatorCache, string FileName) : this(mobileCache, OrderCalculatorCache, (Stream)null, FileName)
    {
    }
    /// <summary>
    /// Returns an upload with status Unknown and no GUID, so LoadFromFile can take both from the
    /// data. If the file has no status line, the status stays Unknown, and
    /// ConvertStatusToBlobString then refuses to save it.
    /// </summary>
    public static MobileUpload GetMobileUploadForLoadFromFile(IDatabaseCache mobileCache, sollevik.PricingLogic.OrderCalculatorCache orderCalculatorCache)
    {
      return new MobileUpload ( mobileCache, orderCalculatorCache ) { _MobileUploadGUID = null, UploadStatus = eMobileUploadStatus.Unknown };
    }
    /// <summary>
    /// Replays the file into this instance. Loading only adds, replaces and removes by key, so
    /// anything already in memory stays unless a line replaces or removes it.
    /// </summary>
    public void LoadFromFile(IDatabaseCache databaseCache, string fileName)
    {
      LoadFromStreamOrFile(databaseCache, null, fileName);
      // A null GUID after loading means no status line supplied one. A new GUID is created and
      // HasGuidInData is set false; the status is not changed here.
      if ( _MobileUploadGUID == null )
      {
        HasGuidInData = false;
        _MobileUploadGUID = Guid.NewGuid().ToString();
      }
    }

    
    public static string GetMobileUploadGUID(string FileName)
    {
      using (var sr = new System.IO.StreamReader(FileName))
      {
        while (sr.Peek() != -1)
        {
          string Line = sr.ReadLine();
          if (Line.StartsWith("@"))
          {
            string Header;
            string Value;
            // A second "@" marks a three-character header such as "@@a"; any other header is two
            // characters, as in "@a".
            if (Line[1] == '@')
            {
              Header = Line.Substring(0, 3);
              Value = Line.Substring(3);
            }
            else
            {
              Header = Line.Substring(0, 2);
              Value = Line.Substring(2);
            }
            // The status value is returned as it stands, with no check that it is a GUID.
            switch (Header)
            {
              case "@O":
              case "@C":
              case "@F":
              case "@m":
                return Value;
            }
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Loading runs after the chained constructor has set Open and a new GUID. A status line in the
    /// data replaces both; without one, the upload stays Open with the new GUID.
    /// </summary>
    private MobileUpload(IDatabaseCache databaseCache, sollevik.PricingLogic.OrderCalculatorCache OrderCalculatorCache, Stream stream, string FileName) : this(databaseCache, OrderCalculatorCache)
    {
      LoadFromStreamOrFile(databaseCache, stream, FileName);
    }

    /// <summary>
    /// Uses the stream only when FileName is null or empty, and reads both the stream and the file
    /// as UTF-8. Disposing the reader also closes the stream that was passed in.
    /// </summary>
    private void LoadFromStreamOrFile(IDatabaseCache databaseCache, Stream stream, string FileName)
    {
      using (var reader = string.IsNullOrEmpty(FileName) ? new StreamReader(stream, Encoding.UTF8) : new StreamReader(FileName, Encoding.UTF8))
      {
        while (reader.Peek() != -1)
        {
          // NUL characters are removed from each line before parsing.
          string Line = reader.ReadLine().Replace("\0", string.Empty);
          // Each line is applied on its own. A line that throws is recorded and reading goes on,
          // so later lines, including removals of the same record, still apply.
          try
          {
            LoadBlob(databaseCache, Line);
          }
          catch (Exception ex)
          {
            // Only the first 500 characters of a failing line are kept. A 1200-character line is
            // reported with "length=500 of 1200".
            int originalLength = Line.Length;
            if (originalLength > 500)
            {
              Line = Line.Substring(0, 500);
            }
            var badBluff = string.Format("BadMobileUploadLine: {0}: '{1}' length={2} of {3}\r\n{4}",
                                         ex.Message,
                                         Line,
                                         Line.Length,
                                         originalLength,
                                         ex.GetExceptionMessageAndFullStackTrace());
            _badBlobs.Add(badBluff);
          }
        }
      }
    }

    /// <summary>
    /// Applies one journal line to memory. Every branch uses a Core method, a direct list or
    /// dictionary change, or a private setter, none of which appends, so replaying a file never
    /// writes to it. An empty line is ignored. An unknown header throws MessageException, which
    /// LoadFromStreamOrFile records as a bad line.
    /// </summary>
    private void LoadBlob(IDatabaseCache databaseCache, string blob)
    {
      if (string.IsNullOrEmpty(blob))
        return;

      // A line without a leading "@" is a bare order blob and is handled like the value of an "@a"
      // line.
      if (!blob.StartsWith("@"))
        // is an Order
      {
        AddOrderCore(blob);
        return;
      }
      string Header;
      string Value;
      // A line that is just "@" throws here when blob[1] is read, and the caller records it as a
      // bad line.
      if (blob[1] == '@')
      {
        Header = blob.Substring(0, 3);
        Value = blob.Substring(3);
      }
      else
      {
        Header = blob.Substring(0, 2);
        Value = blob.Substring(2);
      }

      // Each case pairs with the Stream and AppendAndBackup methods that write the same token.
      // Renaming a token on one side only makes those lines fail as unrecognized.
      switch (Header)
      {
        case "@a":
          #region " Orders "

          // "!!" followed by a number removes that order, for example "@a!!1042". Any other value
          // is parsed and stored under its order number, replacing an earlier order with the same
          // number.
          if (Value.StartsWith("!!"))
            // a Deletion
          {
            RemoveOrderCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else 
            AddOrderCore(Value);
          break;

          #endregion
        case "@b":
          #region " NonService Visits "

          // Non-service visits replace by VisitNumber, and an empty visit removes the stored one.
          AddOrReplaceNonServiceVisitCore(MobileVisitParser.FromBlob(Value));
          break;

          #endregion
        case "@c":
          #region " Surveys "

          // Surveys replace by TicketNumber.
          AddOrReplaceMobileSurveyCore(MobileSurveyParser.FromBlob(Value));
          break;

          #endregion
        case "@d":
          #region " Shelf Sequence "

          // Shelf sequences replace by customer.
          AddOrReplaceShelfSequenceCore(MobileShelfSequenceParser.FromBlob(Value));
          break;

          #endregion
        case "@e":
          #region " CustomerPayments " // MobilePayment

          // "!!" removes every payment with that payment number; any other value replaces by
          // PaymentNumber.
          if (Value.StartsWith("!!"))
          {
            RemovePaymentCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else
            AddOrReplaceMobilePaymentCore(MobilePaymentParser.FromBlob(Value));
          break;

          #endregion
        case "@f":
          #region " Item Transfers "

          // Item transfers are keyed by ticket number. A removal of an unknown ticket changes
          // nothing.
          if (Value.StartsWith("!!"))
          {
            RemoveItemTransferCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else
          {
            // The transfer parser needs both caches, unlike the visit and survey parsers above.
            var mobileItemTransfer = MobileItemTransferParser.FromBlob(databaseCache, OrderCalculatorCache, Value);
            AddOrReplaceItemTransferCore(mobileItemTransfer);
          }
          break;

          #endregion
        case "@g":
          #region " Purchases "

          if (Value.StartsWith("!!"))
          {
            RemovePurchaseCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else
          {
            // Purchases replace by TicketNumber; the parser is given both caches as for transfers.
            var mobilePurchase = MobilePurchaseParser.FromBlob(databaseCache, OrderCalculatorCache, Value);
            AddOrReplacePurchaseCore(mobilePurchase);
          }
          break;

          #endregion
        case "@h":
          #region " Truck Inventory "

          // Only the exact value "!!" clears the truck count, since an upload holds at most one.
          if (Value == "!!")
          {
            RemoveTruckCountCore();
          }
          else
          {
            var truckCount = MobileTruckCountParser.FromBlob(databaseCache, OrderCalculatorCache, Value);
            AddOrReplaceTruckCountCore(truckCount);
          }
          break;

          #endregion
        case "@i":
          #region " Changes "

          // A change replaces an earlier one with the same Change kind and RecNid.
          AddOrReplaceMobileChangeValueCore(new MobileDatabase.Upload.MobileChange(Value));
          break;

          #endregion
        case "@j":
          #region " Device Info "

          // The device line replaces the device set by the constructor.
          MobileDevice = new MobileDevice(Value);
          break;

          #endregion
        case "@k":
          #region " IPAQ Crashes "

          // Crash dumps are only ever added, with no key or removal form.
          _CrashDumps.Add(MobileCrashDump.LoadFromBlob(Value));
          break;

          #endregion
        case "@l":
          #region " NewSessionLogEntry "

          // Session log entries are appended in file order, which GetRouteAnalyzerEvents depends
          // on.
          SessionLogEntries.Add(new NewSessionLogEntry(Value));
          break;

          #endregion
        case "@m":
          #region " Upload Is Closed "

          // Both "@m" and "@C" mark the upload Closed and carry its GUID. Saving always writes
          // "@C".
          UploadStatus = eMobileUploadStatus.Closed;
          _MobileUploadGUID = Value;
          break;

          #endregion
        case "@n":
          #region " MboGoalCompletion "

          // Goal completions are only ever added.
          _MboGoalCompletions.Add(new MboProgram.GoalCompletion(Value));
          break;

          #endregion
        case "@p":
          #region " WarehouseAreaCount "

          // "!!" removes every warehouse area count with that ticket number; any other value
          // replaces by ticket number.
          if (Value.StartsWith("!!"))
          {
            RemoveWarehouseAreaCountCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else
          {
            var waCount = MobileWarehouseAreaCountParser.FromBlob(Value);
            AddOrReplaceWarehouseAreaCountCore(waCount);
          }
          break;
          #endregion
        case "@q":
          #region " LearnedBarcodes"
          // The barcode line replaces the whole learned set instead of adding to it. Saving writes
          // exactly one such line.
          NewBarcodes = MobileBarcodeParser.FromBlob(Value);
          break;
          #endregion
        case "@r":
          #region " TapLocSurveyEntry "

          // A removal drops every tap entry of the customer. It also stamps the current time as
          // the customer's update time if none is recorded yet.
          if (Value.StartsWith("!!"))
          {
            var cusNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveTapSurveyCore(cusNid);
          }
          else
          {
            var entry = new TapLocSurveyEntry(Value);
            AddTapSurveyEntryCore(entry);
          }
          break;
          #endregion
        case "@s":
          #region " QualifiedPromo "

          // The removal key is "cusNid promoCodeNid" with one space. RemoveQualifiedPromoCore does
          // not delete: it stores a placeholder promo with EntryEmpNid 0 for that pair.
          if (Value.StartsWith("!!"))
          {            
            var blobParts = Value.Substring(2).Split(' ');
            var cusNid = int.Parse(blobParts[0], CultureInfo.InvariantCulture);
            var promoCodeNid = int.Parse(blobParts[1], CultureInfo.InvariantCulture);
            RemoveQualifiedPromoCore(cusNid, promoCodeNid);
          }
          else
          {
            var qualifiedPromo = QualifiedPromo.GetQualifiedPromo(Value);
            AddOrReplaceQualifiedPromoCore(qualifiedPromo);
          }
          break;
          #endregion
        case "@t":
          #region " SampleRequest "

          // The removal drops every sample request of the customer.
          if (Value.StartsWith("!!"))
          {
            var cusNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveSampleRequestCore(cusNid);
          }
          else
          {
            var entry = new SampleRequest(Value);
            // The request goes straight into the list. AddOrReplaceSampleRequest journals a
            // removal line ahead of a replacement, so replaying keeps one request per customer.
            // POS requests, surveys and removals below follow the same pattern.
            _RecordedSampleRequests.Add(entry);
          }
          break;

          #endregion
        case "@u":
          #region " POS Request "

          if (Value.StartsWith("!!"))
          {
            var cusNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemovePOSRequestCore(cusNid);
          }
          else
          {
            // POS requests are removed by customer and appended otherwise, as for sample requests.
            var entry = new POSRequest(Value);
            _RecordedPOSRequests.Add(entry);
          }
          break;

          #endregion
        case "@v":
          #region " POS Placement/Pickup "

          // Placements and pickups are keyed by POS request number, so a later line for the same
          // request replaces the earlier one.
          if (Value.StartsWith("!!"))
          {
            var posReqNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemovePOSPlacementPickupCore(posReqNid);
          }
          else
          {
            var entry = new POSPlacementPickup(Value);
            AddPOSPlacementPickupCore(entry);
          }
          break;

          #endregion
        case "@w":
          #region " POS Survey "

          if (Value.StartsWith("!!"))
          {
            var cusNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemovePOSSurveyCore(cusNid);
          }
          else
          {
            var entry = new POSSurvey(Value);
            _RecordedPOSSurveys.Add(entry);
          }
          break;

          #endregion
        case "@x":
          #region " POS Remoal "

          if (Value.StartsWith("!!"))
          {
            // The removal key is "cusNid|scheduledRemovalID", for example "!!12|3" for customer 12
            // and scheduled removal 3.
            var splitOnPipe = Value.Substring(2).Split('|');
            var cusNid = int.Parse(splitOnPipe[0], CultureInfo.InvariantCulture);
            var scheduledRemovalID = int.Parse(splitOnPipe[1], CultureInfo.InvariantCulture);
            RemovePOSRemovalCore(cusNid, scheduledRemovalID);
          }
          else
          {
            var entry = new POSRemoval(Value);
            _RecordedPOSRemovals.Add(entry);
          }
          break;

          #endregion
        case "@y":
          #region " RetailPriceOverride "

          // Retail price overrides replace by customer and item.
          AddOrReplaceMobileRetailPriceOverrideCore(MobileRetailPriceOverrideParser.FromBlob(Value));
          break;

          #endregion
        case "@z":
          #region " RetailDateCode "

          AddOrReplaceMobileRetailDateCodeCore(MobileRetailDateCodeParser.FromBlob(Value));
          break;

          #endregion
        case "@A":
          #region " MessageAcknowledgement "

          // Acknowledgements are only ever added.
          AddMessageAcknowledgementCore(MessageAck.FromBlob(Value));
          break;

          #endregion
        case "@B":
          #region " TruckInspections "

          if (Value.StartsWith("!!"))
          {
            // A removal drops every inspection with that number; any other value is appended.
            var inspNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveTruckInspectionCore(inspNid);
          }
          else
          {
            var rec = new TruckInspection(Value);
            _RecordedTruckInspections.Add(rec);
          }
          break;

          #endregion
        case "@C":
          #region " Upload Is Closed "

          // Same as "@m": the upload is Closed and the value becomes its GUID.
          UploadStatus = eMobileUploadStatus.Closed;
          _MobileUploadGUID = Value;
          break;

          #endregion
        case "@D":
          #region " CustomerDexErrorLogEntries "

          // DEX error log entries are appended as they come, with no key.
          _CusDexErrorLogEntries.Add ( new CustomerDEXErrorLogEntry ( Value ) );
          break;

          #endregion
        case "@E":
          #region " VendingDexErrorLogEntries "

          _VendingDexErrorLogEntries.Add(new VendingDEXErrorLogEntry(Value));
          break;

          #endregion
        case "@F":
          #region " Upload Is Finalized "

          // A finalized upload still loads normally, but HasStuffToUpload reports false for it.
          UploadStatus = eMobileUploadStatus.Finalized;
          _MobileUploadGUID = Value;
          break;

          #endregion
        case "@G":
          #region " MobilePalletValidations "

          // Pallet validations are keyed by PalletID, so a later line for the same pallet replaces
          // the earlier one, and a removal of an unknown pallet changes nothing.
          if (Value.StartsWith("!!"))
          {
            var palletId = Value.Substring(2);
            RecordedBayPalletValidationsByPalletID.Remove(palletId);
          }
          else
          {
            var rec = BayPalletValidation.FromBlob(Value);
            RecordedBayPalletValidationsByPalletID[rec.PalletID] = rec;
          }
          break;

          #endregion
        case "@H":
          #region " VendingMachineDexDump "

          _VendingMachineDEXDumpEntries.Add(new VendingMachineDEXDump(Value));

          break;

          #endregion
        case "@I":
          #region " VendingSetupVerificationEntries "

          _VendSetupVerificationEntries.Add(new VendSetupVerification(Value));
          break;

          #endregion
        case "@J":
          #region " Objectives "

          // The removal value is "recNid,empNid,entryTime", as written by
          // AppendAndBackupObjectiveRemoval. For an objective without a server number, "new" plus
          // its temp number takes the place of recNid, so "!!new7,12,..." removes temp objective
          // 7.
          if (Value.StartsWith("!!"))
          {
            var splitValue = Value.Substring(2).Split(',');
            var recNidString = splitValue[0];

            if (recNidString.StartsWith("new"))
            {
              var recNid = 0;
              // this is a temp objective - use the temp nid to remove it
              var tempNid = int.Parse(recNidString.Substring("new".Length));
              int empNid;
              DateTime enteredTime;
              // An employee number that is missing or does not parse becomes 1, and a time that is
              // missing or does not parse becomes the current time. The dictionary key uses only
              // RecNid and TempNid, so these fallbacks affect just the deleted copy that is
              // stored.
              try
              {
                empNid = int.Parse(splitValue[1]);
              }
              catch
              {
                empNid = 1;
              }
              try
              {
                enteredTime = DateTime.Parse(splitValue[2]);
              }
              catch
              {
                enteredTime = DateTime.Now;
              }

              var objectiveToRemove = new Objective(recNid, empNid, enteredTime) { TempNid = tempNid };
              RemoveObjectiveCore(objectiveToRemove);

            }
            else
            {
              var recNid = int.Parse(recNidString);
              int empNid;
              DateTime entryTime;
              try
              {
                empNid = int.Parse(splitValue[1]);
              }
              catch
              {
                empNid = 1;
              }
              try
              {
                entryTime = DateTime.Parse(splitValue[2]);
              }
              catch
              {
                entryTime = DateTime.Now;
              }
              var objectiveToRemove = new Objective(recNid, empNid, entryTime);
              RemoveObjectiveCore(objectiveToRemove);
            }
            
          }
          else
          {
            var objective = Objective.FromBlob(Value);
            AddObjectiveCore(objective);
          }
          break;

          #endregion
        case "@K":
          #region " C2CSales "
          // C2C sales are appended directly here, without the key match that
          // AddOrReplaceC2CSaleCore applies to live adds.
          _RecordedC2CEntries.Add(MobileC2CSaleParser.FromBlob(Value));
          break;
          #endregion
        case "@L":
          #region " Action Items "

          // The removal takes the first action item with that number. If none matches, First
          // throws and the line is recorded as bad.
          if (Value.StartsWith ( "!!" ))
          {
            var actionItemNumber = int.Parse ( Value.Substring ( 2 ) );
            _recordedActionItems.Remove ( _recordedActionItems.First ( x => x.ActionItemNumber == actionItemNumber ) );
          }
          else
          {
            _recordedActionItems.Add(new ActionItem(Value));
          }
          break;

          #endregion
        case "@M":
          #region " EmptyCount "
          // The removal value is a full empty-count blob. It is rebuilt into an entry and removed
          // with List.Remove.
          if (Value.StartsWith("!!"))
          {
            RemoveEmptyCountEntryCore(new EmptyCountEntry(Value.Substring(2)));
          }
          else
          {
            _RecordedEmptyCounts.Add(new EmptyCountEntry(Value));
          }
          break;
          #endregion
        case "@N":
          #region " RetailerLists "

          var newRetailerInfo = RetailerInfoBlob.GetRetailerInfo(Value);
          // Retailer info for CusNid 0 is skipped without being stored.
          if (newRetailerInfo.CusNid == 0)
            return;

          AddOrReplaceRetailerInfoCore(newRetailerInfo);
          break;

          #endregion
        case "@O":
          // "@O" marks the upload Open and sets its GUID; a later status line in the same file
          // overrides it.
          UploadStatus = eMobileUploadStatus.Open;
          _MobileUploadGUID = Value;
          break;
        case "@P":
          #region " Trade Returns "

          // Only the ticket number of the rebuilt trade return decides which recorded return is
          // removed.
          if (Value.StartsWith("!!"))
          {
            var ticketNumber = (new TradeReturn(Value.Substring(2))).TicketNumber;
            RemoveTradeReturnCore(ticketNumber);
          }
          else
          {
            var tr = new TradeReturn(Value);
            _RecordedTradeReturns.Add(tr);
          }

          break;

          #endregion
        case "@Q":
          #region " AdAlertCompliance "

          // Compliance entries replace by AdAlertNid and CusNid.
          AddOrReplaceMobileAdAlertComplianceLogEntryCore(MobileAdAlertComplianceLogParser.FromBlob(Value));
          break;

          #endregion
        case "@R":
          #region " WBTG Surveys "

          // A removal drops every WBTG entry of the customer.
          if (Value.StartsWith("!!"))
          {
            var cusNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveWBTGSurveyCore(cusNid);
          }
          else
          {
            var entry = new WBTGSurveyEntry(Value);
            _RecordedWBTGSurveys.Add(entry);
          }
          
          break;

          #endregion
        case "@S":
          if (Value.StartsWith("!!"))
          {
            // "!!" removes every payment apply with that line item number; any other value
            // replaces by LineItemNid.
            RemoveCusPaymentApplyCore(int.Parse(Value.Substring(2), CultureInfo.InvariantCulture));
          }
          else
            AddOrReplaceCusPaymentApplyCore(MobilePaymentApplyParser.FromBlob(Value));
          break;
        case "@@a":
          #region " Walkarounds "

          // Walkarounds with no counts and no restocks delete their key instead of being stored.
          var walkaround = WalkaroundBlob.FromBlob(Value);
          AddOrReplaceWalkaroundCore(walkaround);
          break;

          #endregion
        case "@@b":
          #region " RequestDelta "

          // A removal drops the delta for that request line number.
          if (Value.StartsWith("!!"))
          {
            var requestLineNid = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveMobileOrderRequestDeltaCore(requestLineNid);
          }
          else
          {
            var delta = new RequestDelta(Value);
            // A delta with status DeletedByUser removes the line's delta instead of being stored,
            // as AddOrReplaceMobileOrderRequestDelta does live.
            if (delta.Status == eOrderRequestStatus.DeletedByUser)
            {
              RemoveMobileOrderRequestDeltaCore(delta.RequestLineNid);
            }
            else
            {
              AddOrReplaceMobileOrderRequestDeltaCore(delta);
            }
          }
          break;

          #endregion
        case "@@c":
          #region " ServiceTicket "

          // Only the first comma-separated field, the ticket number, keys the removal; the rest of
          // the ticket blob written after "!!" is ignored.
          if (Value.StartsWith("!!"))
          {
            var serviceTicketNumber = int.Parse(Value.Substring(2).Split(',')[0]);
            RemoveServiceTicketCore(serviceTicketNumber);
          }
          else
          {
            _serviceTickets.Add(new Upload.MobileServiceTicket(Value));
          }

          break;

          #endregion
        case "@@d":
          #region " ReplenishmentOrder "

          // Only the first comma-separated field is read as the replenishment order number.
          if (Value.StartsWith("!!"))
          {
            var replenishmentOrderNumber = int.Parse(Value.Substring(2).Split(',')[0]);
            RemoveReplenishmentOrderCore(replenishmentOrderNumber);
          }
          else
          {
            var tick = ReplenishmentOrder.FromBlob(Value);
            AddOrReplaceReplenishmentOrderCore(tick);
          }

          break;

          #endregion
        case "@V":
          #region " VendTicket "
          // Vend tickets replace by TicketNumber.
          AddOrReplaceVendTicketCore(MobileVendTicketParser.FromBlob(Value));
          break;
          #endregion
        case "@X":
          #region " MobileUxSurveyResults "
          AddOrReplaceMobileUxSurveyResultsCore(MobileUxSurveyResultsParser.FromBlob(Value));
          break;
          #endregion
        case "@Z":
          #region " New Locations "

          var loc = MobileLocationParser.FromBlob(Value);
          // A learned location replaces an earlier one for the same ItemNid and WhseNid. Null
          // entries are passed over, and the new location goes to the end of the list.
          var oldLocation = NewLocations.SingleOrDefault(x => x != null && x.ItemNid == loc.ItemNid && x.WhseNid == loc.WhseNid);
          if (oldLocation != null) NewLocations.Remove(oldLocation);
          NewLocations.Add(loc);
          break;

          #endregion
        case "@@e":
          // Planograms, display locations and display location surveys are each keyed, so a later
          // line replaces an earlier one with the same key.
          var newCustomerRetailPlanogram = CustomerRetailPlanogram.FromBlob(Value);
          AddOrReplaceCustomerRetailPlanogramCore(newCustomerRetailPlanogram);
          break;
        case "@@f":
          var displayLocation = DisplayLocationBlob.FromBlob(Value);
          AddOrReplaceDisplayLocationCore(displayLocation);
          break;
        case "@@g":
          var displayLocationSurvey = DisplayLocationSurveyBlob.FromBlob(Value);
          AddOrReplaceDisplayLocationSurveyCore(displayLocationSurvey);
          break;
        case "@@s":
          #region " TruckInventorySignature "

          // The removal value is the signature type as an integer.
          if (Value.StartsWith("!!"))
          {
            var sigType = int.Parse(Value.Substring(2), CultureInfo.InvariantCulture);
            RemoveTruckInventorySignatureCore((eTruckInventorySignatureType)sigType);
          }
          else
          {
            var rec = Upload.TruckInventorySignature.FromBlob(Value);
            AddOrReplaceTruckInventorySignatureCore(rec);
          }
          break;

          #endregion
        case "@@t":
          #region " CustomerNotes "

          // The removal value is a whole note blob; only its RecNid decides which recorded note is
          // removed.
          if (Value.StartsWith("!!"))
          {
            var note = new Download.CustomerNote(Value.Substring("!!".Length));
            RemoveCustomerNoteCore(note);
          }
          else
          {
            var recNot = new Download.CustomerNote(Value);
            _recordedCustomerNotes.Add(recNot);
          }
          break;

          #endregion
        case "@@u":
          #region " CompanyGroupNote "

          // Company group notes are appended on load, without the key match
          // AddOrReplaceCompanyGroupNote applies live.
          var cgn = new CompanyGroupNote(Value);
          _companyGroupNotes.Add(cgn);
          break;

          #endregion
        // "@@v" lines are accepted and ignored.
        case "@@v":
          break;
        // Any other header, including a three-character one not listed, ends up as a bad line.
        default:
          throw new MessageException(string.Format("Unrecognized token: {0}", Header));
      }
    }

    public static int CountUploadOrders(Stream Stream)
    {
      var cnt = 0;
      using (var sr = new StreamReader(Stream))
      {
        while (sr.Peek() != -1)
        {
          string Line = sr.ReadLine();
          if (Line.StartsWith("@"))
          {
            // Headers are always taken as two characters here, so "@@a" lines read as "@@" and
            // never match "@a".
            string Header = Line.Substring(0, 2);
            string Value = Line.Substring(2);
            if (Header == "@a")
            {
              if (Value.StartsWith("!!"))
              // a Deletion
              {
                cnt--;
              }
              else
              // an Addition
              {
                cnt++;
              }
            }
          }
        }
      }

      return cnt;
    }

    #endregion

    #region " Save/Stream/etc "

    /// <summary>
    /// Rewrites the primary file from memory. When BackupMobileUploadFileName is set, it then
    /// copies that finished file over the backup, so both files hold the current state without the
    /// earlier journal history.
    /// </summary>
    public void SaveAndBackup()
    {
      SaveFileToPrimaryStorage(PrimaryMobileUploadFileName);
      // Save backup
      if (BackupMobileUploadFileName != null)
      {
        var IsBackup = true;
        // The backup is a copy of the primary file, not a second write. It runs through
        // ExecWithRetryEvent flagged as backup.
        MobileCache.ExecWithRetryEvent(this, IsBackup, () => MobileCache.FileCopy(PrimaryMobileUploadFileName, BackupMobileUploadFileName));
      }
    }
    private static string ConvertStatusToBlobString(eMobileUploadStatus status)
    {
      if (status == eMobileUploadStatus.Open)
        return "@O";
      if (status == eMobileUploadStatus.Closed)
        return "@C";
      if (status == eMobileUploadStatus.Finalized)
        return "@F";
      throw new System.Runtime.Serialization.SerializationException(@"Cannot serialize eMobileUploadStatus.Unknown to blob string.");
    }
    /// <summary>
    /// Writes the status token and GUID first, which is the line GetMobileUploadGUID reads, then
    /// the device line, then one section per record kind. Each section writes only the records now
    /// held, so the saved file needs no removal lines except the tap survey markers. Each line uses
    /// the token the loader's switch expects.
    /// </summary>
    private void SaveToStream(StreamWriter sw)
    {
      // Write followed by WriteLine puts the token and the GUID on one line, for example "@O"
      // directly followed by the GUID.
      sw.Write(ConvertStatusToBlobString(UploadStatus));
      sw.WriteLine(_MobileUploadGUID);

      // MobileDevice must be set, since its blob is written unconditionally.
      StreamMobileDevice(sw);
      StreamOrders(sw);
      StreamNonServiceVisits(sw);
      StreamSurveys(sw);
      StreamShelfSequences(sw);
      StreamPayments(sw);
      StreamItemTransfers(sw);
      StreamPurchases(sw);
      StreamTruckCount(sw);
      StreamMobileChanges(sw);
      StreamCrashDumps(sw);
      StreamSessionLogEntries(sw);
      StreamMboGoalCompletions(sw);
      StreamWarehouseAreaCounts(sw);
      StreamBarcodes(sw);
      StreamTapSurveyEntries(sw);
      StreamWBTGSurveyEntries(sw);
      StreamQualifiedPromos(sw);
      StreamSampleRequests(sw);
      StreamPOSRequests(sw);
      StreamPOSPlacementPickups(sw);
      StreamPOSSurveys(sw);
      StreamPOSRemovals(sw);
      StreamRetailPriceOverrides(sw);
      StreamRetailDateCodes(sw);
      StreamMessageAcknowledgements(sw);
      StreamTruckInspections(sw);
      StreamMobileUxSurveyResults(sw);
      StreamVendTickets(sw);
      StreamLocations(sw);
      StreamObjectives(sw);
      StreamAdAlertComplianceLogEntries(sw);
      StreamRetailerInfos(sw);
      StreamWalkarounds(sw);
      StreamCustomerDexErrorLogEntries(sw);
      StreamVendingDexErrorLogEntries(sw);
      StreamVendingMachineDexDumpEntries(sw);
      StreamVendSetupVerificationEntries(sw);
      StreamVendC2CSalesEntries(sw);
      StreamActionItems(sw);
      StreamEmptyCountEntries(sw);
      StreamTradeReturnEntries(sw);
      StreamCusPaymentApplies(sw);
      StreamOrderRequestDeltas(sw);
      StreamTruckInventorySignatures(sw);
      StreamCustomerNotes(sw);
      StreamCompanyGroupNotes(sw);
      StreamServiceTickets(sw);
      StreamReplenishmentOrders(sw);
      StreamCustomerRetailPlanograms(sw);
      StreamDisplayLocations(sw);
      StreamDisplayLocationSurveys(sw);
    }

    /// <summary>
    /// Writes the full file to a ".tmp" file beside the target (for example up.dat becomes up.tmp
    /// in the same folder). It then deletes the target and moves the temp file into its place, so
    /// the existing file is untouched until the new content is complete. The whole sequence runs
    /// inside MobileCache.ExecWithRetryEvent flagged as primary.
    /// </summary>
    public void SaveFileToPrimaryStorage(string MobileUploadFileName)
    {
      // Write Operations
      var IsBackup = false;
      // Path.GetFileNameWithoutExtension drops the target's extension, so the temp name always
      // ends in ".tmp" whatever the target's extension is.
      var TempFileName = Path.Combine(Path.GetDirectoryName(MobileUploadFileName),
                                      Path.GetFileNameWithoutExtension(MobileUploadFileName)) + ".tmp";
      MobileCache.ExecWithRetryEvent(this, IsBackup, () =>
      {
        // A temp file left by an earlier attempt is removed before writing begins.
        FileSystem.Exec(() => File.Delete(TempFileName));
        using (var sw = new StreamWriter(TempFileName, false, Encoding.UTF8))
        {
          SaveToStream(sw);
          sw.Flush();
        }
        // The target must be deleted before File.Move, which does not overwrite an existing file.
        FileSystem.Exec(() => File.Delete(MobileUploadFileName));
        FileSystem.Exec(() => File.Move(TempFileName, MobileUploadFileName));
      }
        );
    }
    /// <summary>
    /// Appends one journal line: the token immediately followed by the value and a newline.
    /// FileMode.Append creates the file if it does not exist. Each call opens and closes the file,
    /// so nothing stays buffered between changes.
    /// </summary>
    private void AppendTokenValuePair(string FileName, string token, string value, bool IsBackup)
    {
      MobileCache.ExecWithRetryEvent(this, IsBackup, () =>
      {
        // Write-only append access always positions at the end of the file, so concurrent content
        // earlier in the file is never overwritten by this call.
        using (var fsQueue = new FileStream(FileName, FileMode.Append, FileAccess.Write))
        {
          using (var writer = new StreamWriter(fsQueue, Encoding.UTF8))
          {
            writer.Write(token);
            writer.WriteLine(value);
            writer.Close();
          }
        }
      });
    }
    /// <summary>
    /// Writes the same line to the primary file and then, when a backup name is set, to the backup.
    /// A null or empty backup name skips the backup.
    /// </summary>
    private void AppendAndBackupTokenValuePair(string token, string value)
    {
      AppendTokenValuePair(PrimaryMobileUploadFileName, token, value, false);
      // The backup write is flagged IsBackup so that ExecWithRetryEvent can treat it apart from
      // the primary write.
      if (!string.IsNullOrEmpty(BackupMobileUploadFileName))
      {
        AppendTokenValuePair(BackupMobileUploadFileName, token, value, true);
      }
    }
    /// <summary>
    /// The truck count is written only when present. A saved file never holds the "!!" form, since
    /// a missing line already means there is no truck count.
    /// </summary>
    private void StreamTruckCount(StreamWriter sw)
    {
      if (HasTruckCount)
      {
        sw.Write("@h");
        sw.WriteLine(MobileTruckCountParser.ToBlob(TruckCount));
      }
    }
    /// <summary>
    /// Each AppendAndBackup helper uses the same token as the Stream method of its kind. A live
    /// journal line and a saved line are therefore read by the same loader case.
    /// </summary>
    private void AppendAndBackupTruckCount(TruckCount TruckCount)
    {
      AppendAndBackupTokenValuePair("@h", MobileTruckCountParser.ToBlob(TruckCount));
    }
    private void AppendAndBackupTruckCountRemoval()
    {
      AppendAndBackupTokenValuePair("@h", "!!");
    }

    /// <summary>
    /// Counts are written in list order. On reload, AddOrReplaceWarehouseAreaCountCore keys them by
    /// TicketNumber again.
    /// </summary>
    private void StreamWarehouseAreaCounts(StreamWriter sw)
    {
      foreach (var wAC in _WarehouseAreaCounts)
      {
        sw.Write("@p");
        sw.WriteLine(MobileWarehouseAreaCountParser.ToBlob(wAC));
      }
    }
    private void AppendAndBackupWarehouseAreaCount(WarehouseAreaCount WarehouseAreaCount)
    {
      AppendAndBackupTokenValuePair("@p", MobileWarehouseAreaCountParser.ToBlob(WarehouseAreaCount));
    }
    /// <summary>
    /// Removal numbers are formatted with the invariant culture to match the loader's invariant
    /// int.Parse.
    /// </summary>
    private void AppendAndBackupWarehouseAreaCountRemoval(int TicketNumber)
    {
      AppendAndBackupTokenValuePair("@p", "!!" + (TicketNumber.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Always writes one line, even for an empty set. Loading the saved file therefore replaces any
    /// barcodes with exactly this set.
    /// </summary>
    private void StreamBarcodes(StreamWriter sw)
    {
      sw.Write("@q");
      sw.WriteLine(MobileBarcodeParser.ToBlob(NewBarcodes));
    }

    /// <summary>
    /// Null entries are skipped, matching the null checks in the loader and in
    /// AddNewLearnedLocation.
    /// </summary>
    private void StreamLocations(StreamWriter sw)
    {
      foreach (var loc in NewLocations.Where(x => !(x == null)))
      {
        sw.Write("@Z");
        sw.WriteLine(MobileLocationParser.ToBlob(loc));
      }
    }
    /// <summary>
    /// A changed location is journaled in full. On replay, the loader drops the earlier entry for
    /// the same item and warehouse.
    /// </summary>
    private void AppendAndBackupNewLocation(LearnedLocation loc)
    {
      AppendAndBackupTokenValuePair("@Z", MobileLocationParser.ToBlob(loc));
    }

    private void StreamPurchases(StreamWriter sw)
    {
      foreach (var v in _Purchases)
      {
        sw.Write("@g");
        sw.WriteLine(MobilePurchaseParser.ToBlob(v));
      }
    }
    /// <summary>
    /// The purchase is journaled through MobilePurchaseParser, the same parser StreamPurchases
    /// uses.
    /// </summary>
    private void AppendAndBackupPurchase(sollevik.PricingLogic.Purchase Purchase)
    {
      AppendAndBackupTokenValuePair("@g", MobilePurchaseParser.ToBlob(Purchase));
    }
    private void AppendAndBackupPurchaseRemoval(int TicketNumber)
    {
      AppendAndBackupTokenValuePair("@g", "!!" + (TicketNumber.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// The transfer's EditableStatus is passed to the parser separately from the transfer itself.
    /// </summary>
    private void StreamItemTransfers(StreamWriter sw)
    {
      foreach (var v in _itemTransfers.Values)
      {
        sw.Write("@f");
        sw.WriteLine(MobileItemTransferParser.ToBlob(v, v.EditableStatus));
      }
    }
    private void AppendAndBackupItemTransfer(sollevik.PricingLogic.ItemTransfer ItemTransfer)
    {
      AppendAndBackupTokenValuePair("@f", MobileItemTransferParser.ToBlob(
        ItemTransfer,
        ItemTransfer.EditableStatus));
    }
    private void AppendAndBackupItemTransferRemoval(int TicketNumber)
    {
      AppendAndBackupTokenValuePair("@f", "!!" + (TicketNumber.ToString(CultureInfo.InvariantCulture)));
    }
    private void StreamPayments(StreamWriter sw)
    {
      foreach (var v in _RecordedPayments)
      {
        sw.Write("@e");
        sw.WriteLine(MobilePaymentParser.ToBlob(v));
      }
    }
    private void AppendAndBackupPayment(MobilePayment MobilePayment)
    {
      AppendAndBackupTokenValuePair("@e", MobilePaymentParser.ToBlob(MobilePayment));
    }
    private void AppendAndBackupPaymentRemoval(int PaymentNumber)
    {
      AppendAndBackupTokenValuePair("@e", "!!" + (PaymentNumber.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// On reload, apply lines are keyed by LineItemNid again.
    /// </summary>
    private void StreamCusPaymentApplies(StreamWriter sw)
    {
      foreach (var v in _RecordedCusPaymentApplies)
      {
        sw.Write("@S");
        sw.WriteLine(MobilePaymentApplyParser.ToBlob(v));
      }
    }
    private void AppendAndBackupCusPaymentApply(sollevik.PricingLogic.CusPaymentApply MobilePaymentApply)
    {
      AppendAndBackupTokenValuePair("@S", MobilePaymentApplyParser.ToBlob(MobilePaymentApply));
    }
    private void AppendAndBackupCusPaymentApplyRemoval(int PaymentApplyNumber)
    {
      AppendAndBackupTokenValuePair("@S", "!!" + (PaymentApplyNumber.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// One line per customer's shelf sequence, since the list holds at most one per customer.
    /// </summary>
    private void StreamShelfSequences(StreamWriter sw)
    {
      foreach (var v in _ModifiedShelfSequences)
      {
        sw.Write("@d");
        sw.WriteLine(MobileShelfSequenceParser.ToBlob(v));
      }
    }
    private void AppendAndBackupShelfSequence(MobileShelfSequence ShelfSequence)
    {
      AppendAndBackupTokenValuePair("@d", MobileShelfSequenceParser.ToBlob(ShelfSequence));
    }
    /// <summary>
    /// Surveys reload keyed by TicketNumber.
    /// </summary>
    private void StreamSurveys(StreamWriter sw)
    {
      foreach (var v in _RecordedSurveys)
      {
        sw.Write("@c");
        sw.WriteLine(MobileSurveyParser.ToBlob(v));
      }
    }
    private void AppendAndBackupMobileSurvey(MobileSurvey MobileSurvey)
    {
      AppendAndBackupTokenValuePair("@c", MobileSurveyParser.ToBlob(MobileSurvey));
    }
    /// <summary>
    /// UX survey results reload keyed by customer and survey.
    /// </summary>
    private void StreamMobileUxSurveyResults(StreamWriter sw)
    {
      foreach (var r in _RecordedUxSurveyResults)
      {
        sw.Write("@X");
        sw.WriteLine(MobileUxSurveyResultsParser.ToBlob(r));
      }
    }
    private void AppendAndBackupMobileUxSurveyResults(MobileUxSurveyResults mobileUxSurveyResults)
    {
      AppendAndBackupTokenValuePair("@X", MobileUxSurveyResultsParser.ToBlob(mobileUxSurveyResults));
    }
    private void StreamNonServiceVisits(StreamWriter sw)
    {
      foreach (var v in _NonServiceVisits)
      {
        sw.Write("@b");
        sw.WriteLine(MobileVisitParser.ToBlob(v));
      }
    }
    private void AppendAndBackupNonServiceVisit(MobileVisit NonServiceVisit)
    {
      AppendAndBackupTokenValuePair("@b", MobileVisitParser.ToBlob(NonServiceVisit));
    }
    /// <summary>
    /// Vend tickets reload keyed by TicketNumber.
    /// </summary>
    private void StreamVendTickets(StreamWriter sw)
    {
      foreach (var v in _VendTickets)
      {
        sw.Write("@V");
        sw.WriteLine(MobileVendTicketParser.ToBlob(v));
      }
    }
    private void AppendAndBackupVendTicket(VendTicket VendTicket)
    {
      AppendAndBackupTokenValuePair("@V", MobileVendTicketParser.ToBlob(VendTicket));
    }
    /// <summary>
    /// The objective's own blob is journaled; AddObjectiveCore keys it by RecNid and TempNid on
    /// replay.
    /// </summary>
    private void AppendAndBackupObjective(Objective objective)
    {
      AppendAndBackupTokenValuePair("@J", objective.ToBlob());
    }
    /// <summary>
    /// Builds "!!recNid,empNid,entryTime" from the objective's fields, using "new" plus TempNid
    /// when RecNid is 0. For example, RecNid 0, TempNid 7 and employee 12 give "!!new7,12,"
    /// followed by the entry time in the current culture, which the loader reads back with
    /// DateTime.Parse. A null objective writes nothing.
    /// </summary>
    private void AppendAndBackupObjectiveRemoval(Objective objective)
    {
      if ( objective == null )
        return;

      // Construct this stuff from scratch to make sure it can't change!
      var recNidString = objective.RecNid != 0 ? objective.RecNid.ToString() : "new" + objective.TempNid;
      var empNid = objective.EnteredByEmpNid.ToString ();
      var entryTime = objective.EntryTime.ToString ();
      string[] strings = {recNidString, empNid, entryTime};
      var value = string.Join(",", strings);

      AppendAndBackupTokenValuePair("@J", "!!" + value);
    }
    private void StreamObjectives(StreamWriter sw)
    {
      foreach (var v in RecordedObjectives)
      {
        sw.Write("@J");
        sw.WriteLine(v.ToBlob());
      }
    }

    /// <summary>
    /// Action items are journaled as their own blob. Replay appends them, and an "!!" line removes
    /// by number.
    /// </summary>
    private void AppendAndBackupActionItem(ActionItem actionItem)
    {
      AppendAndBackupTokenValuePair ( "@L", actionItem.ToBlob () );
    }
    private void AppendAndBackupActionItemRemoval(int ActionItemNumber)
    {
      AppendAndBackupTokenValuePair ( "@L", "!!" + ActionItemNumber );
    }
    private void StreamActionItems(StreamWriter sw)
    {
      foreach (var v in _recordedActionItems)
      {
        sw.Write("@L");
        sw.WriteLine(v.ToBlob());
      }
    }

    private void AppendAndBackupEmptyCountEntry(EmptyCountEntry emptyCountEntry)
    {
      AppendAndBackupTokenValuePair ( "@M", emptyCountEntry.ToBlob () );
    }
    /// <summary>
    /// The removal carries the whole entry blob, which the loader turns back into an entry and
    /// removes from the list.
    /// </summary>
    private void AppendAndBackupEmptyCountEntryRemoval(EmptyCountEntry emptyCountEntry)
    {
      AppendAndBackupTokenValuePair ( "@M", "!!" + emptyCountEntry.ToBlob () );
    }


    private void AppendAndBackupCustomerNote(Download.CustomerNote customerNote)
    {
      AppendAndBackupTokenValuePair("@@t", customerNote.ToBlob());
    }
    /// <summary>
    /// The removal also carries the whole note blob. The loader uses only its RecNid.
    /// </summary>
    private void AppendAndBackupCustomerNoteRemoval(Download.CustomerNote customerNote)
    {
      AppendAndBackupTokenValuePair("@@t", "!!" + customerNote.ToBlob());
    }

    /// <summary>
    /// Only adds are journaled here. A change of text writes the whole note again.
    /// </summary>
    private void AppendAndBackupCompanyGroupNote(CompanyGroupNote note)
    {
      AppendAndBackupTokenValuePair("@@u", note.ToBlob());
    }
    private void AppendAndBackupServiceTicket(Upload.MobileServiceTicket tkt)
    {
      AppendAndBackupTokenValuePair("@@c", tkt.ToBlob());
    }
    /// <summary>
    /// Writes the whole ticket blob after "!!". The loader keys the removal on its first comma
    /// field.
    /// </summary>
    private void AppendAndBackupServiceTicketRemoval(Upload.MobileServiceTicket tkt)
    {
      AppendAndBackupTokenValuePair("@@c", "!!" + tkt.ToBlob());
    }

    private void AppendAndBackupReplenishmentOrder(ReplenishmentOrder tkt)
    {
      AppendAndBackupTokenValuePair("@@d", tkt.ToBlob());
    }
    /// <summary>
    /// Only the number is written. The loader still splits on commas and takes the first field,
    /// which here is the whole value.
    /// </summary>
    private void AppendAndBackupReplenishmentOrderRemoval(int replenishmentOrderTicketNumber)
    {
      AppendAndBackupTokenValuePair("@@d", "!!" + replenishmentOrderTicketNumber.ToString());
    }
    /// <summary>
    /// Each stored ticket is written once. On reload each line is appended to the list.
    /// </summary>
    private void StreamServiceTickets(StreamWriter sw)
    {
      foreach (var v in _serviceTickets)
      {
        sw.Write("@@c");
        sw.WriteLine(v.ToBlob());
      }
    }
    /// <summary>
    /// Replenishment orders reload keyed by TicketNumber.
    /// </summary>
    private void StreamReplenishmentOrders(StreamWriter sw)
    {
      foreach (var v in ReplenishmentOrders)
      {
        sw.Write("@@d");
        sw.WriteLine(v.ToBlob());
      }
    }
    /// <summary>
    /// Planograms reload keyed by their identifying key.
    /// </summary>
    private void StreamCustomerRetailPlanograms(StreamWriter sw)
    {
      foreach (var customerRetailPlanogram in CustomerRetailPlanograms)
      {
        sw.Write("@@e");
        sw.WriteLine(customerRetailPlanogram.ToBlob());
      }
    }
    /// <summary>
    /// Display locations reload keyed by DisplayLocationNid.
    /// </summary>
    private void StreamDisplayLocations(StreamWriter sw)
    {
      foreach (var loc in DisplayLocations)
      {
        sw.Write("@@f");
        sw.WriteLine(DisplayLocationBlob.ToBlob(loc));
      }
    }
    private void StreamDisplayLocationSurveys(StreamWriter sw)
    {
      foreach (var survey in DisplayLocationSurveys)
      {
        sw.Write("@@g");
        sw.WriteLine(DisplayLocationSurveyBlob.ToBlob(survey));
      }
    }
    /// <summary>
    /// Each empty count is written as its full blob.
    /// </summary>
    private void StreamEmptyCountEntries(StreamWriter sw)
    {
      foreach (var emptyCountEntry in _RecordedEmptyCounts)
      {
        sw.Write("@M");
        sw.WriteLine(emptyCountEntry.ToBlob());
      }
    }
    private void StreamOrders(StreamWriter sw)
    {
      foreach (var v in Orders)
      {
        sw.Write("@a");
        sw.WriteLine(v.Blob);
      }
    }
    private void AppendAndBackupOrder(OrderBlob mobileOrder)
    {
      AppendAndBackupTokenValuePair("@a", mobileOrder.Blob);
    }
    private void AppendAndBackupOrderRemoval(int OrderNumber)
    {
      AppendAndBackupTokenValuePair("@a", "!!" + (OrderNumber.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// Changes reload keyed by Change kind and RecNid.
    /// </summary>
    private void StreamMobileChanges(StreamWriter sw)
    {
      foreach (var v in MobileChanges)
      {
        sw.Write("@i");
        sw.WriteLine(v.ToBlob());
      }
    }
    private void AppendAndBackupMobileChange(MobileDatabase.Upload.MobileChange MobileChange)
    {
      AppendAndBackupTokenValuePair("@i", MobileChange.ToBlob());
    }
    private void StreamMobileDevice(StreamWriter sw)
    {
      sw.Write("@j");
      sw.WriteLine(this.MobileDevice.ToBlob());
    }
    /// <summary>
    /// Crash dumps are written in the order they were added.
    /// </summary>
    private void StreamCrashDumps(StreamWriter sw)
    {
      foreach (var v in CrashDumps)
      {
        sw.Write("@k");
        sw.WriteLine(v.ToBlob());
      }
    }
    private void AppendAndBackupCrashDump(MobileCrashDump CrashDump)
    {
      AppendAndBackupTokenValuePair("@k", CrashDump.ToBlob());
    }
    /// <summary>
    /// Session log lines keep their order, which GetRouteAnalyzerEvents depends on after a reload.
    /// </summary>
    private void StreamSessionLogEntries(StreamWriter sw)
    {
      foreach (var v in SessionLogEntries)
      {
        sw.Write("@l");
        sw.WriteLine(v.ToBlob());
      }
    }
    private void AppendAndBackupSessionLogEntry(NewSessionLogEntry x)
    {
      AppendAndBackupTokenValuePair("@l", x.ToBlob());
    }
    private void StreamRetailerInfos(StreamWriter sw)
    {
      foreach (var v in RetailerInfos)
      {
        string value = RetailerInfoBlob.GetBlob(v, true);
        sw.Write("@N");
        sw.WriteLine(value);
      }
    }
    /// <summary>
    /// Uses the same GetBlob call as StreamRetailerInfos, so live and saved lines match.
    /// </summary>
    private void AppendAndBackupRetailerInfo(RetailerInfo RetailerInfo)
    {
      string value = RetailerInfoBlob.GetBlob(RetailerInfo, true);
      AppendAndBackupTokenValuePair("@N", value);
    }
    /// <summary>
    /// Walkarounds with no counts and no restocks are never stored, so every written line reloads
    /// as a stored walkaround.
    /// </summary>
    private void StreamWalkarounds(StreamWriter sw)
    {
      foreach (var v in Walkarounds)
      {
        string value = WalkaroundBlob.GetBlob(v, true);
        sw.Write("@@a");
        sw.WriteLine(value);
      }
    }
    /// <summary>
    /// An emptied walkaround is still journaled, and on replay it deletes the key.
    /// </summary>
    private void AppendAndBackupWalkaround(Walkaround Walkaround)
    {
      string value = WalkaroundBlob.GetBlob(Walkaround, true);
      AppendAndBackupTokenValuePair("@@a", value);
    }


    /// <summary>
    /// The planogram serializes itself, unlike display locations, which go through
    /// DisplayLocationBlob.
    /// </summary>
    private void AppendAndBackupCustomerRetailPlanogram(CustomerRetailPlanogram customerRetailPlanogram)
    {      
      string value = customerRetailPlanogram.ToBlob();
      AppendAndBackupTokenValuePair("@@e", value);
    }

    private void AppendAndBackupDisplayLocation(DisplayLocation displayLocation)
    {
      string value = DisplayLocationBlob.ToBlob(displayLocation);
      AppendAndBackupTokenValuePair("@@f", value);
    }

    private void AppendAndBackupDisplayLocationSurvey(DisplayLocationSurvey survey)
    {
      string value = DisplayLocationSurveyBlob.ToBlob(survey);
      AppendAndBackupTokenValuePair("@@g", value);
    }

    /// <summary>
    /// Goal completions are written in the order they were added.
    /// </summary>
    private void StreamMboGoalCompletions(StreamWriter sw)
    {
      foreach (var v in MboGoalCompletions)
      {
        sw.Write("@n");
        sw.WriteLine(v.ToBlob());
      }
    }
    private void AppendAndBackupMboGoalCompletion(MboProgram.GoalCompletion GoalCompletion)
    {
      AppendAndBackupTokenValuePair("@n", GoalCompletion.ToBlob());
    }
    /// <summary>
    /// First writes "!!cusNid" for each customer whose tap surveys changed but who has no entries
    /// left, so the loader's removal branch re-creates that customer's change marker. Then it
    /// writes every entry. On reload, a marker's time becomes the load time, and a customer with
    /// entries takes the time of its first loaded entry.
    /// </summary>
    private void StreamTapSurveyEntries(StreamWriter sw)
    {
      // stream updates indicators (timestamps) for any
      // customers that didn't have new/updated entries
      var cusNidsFromUpdatesAndInserts = RecordedTapSurveys.Select(entry => entry.CusNid);
      // Example: changed customers 5 and 8 with entries only for customer 5 give one "@r!!8" line,
      // followed by the entries for 5.
      var cusNidsWithNoSingleSurveyEntryUpdate = CusNidsWithTapSurveyUpdates.Where(cusNid => !cusNidsFromUpdatesAndInserts.Contains(cusNid));

      foreach (var cusNid in cusNidsWithNoSingleSurveyEntryUpdate)
      {
        sw.Write("@r"); // token
        sw.WriteLine("!!" + cusNid);
      }

      // and stream new/updated tap survey entries
      foreach (var entry in RecordedTapSurveys)
      {
        // Entries are written after the markers, so a marker for one customer never removes
        // another customer's entries on reload.
        sw.Write("@r"); // token
        sw.WriteLine(entry.ToBlob());
      }
    }
    /// <summary>
    /// WBTG entries reload by being appended, in this order.
    /// </summary>
    private void StreamWBTGSurveyEntries(StreamWriter sw)
    {
      foreach (var entry in RecordedWBTGSurveys)
      {
        sw.Write("@R"); // token
        sw.WriteLine(entry.ToBlob());
      }
    }
    private void AppendAndBackupTapSurveyEntry(TapLocSurveyEntry Entry)
    {
      AppendAndBackupTokenValuePair("@r", Entry.ToBlob());
    }
    /// <summary>
    /// A removal drops all of the customer's entries on replay and sets its change marker if it has
    /// none.
    /// </summary>
    private void AppendAndBackupTapSurveyRemoval(int cusNid)
    {
      AppendAndBackupTokenValuePair("@r", "!!" + cusNid);
    }
    private void AppendAndBackupWBTGSurveyEntry(WBTGSurveyEntry Entry)
    {
      AppendAndBackupTokenValuePair("@R", Entry.ToBlob());
    }
    private void AppendAndBackupWBTGSurveyRemoval(int cusNid)
    {
      AppendAndBackupTokenValuePair("@R", "!!" + (cusNid.ToString(CultureInfo.InvariantCulture)));
    }
    private void StreamSampleRequests(StreamWriter sw)
    {
      foreach (var sampleRequest in RecordedSampleRequests)
      {
        sw.Write("@t");
        sw.WriteLine(sampleRequest.ToBlob());
      }
    }
    private void AppendAndBackupSampleRequest(SampleRequest sampleRequest)
    {
      AppendAndBackupTokenValuePair("@t", sampleRequest.ToBlob());
    }
    private void AppendAndBackupSampleRequestRemoval(int cusNid)
    {
      AppendAndBackupTokenValuePair("@t", "!!" + (cusNid.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// POS requests are written one line each and appended on reload.
    /// </summary>
    private void StreamPOSRequests(StreamWriter sw)
    {
      foreach (var posRequest in RecordedPOSRequests)
      {
        sw.Write("@u");
        sw.WriteLine(posRequest.ToBlob());
      }
    }
    private void AppendAndBackupPOSRequest(POSRequest posRequest)
    {
      AppendAndBackupTokenValuePair("@u", posRequest.ToBlob());
    }
    private void AppendAndBackupPOSRequestRemoval(int cusNid)
    {
      AppendAndBackupTokenValuePair("@u", "!!" + (cusNid.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// Placements and pickups reload keyed by POS request number.
    /// </summary>
    private void StreamPOSPlacementPickups(StreamWriter sw)
    {
      foreach (var posPlacementPickup in RecordedPOSPlacementPickups)
      {
        sw.Write("@v");
        sw.WriteLine(posPlacementPickup.ToBlob());
      }
    }
    private void AppendAndBackupPOSPlacementPickup(POSPlacementPickup posPlacementPickup)
    {
      AppendAndBackupTokenValuePair("@v", posPlacementPickup.ToBlob());
    }
    private void AppendAndBackupPOSPlacementPickupRemoval(int posRequestNid)
    {
      AppendAndBackupTokenValuePair("@v", "!!" + (posRequestNid.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// POS surveys are written one line each and appended on reload.
    /// </summary>
    private void StreamPOSSurveys(StreamWriter sw)
    {
      foreach (var posSurvey in RecordedPOSSurveys)
      {
        sw.Write("@w");
        sw.WriteLine(posSurvey.ToBlob());
      }
    }
    private void AppendAndBackupPOSSurvey(POSSurvey posSurvey)
    {
      AppendAndBackupTokenValuePair("@w", posSurvey.ToBlob());
    }
    private void AppendAndBackupPOSSurveyRemoval(int cusNid)
    {
      AppendAndBackupTokenValuePair("@w", "!!" + (cusNid.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// POS removals are written one line each and appended on reload.
    /// </summary>
    private void StreamPOSRemovals(StreamWriter sw)
    {
      foreach (var posRemoval in RecordedPOSRemovals)
      {
        sw.Write("@x");
        sw.WriteLine(posRemoval.ToBlob());
      }
    }
    private void AppendAndBackupPOSRemoval(POSRemoval posRemoval)
    {
      AppendAndBackupTokenValuePair("@x", posRemoval.ToBlob());
    }
    /// <summary>
    /// Writes "!!cusNid|scheduledRemovalID", for example "!!12|3", which the loader splits on the
    /// pipe.
    /// </summary>
    private void AppendAndBackupPOSRemoval(int cusNid, int scheduledRemovalID)
    {
      AppendAndBackupTokenValuePair("@x", "!!" + (cusNid.ToString(CultureInfo.InvariantCulture) + "|" + scheduledRemovalID.ToString(CultureInfo.InvariantCulture)));
    }
    /// <summary>
    /// Overrides reload keyed by customer and item.
    /// </summary>
    private void StreamRetailPriceOverrides(StreamWriter sw)
    {
      foreach (var v in _RecordedRetailPriceOverrides)
      {
        sw.Write("@y");
        sw.WriteLine(MobileRetailPriceOverrideParser.ToBlob(v));
      }
    }
    private void AppendAndBackupRetailPriceOverride(RetailPriceOverride RetailPriceOverride)
    {
      AppendAndBackupTokenValuePair("@y", MobileRetailPriceOverrideParser.ToBlob(RetailPriceOverride));
    }
    /// <summary>
    /// Date codes reload keyed by customer and item.
    /// </summary>
    private void StreamRetailDateCodes(StreamWriter sw)
    {
      foreach (var v in _RecordedRetailDateCodes)
      {
        sw.Write("@z");
        sw.WriteLine(MobileRetailDateCodeParser.ToBlob(v));
      }
    }
    private void AppendAndBackupRetailDateCode(RetailDateCode RetailDateCode)
    {
      AppendAndBackupTokenValuePair("@z", MobileRetailDateCodeParser.ToBlob(RetailDateCode));
    }
    /// <summary>
    /// Compliance entries reload keyed by AdAlertNid and CusNid.
    /// </summary>
    private void StreamAdAlertComplianceLogEntries(StreamWriter sw)
    {
      foreach (var v in _RecordedAdAlertComplianceLogEntries)
      {
        sw.Write("@Q");
        sw.WriteLine(MobileAdAlertComplianceLogParser.ToBlob(v));
      }
    }
    private void AppendAndBackupAdAlertComplianceLogEntry(AdAlertComplianceLogEntry adAlertComplianceLogEntry)
    {
      AppendAndBackupTokenValuePair("@Q", MobileAdAlertComplianceLogParser.ToBlob(adAlertComplianceLogEntry));
    }
    /// <summary>
    /// Acknowledgements are written in the order they were added.
    /// </summary>
    private void StreamMessageAcknowledgements(StreamWriter sw)
    {
      foreach (var ack in _MessageAcknowledgements)
      {
        sw.Write("@A");
        sw.WriteLine(ack.ToBlob());
      }
    }
    private void AppendAndBackupMessageAck(MessageAck ack)
    {
      AppendAndBackupTokenValuePair("@A", ack.ToBlob());
    }
    private void StreamQualifiedPromos(StreamWriter sw)
    {
      foreach (var qp in QualifiedPromos)
      {
        sw.Write("@s");
        sw.WriteLine(QualifiedPromo.GetBlob(qp));
      }
    }
    private void AppendAndBackupQualifiedPromo(QualifiedPromo qp)
    {
      AppendAndBackupTokenValuePair("@s", QualifiedPromo.GetBlob(qp));
    }
    /// <summary>
    /// Writes "!!cusNid promoCodeNid" separated by one space, for example "!!12 7".
    /// </summary>
    private void AppendAndBackupQualifiedPromoRemoval(int cusNid, int promoCodeNid)
    {
      AppendAndBackupTokenValuePair("@s", "!!" + cusNid.ToString(CultureInfo.InvariantCulture) + " " + promoCodeNid.ToString(CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Inspections are written one line each and appended on reload.
    /// </summary>
    private void StreamTruckInspections(StreamWriter sw)
    {
      foreach (var rec in RecordedTruckInspections)
      {
        sw.Write("@B");
        sw.WriteLine(rec.ToBlob());
      }
    }
    private void AppendAndBackupTruckInspection(TruckInspection truckInspection)
    {
      AppendAndBackupTokenValuePair("@B", truckInspection.ToBlob());
    }
    private void AppendAndBackupTruckInspectionRemoval(int truckInspNid)
    {
      AppendAndBackupTokenValuePair("@B", "!!" + truckInspNid.ToString(CultureInfo.InvariantCulture));
    }
    private void StreamCustomerDexErrorLogEntries(StreamWriter sw)
    {
      foreach (var cdxe in CustomerDexErrorLogEntries)
      {
        sw.Write("@D");
        sw.WriteLine(cdxe.ToBlob());
      }
    }
    private void AppendAndBackupCustomerDexErrorLogEntry(CustomerDEXErrorLogEntry logEntry)
    {
      AppendAndBackupTokenValuePair("@D", logEntry.ToBlob());
    }

    private void AppendAndBackupVendingDexErrorLogEntry(VendingDEXErrorLogEntry logEntry)
    {
      AppendAndBackupTokenValuePair("@E", logEntry.ToBlob());
    }
    private void StreamVendingDexErrorLogEntries(StreamWriter sw)
    {
      foreach (var cdxe in VendingDexErrorLogEntries)
      {
        sw.Write("@E");
        sw.WriteLine(cdxe.ToBlob());
      }
    }
    private void StreamVendingMachineDexDumpEntries(StreamWriter sw)
    {
      foreach (var cdxe in VendingMachineDEXDumpEntries)
      {
        sw.Write("@H");
        sw.WriteLine(cdxe.ToBlob());
      }
    }
    private void AppendAndBackupVendingMachineDexDumpEntry(VendingMachineDEXDump logEntry)
    {
      AppendAndBackupTokenValuePair("@H", logEntry.ToBlob());
    }
    /// <summary>
    /// Verification entries are written one per stored entry; the live add keeps one per EquipNid.
    /// </summary>
    private void StreamVendSetupVerificationEntries(StreamWriter sw)
    {
      foreach (var veriEntry in VendSetupVerificationEntries)
      {
        sw.Write("@I");
        sw.WriteLine(veriEntry.ToBlob());
      }
    }
    private void AppendAndBackupVendSetupVerificationEntry(VendSetupVerification entry)
    {
      AppendAndBackupTokenValuePair("@I", entry.ToBlob());
    }
    private void AppendAndBackupC2CSaleEntry(MobileC2CSale entry)
    {
      AppendAndBackupTokenValuePair("@K", entry.ToBlob());
    }
    /// <summary>
    /// C2C sales are written one line each.
    /// </summary>
    private void StreamVendC2CSalesEntries(StreamWriter sw)
    {
      foreach (var c2cEntry in RecordedC2CEntries)
      {
        sw.Write("@K");
        sw.WriteLine(c2cEntry.ToBlob());
      }
    }
    private void AppendAndBackupTradeReturn(TradeReturn entry)
    {
      AppendAndBackupTokenValuePair("@P", entry.ToBlob());
    }
    /// <summary>
    /// The ticket number is formatted with the invariant culture. The loader rebuilds a TradeReturn
    /// from that value and reads only its TicketNumber.
    /// </summary>
    private void AppendAndBackupTradeReturnRemoval(int ticketNumber)
    {
      AppendAndBackupTokenValuePair("@P", "!!" + ticketNumber.ToString(CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Trade returns are written with their temporary or server ticket numbers as stored.
    /// </summary>
    private void StreamTradeReturnEntries(StreamWriter sw)
    {
      foreach (var c2cEntry in RecordedTradeReturns)
      {
        sw.Write("@P");
        sw.WriteLine(c2cEntry.ToBlob());
      }
    }
    private void AppendAndBackupBayPalletValidation(BayPalletValidation entry)
    {
      AppendAndBackupTokenValuePair("@G", entry.ToBlob());
    }
    /// <summary>
    /// The pallet ID is written as it stands after "!!" and read back the same way.
    /// </summary>
    private void AppendAndBackupBayPalletValidationRemoval(string PalletID)
    {
      AppendAndBackupTokenValuePair("@G", "!!" + PalletID);
    }
    private void AppendAndBackupRequestDelta(RequestDelta requestDelta)
    {
      AppendAndBackupTokenValuePair("@@b", requestDelta.ToBlob());
    }
    /// <summary>
    /// Only RequestLineNid is written. The loader removes the delta with that number.
    /// </summary>
    private void AppendAndBackupRequestDeltaRemoval(RequestDelta requestDelta)
    {
      AppendAndBackupTokenValuePair("@@b", "!!" + requestDelta.RequestLineNid);
    }
    private void AppendAndBackupTruckInventorySignature(Upload.TruckInventorySignature signature)
    {
      AppendAndBackupTokenValuePair("@@s", signature.ToBlob());
    }
    /// <summary>
    /// The enum is written as its integer value, which the loader parses and casts back.
    /// </summary>
    private void AppendAndBackupTruckInventorySignatureRemoval(eTruckInventorySignatureType signatureType)
    {
      AppendAndBackupTokenValuePair("@@s", "!!" + (int)signatureType);
    }
    /// <summary>
    /// Deltas reload keyed by RequestLineNid.
    /// </summary>
    private void StreamOrderRequestDeltas(StreamWriter sw)
    {
      foreach (var delta in OrderRequestDeltas)
      {
        sw.Write("@@b");
        sw.WriteLine(delta.ToBlob());
      }
    }
    private void StreamBayPalletValidationEntries(StreamWriter sw)
    {
      foreach (var rec in RecordedBayPalletValidations)
      {
        sw.Write("@G");
        sw.WriteLine(rec.ToBlob());
      }
    }
    /// <summary>
    /// Signatures reload keyed by signature type.
    /// </summary>
    private void StreamTruckInventorySignatures(StreamWriter sw)
    {
      foreach (Upload.TruckInventorySignature signature in TruckInventorySignatures)
      {
        sw.Write("@@s");
        sw.WriteLine(signature.ToBlob());
      }
    }
    /// <summary>
    /// Customer notes are written as full blobs and appended on reload.
    /// </summary>
    private void StreamCustomerNotes(StreamWriter sw)
    {
      foreach (var note in RecordedCustomerNotes)
      {
        sw.Write("@@t");
        sw.WriteLine(note.ToBlob());
      }
    }
    /// <summary>
    /// Company group notes are written as full blobs and appended on reload.
    /// </summary>
    private void StreamCompanyGroupNotes(StreamWriter sw)
    {
      foreach (var note in CompanyGroupNotes)
      {
        sw.Write("@@u");
        sw.WriteLine(note.ToBlob());
      }
    }
    #endregion
  }
}
