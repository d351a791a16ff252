using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace MobilePrinting
{
	/// <summary>
	/// Holds a captured signature as line strokes plus the bounding box of those strokes, for
	/// printing as an image.
	/// </summary>
	public class SignatureRendering
	{
        public readonly sollevik.SignatureVector[] Signature;
		public readonly RectangleF SignatureBounds;

        public SignatureRendering(sollevik.SignatureVector[] signature)
        {
            if (signature == null)
            {
                // A null signature becomes an empty array, so the loops below never see null and
                // the bounds come out as an empty rectangle at the origin.
                Signature = new sollevik.SignatureVector[0];
            }
            else
            {
                Signature = signature;
            }

            // The box always includes the origin because all four limits start at zero, so a
            // signature drawn away from zero still gets a box reaching back to zero.
            float minX = 0.0F, maxX = 0.0F, minY = 0.0F, maxY = 0.0F; // Calc the bounding box of the signature
            foreach (var stroke in Signature)
            {
                minX = Min(stroke.FromX, stroke.ToX, minX);
                minY = Min(stroke.FromY, stroke.ToY, minY);

                maxX = Max(stroke.FromX, stroke.ToX, maxX);
                maxY = Max(stroke.FromY, stroke.ToY, maxY);
            }

            SignatureBounds = new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

		/// <summary>
		/// creates an image of the signature with a slight offset (the signature might not be 0 based)
        /// we have to render the signature in the same resolution as the printer
		/// </summary>
		/// <returns></returns>
		public Bitmap RenderSignatureToImage(int scalingFactor)
		{
			// Bounds are in unscaled stroke units, so both the bitmap size and the stroke offsets
			// below are multiplied by scalingFactor.
			var bitmapSize = Size.Round(new SizeF(SignatureBounds.Width * scalingFactor, SignatureBounds.Height * scalingFactor)); // width and height of the signature
            var signatureImage = new Bitmap(Math.Max(1, bitmapSize.Width), Math.Max(1, bitmapSize.Height), PixelFormat.Format24bppRgb);

            using (var graphics = Graphics.FromImage(signatureImage))
            {
                var pen = new Pen(Color.Black);
                foreach (var stroke in Signature)
                {
                    var fromX = (int)((stroke.FromX - SignatureBounds.Left) * scalingFactor);
                    var fromY = (int)((stroke.FromY - SignatureBounds.Top) * scalingFactor);
                    var toX = (int)((stroke.ToX - SignatureBounds.Left) * scalingFactor);
                    var toY = (int)((stroke.ToY - SignatureBounds.Top) * scalingFactor);

                    graphics.DrawLine(pen, fromX, fromY, toX, toY);
                }
            }

			return signatureImage;
		}

		/// <summary>
		/// Returns the largest of three values; on ties the later argument wins, which gives the
		/// same number.
		/// </summary>
		private static float Max(float x, float y, float z)
		{
			if (x > y && x > z)
				return x;
			if (y > z)
				return y;
			return z;
		}

		private static float Min(float x, float y, float z)
		{
			if (x < y && x < z)
				return x;
			if (y < z)
				return y;
			return z;
		}


	}
}
