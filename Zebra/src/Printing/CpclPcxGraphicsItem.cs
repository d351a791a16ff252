/*
 * Describes a PCX image placed at a coordinate. The constructors set X and Y, either directly or
 * from a CpclFieldCoordinate, and can attach the image to GraphicsSource as a stream or as bytes.
 */
using System.IO;

namespace Zebra.Printing
{
    public class CpclPcxGraphicsItem
    {
        public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
        public CpclPrintDataSourceItem GraphicsSource = new CpclPrintDataSourceItem();

        private string _Command = "";
        internal string Command
        {
            get
            {
                // Holds only the PCX keyword, the coordinate and a trailing space; the image data
                // in GraphicsSource is not part of this string.
                _Command = "PCX " + Coordinate.Command + " ";

                return _Command;
            }
        }




        public CpclPcxGraphicsItem()
        {
        }

        public CpclPcxGraphicsItem(CpclFieldCoordinate coordinate)
        {
            Coordinate = coordinate;
        }

        public CpclPcxGraphicsItem(decimal xCoordinate, decimal yCoordinate)
        {
            // These constructors write into the coordinate created with the field.
            Coordinate.X = xCoordinate;
            Coordinate.Y = yCoordinate;
        }

        public CpclPcxGraphicsItem(decimal xCoordinate, decimal yCoordinate, Stream pcxImageStream)
        {
            Coordinate.X = xCoordinate;
            Coordinate.Y = yCoordinate;
            GraphicsSource.Stream = pcxImageStream;
        }

        public CpclPcxGraphicsItem(decimal xCoordinate, decimal yCoordinate, byte[] pcxImageBytes)
        {
            Coordinate.X = xCoordinate;
            Coordinate.Y = yCoordinate;
            GraphicsSource.ByteData = pcxImageBytes;
        }
    }
}
