/*
 * Stores a handwritten signature as line segments and turns it into a raster at one bit per pixel,
 * 832 pixels wide. Each segment serializes as four space-separated integers, and a signature joins
 * its segments with '+'. Deserialize drops any piece that does not split into four parts. The
 * RasterizedSignature constructor shifts the segments so the drawing starts at column 0 and 20
 * rows down, and scales them if the drawing is wider than 832. It then draws each segment as a
 * thick line into rows of 104 bytes, which GetRows returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace sollevik
{
    public struct SignatureVector
    {
        /// <summary>
        /// Both endpoints are set to this marker when a string does not have exactly four parts. A
        /// real segment from (-1,-1) to (-1,-1) reads as an error too.
        /// </summary>
        private static Point PointForDeserializationError = new Point(-1, -1);
        
        public readonly Point From;
        public int FromX { get { return From.X; } }
        public int FromY { get { return From.Y; } }

        public readonly Point To;
        public int ToX { get { return To.X; } }
        public int ToY { get { return To.Y; } }

        public bool DeserializationError { get { return From.Equals(PointForDeserializationError) && To.Equals(PointForDeserializationError); } }

        public static RasterizedSignature GetSignatureBytes(SignatureVector[] signatureVectors)
        {
            return new RasterizedSignature(signatureVectors);
        }

        public class RasterizedSignature
        {
            private readonly byte[][] _bytes;
            /// <summary>
            /// At one bit per pixel, a row of 832 pixels takes 104 bytes.
            /// </summary>
            public readonly int Stride = 832/8;
            public readonly int Width = 832;
            public readonly int Height;

            /// <summary>
            /// For example, a raster 140 rows high uses 104 × 140 = 14560 bytes.
            /// </summary>
            public int ByteCount { get { return Stride * Height; } }

            public RasterizedSignature(SignatureVector[] vectors)
            {
                // With no vectors the constructor returns early, so Height stays 0 and _bytes
                // stays null.
                if(!vectors.Any()) { return; }
                var bounds = GetBoundingBox(vectors);
                const int padding = 20;
                // Height is taken from the unscaled bounds. A drawing 100 high gets 140 rows.
                Height = bounds.Height + padding*2;
                _bytes = Enumerable.Range(0, Height)
                    .Select(x => new byte[Stride])
                    .ToArray();

                // Shifting by -minX and 20-minY moves the bounding box's top-left point, for
                // example (30,50), to (0,20).
                var paddedVectors = vectors
                    .Select(x => new SignatureVector(x, -bounds.Location.X, padding - bounds.Location.Y));

                if (bounds.Width > Width)
                {
                    // The scale applies to x and y after the shift, and Height is not recomputed.
                    // With a width of 1664 the scale is 0.5, and x 1664 becomes 832, which falls
                    // one column past the edge and is clipped by Plot.
                    var scale = (float)Width/bounds.Width;
                    paddedVectors = paddedVectors.Select(x => 
                        new SignatureVector((int)(x.From.X*scale), (int)(x.From.Y*scale), (int)(x.To.X*scale), (int)(x.To.Y*scale)));
                }

                foreach (var paddedVector in paddedVectors)
                {
                    Plot(paddedVector);
                }
            }

            public IEnumerable<byte[]> GetRows() { return _bytes; }

            static Rectangle GetBoundingBox(SignatureVector[] vectors)
            {
                var minX = int.MaxValue;
                var minY = int.MaxValue;
                var maxX = int.MinValue;
                var maxY = int.MinValue;

                foreach (var vector in vectors)
                {
                    minX = Min(minX, vector.From.X, vector.To.X);
                    minY = Min(minY, vector.From.Y, vector.To.Y);
                    maxX = Max(maxX, vector.From.X, vector.To.X);
                    maxY = Max(maxY, vector.From.Y, vector.To.Y);
                }

                // Width and height are max minus min, so x running from 10 to 110 gives a width of
                // 100.
                var height = maxY - minY;
                var width = maxX - minX;

                return new Rectangle(minX, minY, width, height);
            }

            static int Max(int a, int b, int c)
            {
                if (a > b && a > c) { return a; }
                if (b > c) { return b; }
                return c;
            }
            static int Min(int a, int b, int c)
            {
                if (a < b && a < c) { return a; }
                if (b < c) { return b; }
                return c;
            }

            void Plot(SignatureVector signatureVector)
            {
                var x0 = signatureVector.From.X;
                var y0 = signatureVector.From.Y;
                var x1 = signatureVector.To.X;
                var y1 = signatureVector.To.Y;

                // Endpoints are swapped so that x never decreases along the line.
                if (x1 < x0)
                {
                    x0 = signatureVector.To.X;
                    y0 = signatureVector.To.Y;
                    x1 = signatureVector.From.X;
                    y1 = signatureVector.From.Y;
                }

                PlotFat(x0, y0);
                if (x1 == x0)
                {
                    if (y1 == y0) { return; }

                    // Vertical lines are drawn between the lower and higher endpoint.
                    for (int yi = Math.Min(y0, y1) + 1; yi < Math.Max(y0, y1); yi++)
                    {
                        PlotFat(x0, yi);
                    }
                }
                else
                {
                    // Steps one pixel along the longer axis, so steep lines stay continuous.
                    var slope = (float) (y1 - y0)/(x1 - x0);
                    // A steep line steps along y. For (0,0) to (2,10) the slope is 5, so x =
                    // (int)(yi/5): 0 for rows 1 to 4, 1 for rows 5 to 9.
                    if (Math.Abs(y1 - y0) > x1 - x0)
                    {
                        var step = y1 > y0 ? 1 : -1;
                        for (int yi = y0 + step; yi != y1; yi += step)
                        {
                            var x = (int) ((yi - y0)/slope) + x0;
                            PlotFat(x, yi);
                        }
                    }
                    else
                    {
                        // Only the interior columns are interpolated here, because both endpoints
                        // are drawn separately.
                        for (int xi = x0 + 1; xi < x1; xi++)
                        {
                            var y = (int) (slope*(xi - x0)) + y0;
                            PlotFat(xi, y);
                        }
                    }
                }
                PlotFat(x1, y1);
            }

            /// <summary>
            /// Sets seven pixels: a 3×3 block around the point without the top-right and
            /// bottom-left corners.
            /// </summary>
            void PlotFat(int x, int y)
            {
                Plot(x + 0, y + 0);
                Plot(x + 1, y + 0);
                Plot(x + 0, y + 1);
                Plot(x + 1, y + 1);
                Plot(x - 1, y + 0);
                Plot(x + 0, y - 1);
                Plot(x - 1, y - 1);
            }

            void Plot(int x, int y)
            {
                // Pixels outside the raster are dropped without error.
                if(x < 0 || x >= Width) { return; }
                if(y < 0 || y >= Height) { return; }
                // The leftmost pixel uses the high bit. For x 10 that is byte 1, mask 0x20.
                var bit = (byte)(1 << (7 - (x % 8)));
                _bytes[y][x >> 3] |= bit;
            }
        }

        public SignatureVector(int fromX, int fromY, int toX, int toY):this()
        {
            From = new Point(fromX, fromY); 
            To = new Point(toX, toY);
        }

        public SignatureVector(Point from, Point to)
        {
            From = from; 
            To = to;
        }

        public SignatureVector(SignatureVector original, int offsetX, int offsetY)
        {
            From = new Point(
                original.From.X + offsetX,
                original.From.Y + offsetY);

            To = new Point(
                original.To.X + offsetX,
                original.To.Y + offsetY);
        }

        public SignatureVector(string serializedString)
        {
            // An empty piece from two spaces in a row changes the part count. A non-integer part
            // makes int.Parse throw.
            var parts = serializedString.Split(' ');
            if(parts.Length != 4)
            {
                From = PointForDeserializationError;
                To = PointForDeserializationError;
                return;
            }
            var fromX = int.Parse(parts[0]);
            var fromY = int.Parse(parts[1]);
            var toX = int.Parse(parts[2]);
            var toY = int.Parse(parts[3]);

            From = new Point(fromX, fromY);
            To = new Point(toX, toY);
        }
        /// <summary>
        /// For example, "100 10 40 100".
        /// </summary>
        public string Serialize() { return string.Format("{0} {1} {2} {3}", From.X, From.Y, To.X, To.Y); }

        public static IEnumerable<SignatureVector> Deserialize(string serializedVectors)
        {
            if (string.IsNullOrEmpty(serializedVectors))
            {
                return Enumerable.Empty<SignatureVector>();
            }
            // This is lazy, so parse exceptions surface when the result is enumerated.
            return serializedVectors
                .Split('+')
                .Select(s => new SignatureVector(s))
                .Where(x => !x.DeserializationError);
        }

        public static string Serialize(SignatureVector[] signatureVectors)
        {
            // Two segments give, for example, "100 10 40 100+40 100 80 50".
            return string.Join("+", signatureVectors.Select(v => v.Serialize()).ToArray());
        }

        public static SignatureVector[] MakeArrowPointingUpForTestPurposes()
        {
            // The seven segments end where the next one starts, and the last returns to (100,10),
            // closing the outline.
            return new[]
            {
                new SignatureVector(100, 10, 40, 100), 
                new SignatureVector(40, 100, 80, 50), 
                new SignatureVector(80, 50, 80, 200), 
                new SignatureVector(80, 200, 120, 200), 
                new SignatureVector(120, 200, 120, 50), 
                new SignatureVector(120, 50, 160, 100), 
                new SignatureVector(160, 100, 100, 10), 
            };
        }

        public static bool IsValidSignatureVectorArray(SignatureVector[] test)
        {
            // A null or empty array is invalid.
            if(test == null) { return false; }
            return test.Any();
        }

        public float Slope
        {
            get
            {
                // This is float division, so a vertical segment yields infinity, or NaN when both
                // endpoints are the same, rather than throwing.
                var slope = (float)(To.Y - From.Y) / (To.X - From.X); 
                return slope;
            }
        }

        public double Length
        {
            get
            {
                var dx = To.X - From.X;
                var dy = To.Y - From.Y;
                // For example, (0,0) to (3,4) has a length of 5.
                var length = Math.Sqrt(dx*dx + dy*dy);
                return length;
            }
        }
    }
}
