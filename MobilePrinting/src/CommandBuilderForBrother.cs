/*
 * Adapts the Zebra ZPL builder for a different printer: its setup is one escape sequence, it
 * prints in normal orientation, stored graphics are recalled with ^XG and cancelling sends
 * nothing. It keeps the base two-pass scheme but merges report sections into larger chunks, ending
 * a chunk only once it passes a fixed length, so fewer label-length changes are sent.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobilePrinting
{
    public class CommandBuilderForBrother : CommandBuilderForZebra
    {
        public CommandBuilderForBrother(PrintRequest printRequest)
            : base(printRequest)
        {
            _imageCommand = ZPL.RecallGraphic;
        }

        public override IEnumerable<string> PreparePrinter()
        {
           yield return string.Concat((char)0x1B, 'i', 'a', (char) 0x03);
        }

        protected override string PrintOrientationComand
        {
            get
            {
                return ZPL.PrintOrientationNormal;
            }
        }

        public override IEnumerable<string> CancelCurrentPrintJob()
        {
            return Enumerable.Empty<string>();
        }

        protected override IEnumerable<string> FlushSection()
        {
            // Base PrepareForReport zeroes _labelLength after the measuring pass but leaves
            // _priorLabelLength at the measured end, so the prior mark is reset here to keep the
            // chunk length from going negative.
            if (this._labelLength < this._priorLabelLength)
            {
                this._priorLabelLength = 0;
            }
            var chunkLength = this._labelLength - this._priorLabelLength;
            // The threshold is 112 * 203 = 22736 dots; shorter sections are not flushed and keep
            // growing the same chunk.
            if (chunkLength > threeMetersInDots)
            {
                if (this._measuring)
                    this._chunkLengths.Add(this._labelLength - this._priorLabelLength);
                this._priorLabelLength = this._labelLength;

                // Outside measuring, base FlushSection advances _onChunk and starts the next
                // format with its ^LL, which lines up with the chunks recorded here because both
                // passes apply the same threshold.
                return
                    (this._measuring
                         ? Enumerable.Empty<string>()
                         : base.FlushSection());
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        protected override IEnumerable<string> Flush()
        {
            // Base Zebra Flush records no chunk, so the last chunk, which may be below the
            // threshold, is recorded here before closing.
            if (this._measuring)
            {
                this._chunkLengths.Add(this._labelLength - this._priorLabelLength);
                this._priorLabelLength = this._labelLength;
            }

            return base.Flush();
        }

        private static int threeMetersInInches = 112;
        private static int threeMetersInDots = threeMetersInInches * 203; 
    }
}
