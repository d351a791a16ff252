/*
 * Sends print jobs and reads magnetic cards over a connection held in a private
 * CommConnectionHelper. Each public Print overload converts its label or receipt to bytes and
 * passes the resulting PrintData to the internal sender. Each path checks the connection first and
 * returns false without closing if the check fails. Once the check passes, each path calls
 * CloseConditional on success, on failure and after an exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Zebra.Communication;
namespace Zebra.Printing
{
	public class Printer : CommConnectionHelper
	{
		public enum PageWidth
		{
			FourInchPrintWidth = 832,
			ThreeInchPrintWidth = 576,
			TwoAndQuarterInchPrintWidth = 448,
			TwoInchPrintWidth = 384
		}
		private CommConnectionHelper CommHelper = new CommConnectionHelper();
		public Printer(CommConfig commConfig)
		{
			this.CommHelper.ConnectConditional(commConfig);
		}
		public Printer(CommConfig commConfig, ref ListBox lstStatus)
		{
			this.CommHelper.ConnectConditional(commConfig, ref lstStatus);
		}
		public Printer(Comm comm)
		{
			this.CommHelper.ConnectConditional(comm);
		}
		public Printer(Comm comm, ref ListBox lstStatus)
		{
			this.CommHelper.ConnectConditional(comm, ref lstStatus);
		}
		/// <summary>
		/// Sends the first byteDataCount bytes in one call and returns the result of that send.
		/// </summary>
		internal bool Print(byte[] byteData, int byteDataCount)
		{
			if (!this.CommHelper.CheckConnection())
			{
				return false;
			}
			bool result = this.CommHelper._myComm.Send(byteData, byteDataCount);
			this.CommHelper.CloseConditional();
			return result;
		}
		/// <summary>
		/// Interleaves the byte buffer with the segments. PrintByteData is sent up to each
		/// segment's offset, then that segment's source is sent, and any bytes after the last
		/// segment are sent at the end. Example: 100 buffer bytes with segments at offsets 20 and
		/// 60 send bytes 0 to 19, segment one, bytes 20 to 59, segment two, then bytes 60 to 99.
		/// </summary>
		internal bool Print(PrintData pd)
		{
			int num = 0;
			bool flag = true;
			try
			{
				if (!this.CommHelper.CheckConnection())
				{
					return false;
				}
				flag = true;
				foreach (PrintDataSegment current in pd.PrintDataSegments)
				{
					// A segment at an offset at or below the bytes already sent adds no buffer
					// bytes first. Segments therefore need ascending offsets to keep the buffer in
					// order.
					if (flag && current.AtPrintByteDataOffset > num)
					{
						flag = this.CommHelper._myComm.Send(pd.PrintByteData, num, current.AtPrintByteDataOffset - num);
						num += current.AtPrintByteDataOffset - num;
					}
					// Once any send fails, flag stays false and every later send is skipped,
					// though the loop still runs to its end.
					if (flag)
					{
						// The exact runtime type is compared. A source of any other type,
						// including any Stream subclass other than FileStream, is skipped without
						// error and leaves flag unchanged.
						Type type = current.Source.GetType();
						if (type == typeof(string))
						{
							flag = this.CommHelper._myComm.Send((string)current.Source);
						}
						else
						{
							if (type == typeof(byte[]))
							{
								flag = this.CommHelper._myComm.Send((byte[])current.Source, current.SourceOffset, current.Count);
							}
							else
							{
								if (type == typeof(FileStream) || type == typeof(Stream))
								{
                                    flag = this.CommHelper._myComm.Send((Stream)current.Source, current.SourceOffset, current.Count);
								}
							}
						}
					}
				}
				if (flag && num < pd.PrintByteDataCount)
				{
					flag = this.CommHelper._myComm.Send(pd.PrintByteData, num, pd.PrintByteDataCount - num);
				}
			}
			catch
			{
				this.CommHelper.CloseConditional();
				return false;
			}
			this.CommHelper.CloseConditional();
			// Returns false if any send reported failure, and also when an exception occurred
			// after the connection check.
			return flag;
		}
		/// <summary>
		/// ConvertToBytes fills label.printData before it is sent.
		/// </summary>
		public bool Print(CpclLabel label)
		{
			label.ConvertToBytes();
			return this.Print(label.printData);
		}
		public bool Print(CpclLinePrint receipt)
		{
			receipt.ConvertToBytes();
			return this.Print(receipt.printData);
		}
		/// <summary>
		/// Hands the open connection to the card's own Read, which also receives the card by
		/// reference. After the connection check passes, the connection is closed on success, on
		/// failure and after an exception.
		/// </summary>
		public bool ReadMagCard(ref MagCard magCard)
		{
			try
			{
				if (!this.CommHelper.CheckConnection())
				{
					return false;
				}
				bool flag = true;
                flag = magCard.Read(CommHelper._myComm, ref magCard);
				this.CommHelper.CloseConditional();
				return flag;
			}
			catch
			{
				this.CommHelper.CloseConditional();
				return false;
			}
		}
	}
}
