/*
 * Holds the payload of one data-source item as a string, a stream or a byte array, which
 * ConvertToBytes checks in that order. Each SetSource overload sets only its own field and does
 * not clear the others. ByteData can be derived from the string on demand.
 */
using System.IO;

namespace Zebra.Printing
{
    public class CpclPrintDataSourceItem
    {
        private string _Str;
        public string Str
        {
            get { return _Str; }
            set { _Str = value; }
        }

        private Stream _Stream;
        public Stream Stream
        {
            get { return _Stream; }
            set { _Stream = value; }
        }

        private byte[] _ByteData;
        public byte[] ByteData
        {
            get
            {
                try
                {
                    // The first read encodes Str as UTF-8 and caches the bytes, so a later change
                    // to Str does not refresh them. With neither field set, the getter returns
                    // null.
                    if (this._ByteData == null)
                    {
                        if (this._Str != null)
                        {
                            System.Text.Encoder e = System.Text.Encoding.UTF8.GetEncoder();
                            int count = _Str.Length;

                            // The buffer is sized by the UTF-8 byte count of Str, so characters
                            // that encode to more than one byte fit.
                            _ByteData = new byte[System.Text.Encoding.UTF8.GetByteCount(_Str)];
                            char[] charData = new char[count];
                            charData = _Str.ToCharArray();
                            // Passing true for flush completes the encoding, so the final
                            // character is written in full rather than held back.
                            e.GetBytes(charData, 0, count, _ByteData, 0, true);
                        }
                    }
                    return this._ByteData;
                }
                catch
                {
                    // A partly filled buffer is not kept; the exception reaches the caller.
                    this._ByteData = null;
                    throw;
                } 
            }

            set { this._ByteData = value; }
        }
        

        public void SetSource(string s)
        {
            this.Str = s;
        }

        public void SetSource(Stream stream)
        {
            this.Stream = stream;
        }

        public void SetSource(byte[] byteData)
        {
            // Stored as given; it replaces any bytes derived earlier from Str.
            this.ByteData = byteData;
        }
    }
}
