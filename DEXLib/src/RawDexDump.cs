/*
 * Renders a trace without decoding tokens: zero bytes become line breaks, control and high bytes
 * become \0xHH hex, and others are written as characters.
 */
using System.Text;

namespace DEXLib {
    public class RawDexDump {
        private readonly BufferAccumulator _rawTraceBuffer;

        public StringBuilder TraceBuilder;

        public RawDexDump(BufferAccumulator rawTraceBuffer) {
            _rawTraceBuffer = rawTraceBuffer;
            TraceBuilder = new StringBuilder();
        }

        /// <summary>
        /// Reads from the accumulator's current position without rewinding; results collect in
        /// TraceBuilder.
        /// </summary>
        public void DoDump() {

			byte	b = 0;
            while(_rawTraceBuffer.fetchNextByte(out b)) {
                if(b == 0) {
                    TraceBuilder.Append("\r\n");
                } else if(b <= 31 || b >= 127) {
                    TraceBuilder.Append(string.Format("\\0x{0:X2}", b));
                } else {
                    TraceBuilder.Append((char) b);
                }
            }

        }

    }
}
