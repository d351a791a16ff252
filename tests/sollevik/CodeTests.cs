using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sollevik;
using Xunit;

namespace ralteVan.Tests
{
    public class UpcTests
    {
        // GS1: digits 1, 3, ..., 11 weigh 3, the others 1; the check digit brings the sum to a multiple of 10.
        [Theory]
        [InlineData("03600029145", '2')]
        [InlineData("01234500006", '5')]
        [InlineData("12345678905", '0')]
        public void CheckDigit(string upcA, char checkDigit) => Assert.Equal(checkDigit, UPC.CalculateCheckDigit(upcA));

        // One row per UPC-E form (last digit 0-2, 3, 4, 5-9), with the UPC-A it stands for.
        [Theory]
        [InlineData("123452", "012200003453")]
        [InlineData("123453", "012300000451")]
        [InlineData("123454", "012340000053")]
        [InlineData("123456", "012345000065")]
        public void UpcEExpandsToUpcAAndBack(string upcE, string upcA)
        {
            string upcE8 = "0" + upcE + upcA[11];
            Assert.Equal(upcA, UPC.ConvertUPCEToUPCA(upcE, true));
            Assert.Equal(upcA.Substring(0, 11), UPC.ConvertUPCEToUPCA(upcE8, false));
            Assert.Equal(upcE, UPC.ConvertUPCAToUPCE(upcA));
            Assert.Equal(upcE, UPC.ConvertUPCAToUPCE(upcA.Substring(0, 11)));
            Assert.Equal(new UPC(upcA), new UPC(upcE8));
            Assert.Equal(upcA, new UPC(upcE8).ToStringUPC12Formatted());
        }

        [Fact]
        public void CodesThatCannotBeConverted()
        {
            Assert.Null(UPC.ConvertUPCAToUPCE("036000291452"));
            Assert.Null(UPC.ConvertUPCAToUPCE("01234500004"));
            Assert.Null(UPC.ConvertUPCEToUPCA("12345", true));
            Assert.Null(new UPC("12A456").ToStringUPC12Formatted());
            Assert.Null(new UPC("12345").ToStringUPC12Formatted());
        }

        // A scanned code matches the item's UPC whatever its length; a 12-digit code's check digit is not compared.
        [Theory]
        [InlineData("123456")]
        [InlineData("1234500006")]
        [InlineData("01234500006")]
        [InlineData("012345000060")]
        [InlineData("0012345000065")]
        [InlineData("00012345000065")]
        public void FormsOfOneCodeAreEqual(string scanned)
        {
            UPC upc = new UPC(scanned);
            Assert.True(upc.IsValid);
            Assert.Equal(new UPC("012345000065"), upc);
            Assert.Equal("012345000065", upc.ToStringUPC12Formatted());
            Assert.Equal("001234500006", upc.ToStringUPC12FormattedForDEX4010());
        }
    }

    public class ChecksumAndOverrideTests
    {
        static readonly byte[] CheckInput = Encoding.ASCII.GetBytes("123456789");

        // Standard check values: CRC-16/ARC (reflected 0xA001, init 0) and CRC-32 (reflected 0xEDB88320, init and xorout 0xFFFFFFFF).
        [Fact]
        public void CrcCheckValues()
        {
            Assert.Equal(0xBB3D, new Crc16().ComputeChecksum(CheckInput));
            Assert.Equal(0xCBF43926u, new Crc32().ComputeChecksum(CheckInput));
            Assert.Equal(0x414FA339u, new Crc32().ComputeChecksum(Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog")));
        }

        // Code = DayOfYear * (14 - Month) + (1957 - Day) + order part. Order part for 12345: old version
        // the digit sum 15; new version (15 + sum of its digits in base 31/29/23/71) * last digit 5:
        // COD (15+7+26+12)*5, POA (15+20+19+14)*5, AR (15+17+7+0+1)*5, void (15+62+31+2)*5.
        [Theory]
        [InlineData(OverrideCodeType.CODOverride, 12345, false, 15)]
        [InlineData(OverrideCodeType.CODOverride, 12345, true, 300)]
        [InlineData(OverrideCodeType.POAOverride, 12345, true, 340)]
        [InlineData(OverrideCodeType.AR, 12345, true, 200)]
        [InlineData(OverrideCodeType.VoidDelivery, 12345, true, 550)]
        public void OverrideCodeFromTodayAndOrderNumber(OverrideCodeType type, int orderNumber, bool newVersion, int orderPart)
        {
            DateTime now;
            int code;
            do
            {
                now = DateTime.Now;
                code = OverrideCodeGenerator.GetOverrideCode(type, orderNumber, newVersion);
            } while (now.Date != DateTime.Now.Date);
            Assert.Equal(now.DayOfYear * (14 - now.Month) + (1957 - now.Day) + orderPart, code);
        }

        [Fact]
        public void OverrideCodeRejectsOtherTypes() =>
            Assert.Throws<Exception>(() => OverrideCodeGenerator.GetOverrideCode((OverrideCodeType)99, 1));
    }

    public class Key99Tests
    {
        // Numbers sort before letters and by value, whatever their length; letter case is ignored.
        [Fact]
        public void NumbersSortBeforeLettersAndByValue()
        {
            string[] keys = { "b", "a", "1234567", "A12", "a3", "7" };
            Assert.Equal(new[] { "7", "1234567", "a", "a3", "A12", "b" }, keys.OrderBy(x => new Key99(x)).ToArray());
            Assert.True(new Key99("123456") < new Key99("a"));
        }
    }

    public class UxFieldTests
    {
        // Field 1 holds field 2 in a non-repeating slot and field 3 in a repeating one.
        [Fact]
        public void OnlyAPartInARepeatingSlotIsRepeating()
        {
            var context = new Dictionary<int, UxField>();
            context[1] = new UxField { Context = context, UxFieldNid = 1, Part1UxFieldNid = 2, Part2UxFieldNid = 3, Part2IsRepeating = true };
            context[2] = new UxField { Context = context, UxFieldNid = 2 };
            context[3] = new UxField { Context = context, UxFieldNid = 3 };
            Assert.Equal(new[] { false, false, true }, new[] { 1, 2, 3 }.Select(x => context[x].IsRepeating));
        }
    }
}
