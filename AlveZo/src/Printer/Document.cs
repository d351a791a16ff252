/*
 * Base for printable documents that collect output bytes in a shared MemoryStream; subclasses
 * produce the final bytes through DocumentData, which GetDocumentData returns. It also exposes the
 * ESC character that PrinterData.Query puts in front of query strings.
 */
using System.IO;
using AlveZo.Utilities;

namespace AlveZo.Printer {
    public abstract class Document {
        public static char ESC = (char)0x1B;
        protected static byte ESC_byte = 0x1B;
        protected static byte[] EOL_byte = { ASCII.CR, ASCII.LF };

        public string DefaultFont {
            get { return m_DefaultFont; }
            set { 
                // m_FontNameLength is 0 unless a subclass sets it, so by default only the empty
                // string is accepted.
                if (value == null || (value.Length != m_FontNameLength)) {
                    throw new System.ArgumentException(string.Format("DefaultFont fontName must be {0} character in length.", m_FontNameLength));
                }
                m_DefaultFont = value;
            }
        }

        public void Clear() {
            // Rewinds and truncates the stream so later writes start from an empty document;
            // DefaultFont is not reset.
            m_DocumentStream.Seek(0, SeekOrigin.Begin);
            m_DocumentStream.SetLength(0);
        }

        public byte[] GetDocumentData() {
            return DocumentData();
        }

        protected abstract byte[] DocumentData();

        /// <summary>
        /// Enumeration defining custom one-byte, printobject type commands.
        /// </summary>
        protected enum PrintObjectType { General = 0, Barcode = 1, BarCode417 = 2, Line = 3, Image = 4 };

        protected int m_FontNameLength = 0;

        protected MemoryStream m_DocumentStream = new MemoryStream();

        private string m_DefaultFont = "";
    }
}
