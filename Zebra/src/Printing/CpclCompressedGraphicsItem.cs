/*
 * Builds a CPCL graphics command of the compressed type. Each constructor first sets orientation,
 * size and position through the inherited SetGraphicsParams, then attaches the image to
 * GraphicsSource as a byte array or a stream. A position is given either as a CpclFieldCoordinate
 * or as separate X and Y values.
 */
using System.IO;

namespace Zebra.Printing
{
    public class CpclCompressedGraphicsItem : CpclGraphicsCommand
    {
        /// <summary>
        /// Sets nothing, so orientation, size, position and image data stay at whatever the base
        /// class starts with.
        /// </summary>
        public CpclCompressedGraphicsItem()
        {
        }

        public CpclCompressedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, CpclFieldCoordinate coordinate, byte[] graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Compressed, width, height, coordinate);
            GraphicsSource.ByteData = graphics;
        }

        public CpclCompressedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, CpclFieldCoordinate coordinate, Stream graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Compressed, width, height, coordinate);
            // Stream overloads put the image in GraphicsSource.Stream instead of ByteData.
            GraphicsSource.Stream = graphics;
        }

        public CpclCompressedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, decimal xCoordinate, decimal yCoordinate, byte[] graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Compressed, width, height, xCoordinate, yCoordinate);
            GraphicsSource.ByteData = graphics;
        }

        public CpclCompressedGraphicsItem(CpclGraphicsOrientation orientation, decimal width, decimal height, decimal xCoordinate, decimal yCoordinate, Stream graphics)
        {
            SetGraphicsParams(orientation, CpclGraphicsType.Compressed, width, height, xCoordinate, yCoordinate);
            GraphicsSource.Stream = graphics;
        }
    }
}
