/*
 * Builds CPCL labels from a print request and sends them to a Zebra printer over a connection
 * configured from the printer's comm port. Print wraps the whole job and turns any exception into
 * a failed PrintResult. GenerateThermalZebraLabels renders every label before connecting, polls
 * the printer status until it is ready, sends each label and closes the connection. Each section
 * chunk becomes one label laid out by GenZebra, which turns logical rows and columns into dots: y
 * is the row times 24 minus the chunk's first row, and x is the column times the column width plus
 * an 18-dot margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static MobilePrinting.PrintReport;

using Zebra;
using Zebra.Communication;
using Zebra.Configuration;
using Zebra.Printing;

using sollevik;

namespace MobilePrinting {
	internal class ZebraLibPrinter {
		/// <summary>
		/// Every failure, including render errors, connection errors and the printer-state
		/// exceptions raised below, becomes a PrintResult carrying the exception instead of
		/// propagating to the caller.
		/// </summary>
		public static PrintResult Print(PrintInfo pi, PrintRequest req, Action throwIfCancelled) {
			CommConfig _comm = new CommConfig {
				CommunicationMode = 2,
				BtPort = pi.Config.PrinterCommPort };

			try {
				GenerateThermalZebraLabels(pi, req, _comm, throwIfCancelled);
			}
			catch (Exception x) {
				return new PrintResult(req, x);
			}
			return new PrintResult(req);
		}

		/// <summary>
		/// Rendering comes first, so a layout error is thrown before any connection is opened. Each
		/// early-exit path in the status loop closes the connection itself, because it lies outside
		/// the try/finally that closes it after printing.
		/// </summary>
		private static void GenerateThermalZebraLabels(PrintInfo pi, PrintRequest req, CommConfig _comm, Action throwIfCancelled) {
			System.Collections.Generic.List<CpclLabel> labels = RenderThermalZebraLabels(pi, req, throwIfCancelled);
			Comm comm = new Comm(_comm);

			comm.ReceiveTimeout = 30000;
			comm.SendTimeout = 30000;

			comm.Connect();

			bool ready = false;
			int tryCount = 0;
			CpclPrinterStatusAndConfiguration cpclStatus;
			// Out of paper is checked before readiness on every poll, so it fails at once. A
			// printer that stays not ready is polled up to 41 times with 40 sleeps of 100 ms,
			// about 4 seconds, before the timeout exception.
			while(!ready) {
				cpclStatus = new CpclPrinterStatusAndConfiguration(comm);
				if(cpclStatus.UpdateStatus()) {
					if(!cpclStatus.Status.HasPaper) {
						comm.Close();
						throw new ApplicationException("Printer is out of paper");
					}
					if(!cpclStatus.Status.IsReady) {
						if(tryCount >= 40) {
							comm.Close();
							throw new ApplicationException("Timed out while waiting for the printer to become ready");
						}
						++tryCount;
						System.Threading.Thread.Sleep(100);
						continue;
					}
					ready = true;
				}
				else {
					comm.Close();
					throw new ApplicationException("Could not communicate to the printer for its status");
				}
			}

			try {
				// A new Printer is made per label on the shared connection. A false result aborts
				// the remaining labels, and the catch below wraps it with the power-cycle message.
				foreach(CpclLabel label in labels) {
					Printer prnter = new Printer(comm);
					bool success = prnter.Print(label);
					if(!success) {
						throw new ApplicationException("Not all sections of printout could be printed");
					}
				}
			}
			catch(Exception x) {
				var message = "Zebra printing failed, the power on the printer should be cycled.\r\n" +
				"Error message is:\r\n" +
				x.Message;
				throw new ApplicationException(message, x);
			}
			finally {
				// The final status query runs before Close, and both are inside an empty catch so
				// that a cleanup error cannot replace the exception thrown from the print loop.
				try {
					var cpclStatus2 = new CpclPrinterStatusAndConfiguration(comm);
					cpclStatus2.UpdateStatus();

					comm.Close();
				}
				catch { }
			}
		}

		/// <summary>
		/// One label is produced per section chunk. X and Y are reset after each chunk so every
		/// label is laid out from its own top, and the label height is the Y that GenZebra
		/// accumulated.
		/// </summary>
		private static System.Collections.Generic.List<CpclLabel> RenderThermalZebraLabels(PrintInfo pi, PrintRequest req, System.Action throwIfCancelled) {
			req.MakeAutomaticSections(24);

			System.Collections.Generic.List<CpclLabel> stuffToPrint = new System.Collections.Generic.List<CpclLabel>( );
			CpclLabel label = GetDefaultThermalLabel( );
			decimal currentX = 0;
			decimal currentY = 0;
			foreach(Section sec in req.AllSections) {
				foreach(var subSect in sec.Lines.GetSectionChunks()) {
					GenZebra(pi, subSect, sec.MyColumns, sec.ColumnCollideCheck, ref label, ref currentX, ref currentY);
					label.Height = currentY;
					stuffToPrint.Add(label);
					label = GetDefaultThermalLabel();
					currentX = 0;
					currentY = 0;
				}
			}
			// A trailing label with no items and a height of 180 is always appended after the
			// content labels.
			label = GetDefaultThermalLabel();
			label.Height = 180;
			stuffToPrint.Add(label);
			return stuffToPrint;
		}

		/// <summary>
		/// Lays out one chunk in this order: icons, then text lines, then boxes, then barcodes.
		/// MaxY tracks the lowest used row as (row + 1) * 24 and is added to currentY at the end.
		/// With the default page width of 802, startColumn = (802 - 18) / 80 = 9.8 dots per column.
		/// </summary>
		private static void GenZebra(PrintInfo pi, SectionLines Lines, ColumnDefinition[] myColumns, ICollection<int> columnCollideCheck, ref CpclLabel pout, ref decimal currentX, ref decimal currentY) {
			decimal maxY = currentY;
			const decimal baseX = 18;    // Left margin

			decimal startColumn = ((pout as CpclCommonCommands).PageWidth - baseX) / 80;
			decimal widthPerLogicalColumn = startColumn / 3;
			const decimal LINE_SPACING = 24;
			double widthOfCourier20 = (double)startColumn;

			decimal strFontWidth = 20;
			decimal strFontHeight = 47;
			int columnCount;
			decimal heightMax;
			ZebraEstimateMaxHeightForSection(Lines, out columnCount, out heightMax);
			// All y values are shifted up by the chunk's first row so the label starts at its top;
			// for example, a first row of 2 gives an offset of 48. Min throws on an empty
			// AllContent, which Print reports as a failed result.
			decimal leftMostRow = Lines.AllContent.Min(x => x.StartRow) * LINE_SPACING;

			int maxRow = 0;
			foreach(var icon in Lines.Icons.Where(i => i.RawBytesToPrint != null && i.RawBytesToPrint.Length > 0)) {
				decimal startY = icon.StartRow * LINE_SPACING - leftMostRow;
				decimal endY = icon.EndRow * LINE_SPACING - leftMostRow;
				decimal startX = icon.StartCol * startColumn + baseX;
				decimal endX = icon.EndCol * startColumn + baseX;

				// Rows and columns name cell centres, so half a row (12) and half a column (4.9)
				// are taken off. For example, StartRow 5 and StartCol 10 with offset 48 give y =
				// 120 - 48 - 12 = 60 and x = 98 + 18 - 4.9 = 111.1.
				startY -= LINE_SPACING / 2;
				endY -= LINE_SPACING / 2;
				startX -= startColumn / 2;
				endX -= startColumn / 2;

				var zgd = new ZebraGrfData(icon.RawBytesToPrint, icon.Filename, icon.Stride, icon.RawBytesToPrint.Length / icon.Stride);
				byte[] cropAndPCX = PCX.ConvertGrfToPcx(ZebraGrfData.CropGrf(zgd, 100));
				var gi = new CpclPcxGraphicsItem(startX, startY, cropAndPCX);
				(pout as CpclCommonCommands).Add(gi);
				maxRow = icon.EndRow;
			}

			maxY = maxY > (maxRow * LINE_SPACING + LINE_SPACING) ? maxY : ((maxRow * LINE_SPACING) + LINE_SPACING);

			decimal overlapX = 0;
			var RowsGoneBack = new List<PrintLine>( );
			{
				maxRow = 0;
				{
					for(int i = 0; i < Lines.Lines.Count(); ++i) {
						PrintLine line = Lines.Lines[i];
						ColumnDefinition forThisField = myColumns[line.Column];
						var s = string.IsNullOrEmpty(line.Text) ? string.Empty : line.Text.Trim();
						// Text width is estimated at 12 dots per trimmed character, so "TOTAL"
						// counts as 60.
						double widthOfText = 12d * s.Length;
						// On a row change, lines deferred from the previous row are drawn one row
						// lower. Then every later line and every box is pushed down a row so that
						// they stay below the inserted text.
						if(maxRow != line.Row) {
							if(RowsGoneBack.Count > 0) {
								foreach(var back in RowsGoneBack) {
									int moveRow = back.Row + 1;
									decimal CurrentY = moveRow * LINE_SPACING - leftMostRow;
									var str = string.IsNullOrEmpty(back.Text) ? string.Empty : back.Text.Trim();
									double strWidthOfText = 12d * str.Length;
									ColumnDefinition backColumn = myColumns[back.Column];
									double backCurrentX = CalculateStartOfX(widthOfCourier20, 0, backColumn, strWidthOfText);
									decimal finalX = (decimal)backCurrentX + baseX;
									if(!string.IsNullOrEmpty(str)) {

										var crb = new CpclTextItem(CpclTextOrientation._0_Degrees, back.Name, back.Size, finalX, CurrentY, str);
										pout.Add(crb);
									}
								}
								RowsGoneBack.Clear();
								for(int j = i; j < Lines.Lines.Count; ++j) {
									Lines.Lines[j].Row += 1;
								}
								if(Lines.Boxes != null && Lines.Boxes.Count > 0) {
									foreach(var box in Lines.Boxes) {
										box.EndRow += 1;
										box.StartRow += 1;
									}
								}
							}
							maxRow = line.Row;
							overlapX = 0;
						}
						decimal CurrentYB = line.Row * LINE_SPACING - leftMostRow;
						double currentXB = CalculateStartOfX(widthOfCourier20, 0, forThisField, widthOfText);
						decimal finalXB = (decimal)currentXB + baseX;
						// A line in a collide-checked column whose start falls within one third of
						// a column after the end of the previous text on this row is deferred, not
						// drawn. Other lines draw, and they set overlapX, even when their text is
						// empty, in which case the width is 0.
						if(columnCollideCheck != null
						&& columnCollideCheck.Contains(line.Column)
						&& (decimal)currentXB <= overlapX + widthPerLogicalColumn) {
							if(!string.IsNullOrEmpty(s))
								RowsGoneBack.Add(line);
						}
						else {
							if(!string.IsNullOrEmpty(s)) {
								// Sizes above 5 are drawn between SetMag(3, 0) and SetMag(0, 0),
								// so the magnification is reset after each such item.
								if(line.Size > 5) {
									(pout as CpclCommonCommands).SetMag(3, 0);
								}
								var crb = new CpclTextItem(CpclTextOrientation._0_Degrees, line.Name, line.Size, finalXB, CurrentYB, s);
								pout.Add(crb);
								(pout as CpclCommonCommands).SetMag(0, 0);
							}
							overlapX = (decimal)currentXB + (decimal)widthOfText;
						}
					}
					// Deferred lines left from the last row are flushed the same way. MaxRow is
					// bumped so the extra row counts toward the label height.
					if(RowsGoneBack.Count > 0) {
						foreach(var back in RowsGoneBack) {
							int moveRow = back.Row + 1;
							decimal CurrentY = moveRow * LINE_SPACING - leftMostRow;
							var str = string.IsNullOrEmpty(back.Text) ? string.Empty : back.Text.Trim();
							double strWidthOfText = 12d * str.Length;
							ColumnDefinition backColumn = myColumns[back.Column];
							double backCurrentX = CalculateStartOfX(widthOfCourier20, 0, backColumn, strWidthOfText);
							decimal finalX = (decimal)backCurrentX + baseX;
							if(!string.IsNullOrEmpty(str)) {

								var crb = new CpclTextItem(CpclTextOrientation._0_Degrees, back.Name, back.Size, finalX, CurrentY, str);
								pout.Add(crb);
							}
						}
						RowsGoneBack.Clear();
						if(Lines.Boxes != null && Lines.Boxes.Count > 0) {
							foreach(var box in Lines.Boxes) {
								box.EndRow += 1;
								box.StartRow += 1;
							}
						}
						++maxRow;
					}
					maxY = maxY > (maxRow * LINE_SPACING + LINE_SPACING) ? maxY : ((maxRow * LINE_SPACING) + LINE_SPACING);
					maxRow = 0;
					foreach(var box in Lines.Boxes) {
						decimal startY = box.StartRow * LINE_SPACING - leftMostRow;
						decimal endY = box.EndRow * LINE_SPACING - leftMostRow;
						decimal startX = box.StartCol * startColumn + baseX;
						decimal endX = box.EndCol * startColumn + baseX;
						maxRow = maxRow > box.EndRow ? maxRow : box.EndRow;
						startY -= LINE_SPACING / 2;
						endY -= LINE_SPACING / 2;
						startX -= startColumn / 2;
						endX -= startColumn / 2;

						var cig = new CpclDrawingItem(CpclDrawingType.Box, startX, startY, endX, endY, 3);
						pout.Add(cig);
						// Box text is centred with an estimated font cell of 20 by 47 dots. For
						// example, "OK" (40 wide) in a box from x = 100 to 300 starts at 200 / 2 -
						// 20 + 100 = 180.
						var textToRender = string.IsNullOrEmpty(box.TextFillContent) ? string.Empty : box.TextFillContent.Trim();
						decimal boxWidth = endY - startY;
						decimal textstartY = boxWidth / 2 - strFontHeight / 2;
						decimal textwidth = strFontWidth * textToRender.Length;
						decimal boxheight = endX - startX;
						// This x is relative to the box, so startX is added to it like startY.
						decimal textStartX = boxheight / 2 - textwidth / 2;

						textstartY += startY;
						textStartX += startX;

						var crb = new CpclTextItem(CpclTextOrientation._0_Degrees, "4", 0, textStartX, textstartY, textToRender);
						pout.Add(crb);
					}
					maxY = maxY > (maxRow * LINE_SPACING + LINE_SPACING) ? maxY : ((maxRow * LINE_SPACING) + LINE_SPACING);
					maxRow = 0;
					if(Lines.Bars.Count > 0) {
						foreach(var bar in Lines.Bars) {
							decimal startY = bar.StartRow * LINE_SPACING - leftMostRow;
							decimal endY = bar.EndRow * LINE_SPACING - leftMostRow;
							decimal startX = bar.StartCol * startColumn + baseX;
							decimal endX = bar.EndCol * startColumn + baseX;

							startY -= LINE_SPACING / 2;
							endY -= LINE_SPACING / 2;
							startX -= startColumn / 2;
							endX -= startColumn / 2;

							decimal height = endY - startY;

							switch(bar.Code) {
							case PrintBarcode.CodeType.Code128: {
									pout.AddBarcodeItem(CpclBarcodeItem.Symbology.C128, CpclBarcodeOrientation._0_Degrees,
													   3, 0, 150, 50, bar.StartRow, bar.CodeText);
									break;
								}
							case PrintBarcode.CodeType.Upc: {
									string upc = bar.CodeText;
									CpclBarcodeItem.Symbology what = CpclBarcodeItem.Symbology.UPCA;

									// Thirteen digits select EAN13, and seven or eight select
									// EAN8. Only UPCA and EAN13 reach the barcode item below.
									if(upc.Length == 13) {
										what = CpclBarcodeItem.Symbology.EAN13;
										int.Parse(upc.Substring(0, 1));
									}
									else if(upc.Length == 8) {
										what = CpclBarcodeItem.Symbology.EAN8;
									}
									else if(upc.Length == 7) {
										what = CpclBarcodeItem.Symbology.EAN8;
									}
									if(what != CpclBarcodeItem.Symbology.EAN8) {
										var barc = new CpclBarcodeItem(CpclBarcodeOrientation._0_Degrees, what,
																	  1/*thickness*/, 1/*ratio*/,
																	  height, startX, startY, upc);

										pout.Add(barc);
									}
									break;
								}
							}
							if(!string.IsNullOrEmpty(bar.PhatTextBesideCode)) {
								// The text is placed two rows (48 dots) below the bar's top and
								// right-aligned to logical column 45. For example, 45 * 9.8 + 18 =
								// 459, so 5 characters (100 dots) start at x = 359.
								decimal textStartY = startY + 2 * LINE_SPACING;
								decimal textStartXWidth = strFontWidth * bar.PhatTextBesideCode.Length;
								decimal textStartX = 45 * startColumn + baseX - textStartXWidth;
								var crb = new CpclTextItem(CpclTextOrientation._0_Degrees, "4", 0, textStartX, textStartY, bar.PhatTextBesideCode);
								pout.Add(crb);
							}
							maxRow = bar.EndRow;
						}
					}
					maxY = maxY > (maxRow * LINE_SPACING + LINE_SPACING) ? maxY : ((maxRow * LINE_SPACING) + LINE_SPACING);
					// The height is expressed relative to the chunk's first row. For example,
					// content reaching row 6 with a first row of 2 gives 7 * 24 - 48 = 120.
					maxY = maxY - leftMostRow;
					currentX = 0;
					currentY = currentY + maxY;
				}
			}
		}

		/// <summary>
		/// The page width is 832 - 30 = 802 dots, with no form feed and one copy per label.
		/// </summary>
		private static CpclLabel GetDefaultThermalLabel() {
			CpclLabel label = new CpclLabel();
			const int laWidth = 832;
			label.PageWidth = laWidth - 30;
			label.FormFeed = false;
			label.Quantity = 1;
			return label;
		}

		/// <summary>
		/// Returns the largest row reached by any barcode, line, box or icon in the chunk, and that
		/// row's bottom as (row + 1) * 24. Empty collections give row 0 and a height of 24.
		/// </summary>
		private static void ZebraEstimateMaxHeightForSection(SectionLines Lines, out int MaximumLogicalRow, out decimal MaxHeightPixels) {
			int maxRow = 0;
			foreach(PrintBarcode bar in Lines.Bars) {
				maxRow = maxRow < bar.EndRow ? bar.EndRow : maxRow;
			}
			foreach(PrintLine line in Lines.Lines) {
				maxRow = maxRow < line.Row ? line.Row : maxRow;
			}
			foreach(PrintBox box in Lines.Boxes) {
				maxRow = maxRow < box.EndRow ? box.EndRow : maxRow;
			}
			foreach(PrintIcon icon in Lines.Icons) {
				maxRow = maxRow < icon.EndRow ? icon.EndRow : maxRow;
			}
			const decimal LINE_SPACING = 24;
			decimal maxHeight = maxRow * LINE_SPACING + LINE_SPACING;
			MaximumLogicalRow = maxRow;
			MaxHeightPixels = maxHeight;
		}

		/// <summary>
		/// Returns an x in dots without the left margin. A column location of 1 returns the given x
		/// unchanged. For example, with a column width of 9.8, location 10 and a 48-dot string, the
		/// results are Left 98, Center 98 + 4.9 - 24 = 78.9 and Right 98 - 48 = 50. Center and
		/// Right are clamped at 0.
		/// </summary>
		private static double CalculateStartOfX(double widthPerLogicalColumn, double x, ColumnDefinition forThisField, double thisStringWidth) {
			double currentX = x;
			if(forThisField.ColumnLocation != 1) {
				switch(forThisField.Alignment) {
				case ColumnDefinition.Justification.Left:
					currentX = (double)forThisField.ColumnLocation * widthPerLogicalColumn;
					break;
				case ColumnDefinition.Justification.Center:
					currentX = (double)forThisField.ColumnLocation * widthPerLogicalColumn + widthPerLogicalColumn / 2 - thisStringWidth / 2;
					if(currentX < 0) {
						currentX = 0;
					}
					break;
				case ColumnDefinition.Justification.Right:
					currentX = (double)forThisField.ColumnLocation * widthPerLogicalColumn - thisStringWidth;
					if(currentX < 0) {
						currentX = 0;
					}
					break;
				}
			}
			return currentX;
		}
	}
}
