using System;
using System.Text;
using System.IO;
using System.Drawing;

namespace AlveZo.Printer
{
    /// <summary>
    /// Provides the formatting functionality for a Line Printer print document
    /// </summary>
    public class DocumentLP : Document
    {
        #region DocumentLP: Public Instance Enumerations

            /// <summary>
            /// Allowed values for the CharacterRemap Property
            /// </summary>
            public enum CharacterSet { USA, France, Germany, UK, Denmark, Sweeden, Italy, Spain };

        #endregion

        #region DocumentLP: Private Instance Data

            /// <summary>
            /// Zero means the spacing command is left out of the document header in DocumentData.
            /// </summary>
            private byte m_LineSpacing;         //the line spacing (number of 1/48" lines to feed before
                                                //printing the next line)
            private byte m_FormLength;          //number of lines on a page.
            /// <summary>
            /// The enum's ordinal is sent as the remap byte, for example Germany is 2; USA is 0 and
            /// sends no command.
            /// </summary>
            private CharacterSet m_CharacterRemap;  //the identifier for the code page

        #endregion

        #region DocumentLP: Public Instance Constructor

            /// <summary>
            /// Constructs a default DocumentLP instance.  Requires that
            /// the default font name be specified.
            /// </summary>
            /// <param name="fontName">The default font name</param>
            public DocumentLP( string fontName ) : base()
            {
                // Set before DefaultFont is assigned, because the base class presumably uses this
                // length when storing the font name.
                m_FontNameLength = 1;
                DefaultFont = fontName;
            }

        #endregion

        #region DocumentLP: Public Instance Properties

            /// <summary>
            /// The page length in rows (value or 1 through 255)
            /// </summary>
            public byte PageLength
            {
                get { return m_FormLength; }
                set 
                {
                    // Only stored; the page length command is emitted in the header by
                    // DocumentData, and 0 leaves it out.
                    m_FormLength = value; 
                }
            }
    


            /// <summary>
            /// Line spacing in 1/48" lines (value or 1 through 255)
            /// </summary>
            public byte LineSpacing
            {
                get { return m_LineSpacing; }
                set 
                {
                    // The value is stored for the header and also written into the stream now, so
                    // the printer receives the command twice.
                    m_LineSpacing = value;      //save it for later use
                    //build the line spacing command and send it immediately.
                    byte[] buffer = new byte[] { ESC_byte, (byte)'A', value };
                    m_DocumentStream.Write( buffer, 0, buffer.Length );

                }
            }
    
            /// <summary>
            /// Remaps characters - value or 'CharacterSet' enumeration
            /// </summary>
            public CharacterSet CharacterRemap
            {
                get { return m_CharacterRemap; }
                set { m_CharacterRemap = value; }
            }


        #endregion

        #region DocumentLP: Public Instance Methods

            /// <summary>
            /// Writes a text line using the default parameters.
            /// See also <see cref="WriteText(string,ParametersLP)"/>
            /// </summary>
            /// <param name="textString">The string of text to write</param>
            public void WriteText( string textString )
            {
                WriteText( textString, new ParametersLP() );
            }

            /// <summary>
            /// Writes a text line using the specified parameters.
            /// The printer will issue a carriage return &amp; line feed
            /// after writing the string.  The printer will then advance
            /// the number of lines specified by the LineSpacing property
            /// before beginning the next line.
            /// </summary>
            /// <param name="textString">The string of text to write</param>
            /// <param name="parameters">The parameters for this text line</param>
            public void WriteText( string textString, ParametersLP parameters )
            {
                // Both null checks run before anything is written, so a bad call leaves the
                // document stream unchanged.
                if( textString == null )
                    throw new ArgumentException( "Parameter 'textString' was null." );
                if( parameters == null )
                    throw new ArgumentException( "Parameter 'parameters' was null." );
                byte[] buffer;
                // The style is switched on, the text written, then the style switched off, so the
                // styles never carry over to the next line.
                buffer = GetParameterString( parameters, PrintObjectType.General );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
                buffer = parameters.TextEncoding.GetBytes( textString );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
                buffer = GetParameterEndString( parameters, PrintObjectType.General );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
                // Only this variant ends the line; WriteTextPartial leaves the position after the
                // text.
                m_DocumentStream.Write( EOL_byte, 0, EOL_byte.Length );
            }


            /// <summary>
            /// Writes a text line using the default parameters.
            /// See also <see cref="WriteTextPartial(string,ParametersLP)"/>
            /// </summary>
            /// <param name="textString">The string of text to write</param>
            public void WriteTextPartial( string textString )
            {
                WriteTextPartial( textString, new ParametersLP() );
            }
            /// <summary>
            /// Writes a partial text line using the specified parameters.
            /// The string will be written at the current cursor position.
            /// The caret/mark will be advanced across the string and stop
            /// just after the last character.
            /// </summary>
            /// <param name="textString">The string of text to write</param>
            /// <param name="parameters">The parameters for this text line</param>
            public void WriteTextPartial( string textString, ParametersLP parameters )
            {
                if( textString == null )
                    throw new ArgumentException( "Parameter 'textString' was null." );
                if( parameters == null )
                    throw new ArgumentException( "Parameter 'parameters' was null." );
                byte[] buffer;
                buffer = GetParameterString( parameters, PrintObjectType.General );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
                buffer = parameters.TextEncoding.GetBytes( textString );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
                buffer = GetParameterEndString( parameters, PrintObjectType.General );
                m_DocumentStream.Write( buffer, 0, buffer.Length );
            }



            /// <summary>
            /// Writes an image to this document.
            /// </summary>
            /// <param name="imageObject">The unaltered image data.</param>
            /// <param name="printHeadWidth">The number of print head wires. This parameter is required. 
            /// <p> 
            /// If the image is wider than the print head it will be clipped on the right side.</p></param>
            public void WriteImage( Bitmap imageObject, int printHeadWidth)
            {
                if( imageObject == null )
                    throw new ArgumentException( "Parameter 'imageObject' was null." );
                byte[] buf;
                // Redrawing into a 24-bit bitmap gives every source format the same
                // 3-bytes-per-pixel layout that the loop below expects.
                Bitmap bmp = new Bitmap( imageObject.Width, imageObject.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb );
                Graphics gra = Graphics.FromImage( bmp );
                gra.Clear( Color.White );
                gra.DrawImage( imageObject, 0, 0, imageObject.Width, imageObject.Height );
                System.Drawing.Imaging.BitmapData data =
                bmp.LockBits(
                    new Rectangle( 0, 0, bmp.Width, bmp.Height ),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb );
                byte blanks = 0;
                int r;
                int height = imageObject.Height;
                // Pixels beyond the print head are dropped, so a 600-pixel image on a 384-wire
                // head keeps its left 384 columns.
                int width = imageObject.Width > printHeadWidth ? printHeadWidth : imageObject.Width;
                // One bit per wire, rounded up: 384 wires give 48 bytes, 390 give 49.
                byte[] printData = new byte[ (printHeadWidth + 7) / 8 ];
                // Only the printed width is copied from each row; a row's stride may be longer
                // because it includes padding.
                byte[] rowData = new byte[ width * 3 ];

                //Reset left margin to print head element 0 and print density to default
                buf = new byte[] { ESC_byte, (byte)'B' };
                m_DocumentStream.Write( buf, 0, buf.Length );
                for( r = 0; r < height; r++ )		//Step through the lines
                {
                    IntPtr scan0 = data.Scan0;
                    // Stride gives the row's byte offset, since rows are padded and cannot be
                    // indexed as width * 3.
                    IntPtr row = new IntPtr( scan0.ToInt64() + ( r * data.Stride ) );
                    System.Runtime.InteropServices.Marshal.Copy( row, rowData, 0, rowData.Length );
                    for( int x = 0; x < width; x += 8 )
                    {
                        int step = x * 3;
                        byte row8 = 0;
                        // Compares the byte index with the wire count; since x is already below
                        // width, this never breaks.
                        if( ( x >> 3 ) >= printHeadWidth )
                            break;
                        // A pixel is black when its three channels sum to below 384, about half of
                        // the 765 maximum; pixels past the width stay white.
                        bool wire = x < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        // The leftmost pixel of each group of 8 takes the high bit (128) of the
                        // output byte.
                        row8 |= (byte)( wire ? 128 : 0 ); step += 3;
                        wire = ( x + 1 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 64 : 0 ); step += 3;
                        wire = ( x + 2 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 32 : 0 ); step += 3;
                        wire = ( x + 3 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 16 : 0 ); step += 3;
                        wire = ( x + 4 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 8 : 0 ); step += 3;
                        wire = ( x + 5 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 4 : 0 ); step += 3;
                        wire = ( x + 6 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 2 : 0 ); step += 3;
                        wire = ( x + 7 ) < width ? ( rowData[ step ] + rowData[ step + 1 ] + rowData[ step + 2 ] < 384 ) : false;
                        row8 |= (byte)( wire ? 1 : 0 );
                        // Bytes past the image width are never written, so they stay zero for
                        // every row.
                        printData[ x >> 3 ] = row8;
                    }
                    bool areBlanks = true;
                    // Stops at the first nonzero byte; the whole line is then sent once, and only
                    // a fully white line counts as blank.
                    for( int i = 0; i < printData.Length && areBlanks != false; i++ )
                    {
                        if( printData[ i ] != 0 )
                        {
                            // Pending blank rows are emitted as one skip before the inked row,
                            // which keeps the vertical spacing.
                            if( blanks > 0 )
                            {
                                buf = new byte[] { (byte)'A', blanks };
                                m_DocumentStream.Write( buf, 0, buf.Length );
                                blanks = 0;
                            }
                            areBlanks = false;
                            buf = CompressGraphicLine( printData );
                            m_DocumentStream.Write( buf, 0, buf.Length );
                        }
                    }
                    if( areBlanks )
                    {
                        ++blanks;
                    }
                    // The count is a byte, so it is flushed at 255 before it can wrap to 0; 300
                    // blank rows become skips of 255 and 45.
                    if( blanks == 255 )
                    {
                        buf = new byte[] { (byte)'A', blanks };
                        m_DocumentStream.Write( buf, 0, buf.Length );
                        blanks = 0;
                    }

                }
                    // Unlocked only after all rows are read, since Scan0 is not valid once the
                    // bits are released.
                    bmp.UnlockBits( data );
                    gra.Dispose();
                    bmp.Dispose();

                    // Trailing blank rows are still sent as a skip so the paper advances past the
                    // image's full height.
                    if( blanks > 0 )
                    {
                        buf = new byte[] { (byte)'A', blanks };
                        m_DocumentStream.Write( buf, 0, buf.Length );
                        blanks = 0;
                    }
                    //Set left margin to print head element 0
                    buf = new byte[] { ESC_byte, (byte)'E' };
                    m_DocumentStream.Write( buf, 0, buf.Length );

            }

            /// <summary>
            /// Attempts to compress the raster data for the given graphic line. This function
            /// compares the length of the graphic line to the compressed line and returns whichever
            /// is shorter. This means that the ammount of compression depends on the ammount of
            /// repeating data in the graphic line.
            /// </summary>
            /// <param name="dataline">The raster data for the graphic line.</param>
            /// <returns>Either the graphic line data or the compressed graphic line data.</returns>
            private byte[] CompressGraphicLine( byte[] dataline )
            {
                // Run-length format: 'G' followed by pairs of a value byte and a run count from 1
                // to 255.
                MemoryStream comp_dataline = new MemoryStream();
                byte repeat = 0;
                byte oldvalue = 0;
                //Write the start of the graphic line command
                comp_dataline.WriteByte( (byte)'G' );
                //Loop through the graphic line data in order to compress the data...
                for( int index = 0; index < dataline.Length; ++index )
                {
                    //If it's the first pixel set the repeat count and set the oldvalue
                    if( repeat == 0 )
                    {
                        oldvalue = dataline[ index ];
                        comp_dataline.WriteByte( oldvalue );
                        ++repeat;
                    }
                        //If the repeat count is less than 255 and the pixel matches the oldvalue increment the repeat counter.
                    else if( repeat < 255 && oldvalue == dataline[ index ] )
                    {
                        ++repeat;
                    }
                        //If either the repeat count is 255 or the pixel doesn't match the oldvalue write the repeat counter
                        //and then set the oldvalue to the current pixel and the repeat count to 1.
                    else
                    {
                        // Closes the current run; runs longer than 255 split, so 300 equal bytes
                        // become (v,255)(v,45).
                        comp_dataline.WriteByte( repeat );
                        repeat = 0;
                        oldvalue = dataline[ index ];
                        comp_dataline.WriteByte( oldvalue );
                        ++repeat;
                    }
                }
                //If we still have a pixel or more in the buffer write the repeat counter
                if( repeat > 0 )
                {
                    // The last run is never closed inside the loop, so it is written here; an
                    // empty line writes only 'G'.
                    comp_dataline.WriteByte( repeat );
                }
                //If the compressed graphic line is larger than the original then omit that part of the command
                //(and the repeat counters go with it) and just write out the graphic line data...
                if( comp_dataline.Length > (dataline.Length + 1) )
                {
                    comp_dataline.Close();
                    comp_dataline = new MemoryStream();
                    comp_dataline.WriteByte( (byte)'U' );
                    comp_dataline.Write( dataline, 0, dataline.Length );
                }
                return comp_dataline.ToArray();
            }


        #region  Document control commands
            /// <summary>
            /// Advances the printer form to the top of the next page.
            /// </summary>
            public void AdvanceToNextPage()
            {
                // Byte 12 is the ASCII form feed.
                byte[] buffer = new byte[] { 12 };
                m_DocumentStream.WriteByte( buffer[ 0 ] );
            }

            /// <summary>
            /// This method is used to stop the printer at a place other than where it
            /// ordinarily stops at the top of from.  It can be used to position the printer
            /// at the point where printing should actually stop including the required
            /// advance past the perforation.  Lines will be fed at the rate of 1/8 inch per
            /// lines.  There should be 61 lines between the real top of form and the point where
            /// printing should stop.
            /// </summary>
            /// <param name="additionalRows">The number of 1/8" lines to advance from
            /// the current position to the point where printing should stop.</param>
            public void AdvanceToQueueMark( int additionalRows )
            {
                // Range is limited to what fits in two bytes.
                if( additionalRows < 0 || additionalRows > 65535 )
                    throw new ArgumentException( string.Format( "Parameter 'additionalRows' must be an integer from 0 to 65535, a value of {0} was given.", additionalRows ) );
                byte msb = (byte)( ( additionalRows >> 8 ) & 0xFF );
                byte lsb = (byte)( ( additionalRows >> 0 ) & 0xFF );
                // The count is sent low byte first, so 300 is sent as 44, 1.
                byte[] buffer = { ESC_byte, (byte)'Q', lsb, msb };
                m_DocumentStream.Write( buffer, 0, buffer.Length );
            }

        #endregion

        #endregion

        #region DocumentLP: Private Instance Methods

            /// <summary>
            /// Converts the given ParametersLP instance into a string of 
            /// printer control commands.
            /// </summary>
            /// <remarks>
            /// WARNING: if the Parameters instance does not represent the data
            /// that will be written out to the document it in a form that
            /// the printer recognizes it WILL give unspecified and probably
            /// unwanted results, as no check is made between the return
            /// value and the data itself for executing the conversion.
            /// </remarks>
            /// <param name="parameters">The ParametersLP to convert.</param>
            /// <param name="type">The type of document object: General </param>
            /// <returns>An array of bytes that represent the ParametersLP
            /// as a string of commands in the printer's native format.</returns>
            private byte[] GetParameterString( ParametersLP parameters, PrintObjectType type )
            {
                byte[] buffer;
                MemoryStream pwrString = new MemoryStream();

                if( type == PrintObjectType.General )
                {  //no text style options supported in barcodes
                    // An empty font falls back to the document default, so a font command is
                    // always sent for general text.
                    if( parameters.Font == "" )
                    {
                        buffer = new byte[] { ESC_byte, (byte)'w' };
                        pwrString.Write( buffer, 0, buffer.Length );
                        buffer = Encoding.Default.GetBytes( DefaultFont );
                        pwrString.Write( buffer, 0, buffer.Length );
                    }
                    else
                    {
                        buffer = new byte[] { ESC_byte, (byte)'w' };
                        pwrString.Write( buffer, 0, buffer.Length );
                        buffer = Encoding.Default.GetBytes( parameters.Font );
                        pwrString.Write( buffer, 0, buffer.Length );
                    }
                }

                if( parameters.IsInverse )
                {
                    buffer = new byte[] { ESC_byte, (byte)'I', (byte)'1' };
                    pwrString.Write( buffer, 0, buffer.Length );
                }
                // Only a value of 2 is honoured; other multipliers send no size command.
                if( ( parameters.HorizontalMultiplier == 2 ) || ( parameters.VerticalMultiplier == 2 ) )
                {
                    byte hm = 0;
                    // Double width sets 0x20 and double height 0x10, so both together give 0x30.
                    hm = (byte)( hm | ( ( parameters.HorizontalMultiplier == 2 ) ? 0x20 : 0x00 ) );
                    hm = (byte)( hm | ( ( parameters.VerticalMultiplier == 2 ) ? 0x10 : 0x00 ) );
                    buffer = new byte[] { ESC_byte, (byte)'!', hm };
                    pwrString.Write( buffer, 0, buffer.Length );
                }
                return pwrString.ToArray();
            }


            /// <summary>
            /// Creates the ending control command for a print item
            /// </summary>
            /// <param name="parameters">The item's settings</param>
            /// <param name="type">The type of object (where it applies)</param>
            /// <returns>A byte array with the commands.</returns>
            private byte[] GetParameterEndString( ParametersLP parameters, PrintObjectType type )
            {
                byte[] buffer;
                MemoryStream pwrString = new MemoryStream();

                // End commands mirror GetParameterString so each enabled style is switched back
                // off.
                if( parameters.IsInverse )
                {
                    buffer = new byte[] { ESC_byte, (byte)'I', (byte)'0' };
                    pwrString.Write( buffer, 0, buffer.Length );
                }
                if( ( parameters.HorizontalMultiplier == 2 ) || ( parameters.VerticalMultiplier == 2 ) )
                {
                    // Size 0 clears both multipliers, whichever of them was set.
                    buffer = new byte[] { ESC_byte, (byte)'!', (byte)0x00 };
                    pwrString.Write( buffer, 0, buffer.Length );
                }

                return pwrString.ToArray();
            }

        #endregion

        #region DocumentLP: Protected Instance Methods

            /// <summary>
            /// Write the complete document taking all prior written content
            /// into account
            /// </summary>
            /// <remarks>
            /// Derived class method to build the print stream for this 
            /// type of document
            /// </remarks>
            protected override byte[] DocumentData()
            {
                byte[] buffer;
                MemoryStream order = new MemoryStream();
                MemoryStream mem1 = new MemoryStream();
                MemoryStream mem2 = new MemoryStream();

                //add the page length command
                if( this.PageLength != 0 )
                {
                    // The font is selected before the page length command, presumably so the
                    // length applies to the default font's rows.
                    byte length = this.PageLength;
                    buffer = new byte[] { ESC_byte, (byte)'w' };
                    mem1.Write( buffer, 0, buffer.Length );
                    buffer = Encoding.Default.GetBytes( DefaultFont );
                    mem1.Write( buffer, 0, buffer.Length );
                    buffer = new byte[] { ESC_byte, (byte)'C', length };
                    mem1.Write( buffer, 0, buffer.Length );
                }
                //add the line spacing command
                if( this.LineSpacing != 0 )
                {
                    byte line = this.LineSpacing;
                    buffer = new byte[] { ESC_byte, (byte)'A', line };
                    mem1.Write( buffer, 0, buffer.Length );
                }
                //add the remap command
                if( this.CharacterRemap != 0 )
                {
                    byte remap = (byte)this.CharacterRemap;
                    buffer = new byte[] { ESC_byte, (byte)'R', remap };
                    mem1.Write( buffer, 0, buffer.Length );
                }
                //add the footer bytes
                buffer = new byte[] { ESC_byte, (byte)'@' };
                mem2.Write( buffer, 0, buffer.Length );
                
                //now glue together the whole document
                //the document header
                byte[] header = new byte[] { 0x00, (byte)'E', (byte)'Z', (byte)'{', (byte)'}', (byte)'{', (byte)'L', (byte)'P', (byte)'}' };
                header[ 0 ] = ESC_byte;

                buffer = header;
                // Order matters: header, then settings, then content, then footer; settings placed
                // after the content would not apply to it.
                order.Write( buffer, 0, buffer.Length );

                //then the optional options...
                buffer = mem1.ToArray();
                order.Write( buffer, 0, buffer.Length );

                //then the actual documents contents
                buffer = m_DocumentStream.ToArray();
                order.Write( buffer, 0, buffer.Length );

                //then the optional footer
                buffer = mem2.ToArray();
                order.Write( buffer, 0, buffer.Length );

                //lastly, a flattened array of bytes the printer can understand
                return order.ToArray();

            }
        #endregion
    }
}
