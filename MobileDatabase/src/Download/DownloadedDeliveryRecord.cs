using System;
using sollevik.PricingLogic;
using MobileDatabase.Upload;
using sollevik;
using System.Globalization;

namespace MobileDatabase.Download
{
  public class DownloadedDeliveryRecord : PlusOptionRecord
  {
    /// <summary>
    /// The large order blob stays buffered until Blob is first read.
    /// </summary>
    private FieldScanner.BigBufferedString BufferedBlob;
    private string _Blob;

    public DownloadedDeliveryRecord()
    {
    }

    public override string ToString()
    {
      return $"Order #{RecKey}";
    }

    public string Blob
    {
      get
      {
        // Converts the buffer once and caches the string for later reads.
        if( _Blob == null)
        {
          _Blob = BufferedBlob.ToString();
        }
        return _Blob;
      }
    }

    /// <summary>
    /// This constructor is only called by the code that creates collections of these.
    /// </summary>
    internal DownloadedDeliveryRecord( FieldScanner rr)
      : base( rr)
    {
      // The blob is the last field read from the download record.
      BufferedBlob = rr.FetchBigBufferedString( true);
    }

    /// <summary>
    /// This will make an sollevik.PricingLogic.Order out of one of these downloaded.
    /// </summary>
    public sollevik.PricingLogic.Order LoadMobileOrder( IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache)
    {
      int i = int.Parse( RecKey, CultureInfo.InvariantCulture);

      Order ops;
      try
      {
        ops = MobileOrderParser.FromBlob( databaseCache, orderCalculatorCache, i, Blob);

        // store the original qty shipped on each order line
        int uniqueifier = 1;
        foreach( OrderLine ol in ops.OrderLines)
        {
          // for the "return empties" book line
          if( ol.ItemNid == 0)
          {
            ol.OriginalQtyShipped = 0;
          }
          else
          {
            ol.OriginalQtyShipped = ol.QtyShipped;
          }
          // Keeps the downloaded quantity and writeoff so that later edits can be compared with
          // them.
          ol.OriginalItemWriteoffNid = ol.ItemWriteoffNid;
          ol.Uniqueifier = uniqueifier;
          if( ol.ItemNid != 0)
          {
            uniqueifier++;
          }
          ol.WasDownloaded = true;
        }
      }
      catch( Exception ex)
      {
        // Wraps any parse or setup failure with the order number so the failing download can be
        // identified.
        throw new ApplicationException( $"Could not load mobile order #{i}:\r\n{ex.Message}", ex);
      }
      return ops;
    }
  }
}
