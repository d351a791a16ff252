using System;
using System.Collections.Generic;
using static MobilePrinting.PrintReport;
using System.Linq;
using sollevik;

namespace MobilePrinting
{
  public class CommandBuilderForAlvezo : CommandBuilderBase
  {
    private const string ESC = "\x1b";
    private const string SmallFont = "MF226";

    private int _offset;

    /// <summary>
    /// This is also an indicator that the report has no more content to draw.  See the Draw methods.
    /// </summary>
    private bool _startNewSection;

    public override IEnumerable<string> PreparePrinter()
    {
      yield break;
    }

    protected override IEnumerable<string> PrepareForReport()
    {
      // Reset printer.
      yield return "\x1b" + "EZ";     // Enable sending and receiving bytes again
      yield return string.Format("{{PRINT,COLOFFSET {0}:", XOffset); // Now start printing something. // Setting COLOFFSET inside the brackets keeps it separate from the rest of the lines.

    }

    protected override IEnumerable<string> Flush()
    {
      // FlushSection or DrawImage may already have closed the block.
      if (!_startNewSection)
      {
        yield return "}";
      }

      yield return "{AHEAD:80}";
      yield return "{LP}";
    }

    private string StartNewSectionIfNeeded()
    {
      if (_startNewSection)
      {
        _startNewSection = false;
        return string.Format("{{PRINT,COLOFFSET {0}:", XOffset);
      }
      return "";
    }

    protected override IEnumerable<string> FlushSection()
    {
      _startNewSection = true;
      yield return "}";
    }

    public CommandBuilderForAlvezo(PrintRequest printRequest) : base(printRequest, true)
    {
    }

    protected override IEnumerable<string> DrawBarcode(PrintBarcode.CodeType code, string rawCode, int x, int y, int width, int height)
    {
      y = OffsetY(y);
      yield return StartNewSectionIfNeeded();

      // "Ean13 barcodes throw an exception if they are not 12 or 13 digits long."
      // "Code128 barcodes exhibit unpredictable behaviour if they cannot be encoded in a compact form, which is dependent on the exact character combination."

      const string template = "@{0},{1}:{2},WIDE {3},HIGH {4}|{5}|\n";

      string fmt = GetBarcodeFormatString(code, rawCode);
      string barcode = GetCorrectedBarcode(fmt, rawCode);

      const int wide = 2;
      // Integer division, so height 100 gives HIGH 20.
      string data = string.Format(template, y, x, fmt, wide, height / 5, barcode); // Divide by 5?  Confirmed by testing.

      yield return data;
    }

    protected override IEnumerable<string> DrawBox(int x, int y, int width, int height)
    {
      y = OffsetY(y);
      yield return StartNewSectionIfNeeded();
      const string hLineTemplate = "@{0},{1}:HLINE, length {2}, thick 2|\n";
      const string vLineTemplate = "@{0},{1}:VLINE, length {2}, thick 2|\n";

      // Top line
      string topLine = string.Format(hLineTemplate, y, x, width);
      
      // Left line
      string leftLine = string.Format(vLineTemplate, y, x, height);

      // Bottom line
      string bottomLine = string.Format(hLineTemplate, y + height, x, width);

      // Right line
      string rightLine = string.Format(vLineTemplate, y, x + width, height);

      yield return topLine;
      yield return leftLine;
      yield return bottomLine;
      yield return rightLine;
    }

    protected override IEnumerable<string> DrawImage(PrintReport.PrintIcon line, int x, int y)
    {
      // Only signature images are printed.
      if (line.Filename == "AUTOGRAF")
      {
        var rawImage = line.RawBytesToPrint;        

        // Prepare the image position - Line Feed is required
        _startNewSection = true;
        yield return "}";        
        yield return "{LP}";

        // Prepare Image for Printing
        yield return $"{ESC}B";
        // Show the Image
        foreach (var dataToSend in CompressImage(rawImage))
        {
          // Compress Image + Ready to be printed
          yield return dataToSend.GetHexString();          
        }
        // Send Imge to printer and continue
        yield return $"{ESC}E";
        yield return $"{ESC}EZ";

      }     
    }

    protected override IEnumerable<string> DownloadImage(PrintIcon line)
    {
      yield break;
    }

    static IEnumerable<byte[]> CompressImage(byte[] rawImage)
    {
      byte blank = 0x00;
      int c = 0;
      while (c < rawImage.Length) // Adjust Up to Max receiving buffer byte length of the printer supports
      {
        // Each chunk is at most 104 bytes, so a run count never exceeds 104 and fits in a byte.
        // The last chunk may be shorter when the length is not a multiple of 104.
        byte[] line = rawImage.Skip(c).Take(104).ToArray();
        // An all-zero chunk is only counted here. The count is written as an 0x41 record before
        // the next non-blank chunk, so blank chunks at the end are never sent.
        if (line.All(x => x == 0x00))
        {
          blank++;
          // do nothing, in order to accumulate the blank rows
        }
        else
        {
          if (blank > 0)
            yield return new byte[] { 0x41, blank }; // A = Attention up to 255 lines
          blank = 0;

          // This builds value/count pairs. For example, 104 bytes of 0xFF become {0xFF, 104},
          // which is 3 bytes once the 0x47 marker is added.
          byte bb = line.First();
          byte bbr = 1;
          var imageReady = new List<byte>();
          foreach (var b in line.Skip(1))
          {
            if (b == bb)
              bbr++;
            else
            {
              imageReady.Add(bb);
              imageReady.Add(bbr);
              bb = b;
              bbr = 1;
            }

          }
          imageReady.Add(bb);
          imageReady.Add(bbr);

          // More than 52 runs would not fit in 104 bytes, so the chunk is sent raw after 0x55.
          if (imageReady.Count() <= 104)
            imageReady.Insert(0, 0x47); // "G" Means Compression
          else
          {
            imageReady.Clear();
            imageReady.Add(0x55); // Unsuccessful compression
            imageReady.AddRange(line);
          }

          yield return imageReady.ToArray();

        }
        c += 104;
      }
    }

    /// <summary>
    /// Must run before StartNewSectionIfNeeded, which clears the flag. The first element of a
    /// section sets the baseline and lands at 0. Later elements are relative to it, clamped at 0,
    /// e.g. 250 then 270 become 0 then 20.
    /// </summary>
    private int OffsetY(int y)
    {
      if (_startNewSection)
      {
        _offset = y;
      }
      return Math.Max(0, y - _offset);
    }
    
    protected override IEnumerable<string> DrawText(string text, int x, int y, int scale)
    {
      if (!string.IsNullOrEmpty(text))
      {
        y = OffsetY(y);
        yield return StartNewSectionIfNeeded();

        // The multiplier needs an offset if it's too big.
        if (scale > 1)
        {
          // This shifts up only when y stays non-negative, e.g. scale 2 moves y 35 to 15 but
          // leaves y 12 unchanged.
          if (y >= 10 * scale)
          {
            y -= 10 * scale;
          }
        }

        // Index 4 appears twice, so the scale is applied both horizontally and vertically.
        const string template = "@{0},{1}:{2},HMULT {4},VMULT {4}|{3}|\n";
        string data = string.Format(template, y, x, SmallFont, text, scale);
        yield return data;
      }
    }

    private static string GetBarcodeFormatString(PrintBarcode.CodeType codeType, string data)
    {
      if (codeType == PrintBarcode.CodeType.Code128)
      {
        return "BC128";
      }

      // Lengths 9 and above 13 fall back to Code128.
      switch (data.Length)
      {
        case 13:
          return "EAN13";
        case 12:
        case 11:
        case 10:
          return "UPC-A";
        case 8:
        case 7:
        case 6:
          return "EAN08";
        default:
          return "BC128";
      }
    }

    private static string GetCorrectedBarcode(string codeType, string data)
    {
      switch (codeType)
      {
        case "EAN13":
          return data.Substring(0, 12);
        case "UPC-A":
          // UPC-A is sent as 11 digits: 12 digits are cut and 10 get a leading zero. EAN08 does
          // the same with 7 digits.
          return data.Length >= 11 ? data.Substring(0, 11) : "0" + data;
        case "EAN08":
          return data.Length >= 7 ? data.Substring(0, 7) : "0" + data;
        default:
          return data;
      }
    }

    public override IEnumerable<string> CancelCurrentPrintJob()
    {
      yield break;
    }
  }
}
