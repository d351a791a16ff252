/*
 * Builds a CPCL graphics command of the expanded type. Each constructor sets orientation, size and
 * position through the inherited SetGraphicsParams, then attaches the image to GraphicsSource. The
 * image can be given as a byte array or as a string, and the position as a CpclFieldCoordinate or
 * as separate X and Y values.
 */
namespace Zebra.Printing
{
    public class CpclExpandedGraphicsItem : CpclGraphicsCommand
    {
        public CpclExpandedGraphicsItem()
        {
        }

        public CpclExpandedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, CpclFieldCoordinate coordinate, byte[] graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Expanded, width, height, coordinate);
            GraphicsSource.ByteData = graphics;
        }

        public CpclExpandedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, decimal xCoordinate, decimal yCoordinate, byte[] graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Expanded, width, height, xCoordinate, yCoordinate);
            GraphicsSource.ByteData = graphics;
        }

        public CpclExpandedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, CpclFieldCoordinate coordinate, string graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Expanded, width, height, coordinate);
            // String overloads store the image in GraphicsSource.Str rather than ByteData.
            GraphicsSource.Str = graphics;
        }

        public CpclExpandedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, decimal xCoordinate, decimal yCoordinate, string graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Expanded, width, height, xCoordinate, yCoordinate);
            GraphicsSource.Str = graphics;
        }
    }
}
