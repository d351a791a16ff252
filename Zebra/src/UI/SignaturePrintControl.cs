/*
 * A Windows Forms control records mouse strokes as a signature, redraws them on paint and converts
 * them into text print commands. Mouse down starts a stroke, each move appends a point and draws a
 * live segment, and mouse up freezes the points into a Point array in lineSegments. Command reads
 * the offsets and bold level stored by SetPrintInfo and emits an optional BOX line plus one L line
 * per consecutive point pair.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

namespace Zebra.UI
{
	/// <summary>
	/// Captures a hand-drawn signature and builds line commands for printing it.
	/// </summary>
	public class SignaturePrintControl : System.Windows.Forms.UserControl
	{
		private Pen pen = new Pen(Color.Black);
		/// <summary>
		/// Created once in InitializeDrawingArea on first paint; until then moves record points but
		/// draw nothing live.
		/// </summary>
		private Graphics graphics;
		private ArrayList lineSegments = new ArrayList();
		private ArrayList _points = new ArrayList();

		/// <summary>
		/// True while a stroke is in progress, so a second mouse down before mouse up does not
		/// restart the stroke.
		/// </summary>
		private bool useLineSegments;
		private Point lastPoint = new Point(0, 0);
		private int BoldLevel = 1;
		private bool DrawSignatureBox = true;
		private int xOffset = 0;
		private int yOffset = 0;
		private string _Command = "";

		public SignaturePrintControl()
		{
			InitializeComponent();
		}

		internal ArrayList Lines
		{
			get
			{
				return lineSegments;
			}
		}


		#region Overrides

		protected override void OnPaint(PaintEventArgs e)
		{
			InitializeDrawingArea();

			ReDraw(e.Graphics);
		}

		/// <summary>
		/// Left empty because ReDraw clears the whole surface with BackColor itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (!useLineSegments)
			{
				useLineSegments = true;

				lastPoint.X = e.X;
				lastPoint.Y = e.Y;
				_points.Clear();
				_points.Add(lastPoint);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (useLineSegments)
			{
				useLineSegments = false;
				// Copying into a fixed array lets _points be cleared and reused for the next
				// stroke.
				Point[] p = new Point[_points.Count];
				for (int i=0; i<_points.Count; i++)
				{
					Point temp = (Point)_points[i];
					p[i].X = temp.X;
					p[i].Y = temp.Y;
				}
				lineSegments.Add( p );
				_points.Clear();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (useLineSegments)
			{
				_points.Add(new Point(e.X, e.Y));

				if (graphics != null)
				{
					graphics.DrawLine(pen, lastPoint.X, lastPoint.Y, e.X, e.Y);
				}

				lastPoint.X = e.X;
				lastPoint.Y = e.Y;
			}
		}

		private void InitializeDrawingArea()
		{
			if (graphics == null)
			{
				graphics = CreateGraphics();
				// Because this runs on the first paint, it also empties lineSegments, dropping any
				// strokes recorded before then.
				Clear();
			}
		}

		private void ClearDrawingArea()
		{
			if (graphics != null)
			{
				graphics.Clear(BackColor);
			}
		}

		#endregion

		#region Methods

		public void Clear()
		{
			ClearDrawingArea();

			lineSegments.Clear();
		}

		private void ReDraw(Graphics g)
		{
			g.Clear(BackColor);

			for (int i = 0; i < Lines.Count; i++)
			{
				Point[] p = (Point[])Lines[i];

				// A click without movement yields a one-point stroke, which draws nothing.
				if (p.Length > 1)
				{
					for (int j = 1; j < p.Length; j++)
					{
						g.DrawLine(pen, p[j - 1].X, p[j - 1].Y, p[j].X, p[j].Y);
					}
				}
			}
		}

		public void SetPrintInfo( int xCoordinateInDots, int yCoordinateInDots, int boldLevel, bool drawSignatureBox)
		{
			xOffset = xCoordinateInDots;
			yOffset = yCoordinateInDots;
			BoldLevel = boldLevel;
			DrawSignatureBox = drawSignatureBox;
		}

		internal string Command
		{
			get
			{
				int x1, y1;
				StringBuilder sb = new StringBuilder();
				// With offset (10,20) and the default 220x120 size, the box spans 10 20 230 140.
				int ax = xOffset + Width;
				int ay = yOffset + Height;
				if ( DrawSignatureBox )
				  sb.Append( "BOX " + xOffset + " " + yOffset + " " + ax + " " + ay + " " + BoldLevel + "\r\n" );

				for ( int i = 0; i < Lines.Count; i++ )
				{
					Point[] p = (Point[])Lines[i];
					if ( p.Length > 1 )
					{
						Point lastP = p[0];

						for ( int j = 1; j < p.Length; j++ )
						{
							x1 = xOffset + lastP.X;
							y1 = yOffset + lastP.Y;
							// Points (0,0),(5,3) with offset (10,20) and bold 1 produce "L 10 20
							// 15 23 1".
							sb.Append( "L " + x1 + " " + y1 + " " );

							lastP = p[j];

							x1 = xOffset + lastP.X;
							y1 = yOffset + lastP.Y;
							sb.Append( x1 + " " + y1 + " " + BoldLevel + "\r\n" );
						}
					}
				}

				// Rebuilt from the current strokes on every read.
				_Command = sb.ToString();

				return _Command;
			}
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// SignaturePrintControl
			// 

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;


			this.BackColor = System.Drawing.Color.Transparent;
			this.BorderStyle = BorderStyle.FixedSingle;

			this.Name = "SignaturePrintControl";
			this.Size = new System.Drawing.Size(220, 120);
			this.ResumeLayout(false);

		}
		#endregion

		private System.ComponentModel.IContainer components;
	}
}
