using System;
using System.Linq;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

namespace sollevik
{
    /// <summary>
    /// An in-memory object to hold a grf image currently loaded into printer flash.
    /// This is essentially a wrapper around a byte array with a file name, plus logic to:
    ///    - Subsect an image to get a smaller width.
    ///    - Convert pixel data to a bitonal bitmap. Uses Sierra Lite dithering.
    /// 
    /// The best place to view documentation on the GRF format is in the section labelled "ZEBRA IMAGE OUTPUT FORMAT"
    /// in the EPL2 Programming Guide (P1011360-009):
    /// http://cmas.com.br/Zebra/P1060_Tecnologia_de_impress%C3%A3o/EPL_development/EPL2-Programming-Guide-large.pdf  
    /// </summary>
    public class ZebraGrfData
    {
        /// <summary>
        /// Images are 1 bit per dot. Stride is the bytes per row and Bounds.Width is Stride * 8
        /// dots, so Bytes is expected to hold Stride * height bytes.
        /// </summary>
        public readonly string FileName;
        public readonly byte[] Bytes;
        public readonly int Stride;
        public readonly Rectangle Bounds;
        /// <summary>
        /// LOGO files live on the "e" drive and all others on "r", so the prefix decides the
        /// printer path, e.g. "e:LOGO1" and "r:X".
        /// </summary>
        public bool IsLogo { get { return FileName.StartsWith("LOGO"); } }
        public string ZebraDrive { get { return IsLogo ? "e" : "r"; } }
        public string ZebraFilePath { get { return ZebraDrive + ":" + FileName; } }

        /// <summary>
        /// Crops the specified grf
        /// </summary>
        public static ZebraGrfData CropGrf(ZebraGrfData grf, int newStride)
        {
            newStride = Math.Min(newStride, grf.Stride);
            var totalLengthOfNewByteArray = grf.Bounds.Height * newStride;
            var b2 = new byte[totalLengthOfNewByteArray];
            int writeIdx = 0;
            var originalImageLines = grf.Bytes.Split(grf.Stride);
            foreach (var line in originalImageLines)
            {
                int byteOnLine = 0;
                foreach (byte b in line)
                {
                    if (byteOnLine++ >= newStride)
                        break;
                    b2[writeIdx++] = b;
                }
            }
            return new ZebraGrfData(b2, grf.FileName, newStride, grf.Bounds.Height);
        }

        public string ZebraFilePathWithExtension { get { return ZebraDrive + ":" + FileName + ".GRF"; } }

        public ZebraGrfData(byte[] bytes, string fileName, int stride, int height)
        {
            FileName = fileName;
            Stride = stride;
            Bounds = new Rectangle(0, 0, Stride * 8, height);
            Bytes = bytes;
        }

        /// <summary>
        /// Expects 3 bytes per pixel. Lightness is (min+max)/2 scaled to 0..1, e.g. (255,0,0) gives
        /// 0.5.
        /// </summary>
        static IEnumerable<double> GetPixelLightnesses(IEnumerable<byte> inputImageBytes)
        {
            return inputImageBytes
                .Split(3) // split into color sub-arrays
                .Select(color => (color.Min() + color.Max()) / 2.0 / 255.0); // take the Min and Max respectively of each sub-array, average them together and convert them to a range from 0 to 1
        }

        /// <summary>
        /// Returns one bit per pixel, set when the dot should print. Without dithering, the
        /// threshold moves away from the most common value so that a mostly dark or mostly light
        /// background does not swamp the image.
        /// </summary>
        static BitArray ConvertToBitonalBitmapWithSierraLiteDithering(IEnumerable<double> rawPixelLightnesses, Rectangle bounds, bool enableDithering)
        {
            var floatPixelLightnesses = rawPixelLightnesses.ToArray();
            var errorMap = new double[floatPixelLightnesses.Length];
            var outputBitmap = new BitArray(bounds.Width * (int)bounds.Height);
            var lightThreshold = 0.5;

            if (!enableDithering)
            {
                // find the mode (the most common luminosity value)
                // then set the threshold to the average of all luminosity values that are at least a noticable contrast level away from the mode
                // this gives us a high number for pictures with a mostly dark background, a low number for pictures with a mostly light background,
                // but a medium number if half the background is light and the other half is dark (preventing a 99% black picture of a man in white pants from becoming 99% white)
                var mode = floatPixelLightnesses.GroupBy(x => x).OrderByDescending(x => x.Count()).First().Key;
                lightThreshold = floatPixelLightnesses.Where(x => Math.Abs(x - mode) > (1.0 / 255)).DefaultIfEmpty(lightThreshold).Average();
            }
            foreach (var pixel in PixelAddress.RasterScan(bounds.Size))
            {
                // Error pushed here from earlier pixels shifts this pixel's lightness. Scanning
                // goes left to right and top to bottom, so error only ever flows to pixels not yet
                // visited.
                var adjustedLightness = floatPixelLightnesses[pixel] + errorMap[pixel];
                outputBitmap[pixel.BitIndex] = adjustedLightness < lightThreshold; // pixels darker than the threshold are printed
                if (enableDithering)
                {
                    // The error is measured against the printed level: 0 for a dot, 1 for blank.
                    // Example: adjusted 0.7 stays blank, so -0.3 is spread to the neighbours.
                    var quantizationError = adjustedLightness - (outputBitmap[pixel.BitIndex] ? 0 : 1);
                    DiffuseError(errorMap, bounds, pixel, quantizationError);
                }
            }
            return outputBitmap;
        }

        /// <summary>
        /// Sierra Lite weights are 1/2 east, 1/4 south-west and 1/4 south, which sum to 1.
        /// Neighbours outside the bounds are skipped, and their share is lost.
        /// </summary>
        static void DiffuseError(IList<double> errorMap, Rectangle bounds, PixelAddress pixel, double quantizationError)
        {
            if (bounds.Contains(pixel.East))
                errorMap[pixel.East] += (quantizationError / 2); // 2/4
            if (bounds.Contains(pixel.SouthWest))
                errorMap[pixel.SouthWest] += (quantizationError / 4); // 1/4
            if (bounds.Contains(pixel.South))
                errorMap[pixel.South] += (quantizationError / 4); // 1/4
        }

        struct PixelAddress
        {
            readonly int _width;
            readonly int _x;
            readonly int _y;
            readonly int _index;
            internal readonly int BitIndex;
            internal PixelAddress East { get { return new PixelAddress(_x + 1, _y, _width); } }
            internal PixelAddress SouthWest { get { return new PixelAddress(_x - 1, _y + 1, _width); } }
            internal PixelAddress South { get { return new PixelAddress(_x, _y + 1, _width); } }

            PixelAddress(int x, int y, int width)
            {
                _width = width;
                _x = x;
                _y = y;
                _index = _x + (_y * width);

                // From the EPL Programming Guide:
                // For graphic files, the printer saves the binary value
                // of the graphic image pixels. For each 8 dots
                // varticalluy (8 bits make 1 byte), the hexadecimal equivalent
                // (00 to FF) is transmitted to the printer. There are two
                // image data characters (ASCII characters 0 to 9, A to F)
                // for each byte. If the value for each pixel is 1, then the
                // print module fires and prints that dot. If the value for each
                // pixel is 0, then no dot is printed for that pixel.
                // The pixel values are packed from right to left.
                // For example, if the binary value were: 1000 0000 0000 0001,
                // the hex equivalent 8 0 0 1 would be transmitted.

                var base8pixels = x & ~0x7;
                // Pixels are packed right to left within each byte. Example: x = 10 gives base 8
                // and bit 7 - 2 = 5, so the bit index is y*width + 13.
                var bitAddress = 0x7 - (x & 0x7);
                BitIndex = (y * width) + base8pixels + bitAddress;
            }

            internal static IEnumerable<PixelAddress> RasterScan(Size extents)
            {
                for (var y = 0; y < extents.Height; y++)
                    for (var x = 0; x < extents.Width; x++)
                        yield return new PixelAddress(x, y, extents.Width);
            }

            public static implicit operator Point(PixelAddress p)
            {
                return new Point(p._x, p._y);
            }
            /// <summary>
            /// The int conversion gives the plain row-major index (x + y*width) into the lightness
            /// and error arrays. BitIndex is used only for the output bitmap.
            /// </summary>
            public static implicit operator int(PixelAddress p)
            {
                return p._index;
            }
        }
    }
}
