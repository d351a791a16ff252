/*
 * Builds two kinds of thermal invoice section, each filled line by line through Add and then
 * rendered through Print. The body section yields its printable rows lazily: a blank row, a
 * heading, an underline, column labels, the order lines grouped by writeoff id, and an optional
 * subtotal row. SubtotalOfGoods keeps running totals of gallons, packs and split case charges from
 * each added line. When it prints, it takes quantity and dollar figures from the order's sold or
 * returned totals, depending on its disposition. Print reads those running totals, so every line
 * must be added first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using sollevik.PricingLogic;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		private partial class ThermalInvoiceOhioFormat
		{
			private interface IInvoiceSection
			{
				void Add( OrderLine orderLine );
				void Print( PrintReport report );
			}
			private partial class InvoiceBodySection : IInvoiceSection
			{
				private IEnumerable<InvoiceLineItem> GetItemEnumerator()
				{
					yield return InvoiceLineItem.Blank;
					yield return InvoiceLineItem.MakeHeading( _sectionTitle );
					yield return InvoiceLineItem.MakeNoteLine( EightyProportionalUnders );
					yield return InvoiceLineItem.Labels;
					// GroupBy keeps keys in order of first appearance and lines in their original
					// order within a group, so lines with the same writeoff id print together.
					foreach( IGrouping<int, OrderLine> takeOrLeaveGroup in _orderLines.GroupBy( x => x.ItemWriteoffNid ) )
					{
						// Only pickup sections print a return reason, once per group rather than
						// once per line.
						if( _sectionAffinity == OrderLinePrintInfo.Affinity.Pickup )
							yield return InvoiceLineItem.MakeNoteLine( "Reason: " + _printInfo.GetReturnReasonName( takeOrLeaveGroup.Key ) );
						foreach( OrderLine orderLine in takeOrLeaveGroup )
						{
							if( orderLine.ItemNid == 0 ) // Surcharge line
								yield return InvoiceLineItem.MakeNoteLine( orderLine.ItemRecName );
							else if( !string.IsNullOrEmpty( GetDiscountOnlyString( orderLine ) ) )
								yield return InvoiceLineItem.MakeDiscountOnlyLine( orderLine );
							else
							{
								// A regular item takes two printed rows: the detail row, then the
								// UPC and deposit row.
								yield return InvoiceLineItem.MakeDetailLine( orderLine, _printInfo );
								yield return InvoiceLineItem.MakeUpcAndDepositLine( orderLine, _printInfo );
							}
						} // foreach( OrderLine orderLine in takeOrLeaveGroup )
					} // foreach( IGrouping<int, OrderLine> takeOrLeaveGroup in _orderLines.GroupBy( x => x.ItemWriteoffNid ) )

					// The subtotal row prints only when a heading is set, and its first amount is
					// unit price plus deposit combined.
					if( !string.IsNullOrEmpty( _subTotalHeading ) )
					{
						yield return InvoiceLineItem.MakeNoteLine( FortyProportionalUnders );
						yield return InvoiceLineItem.MakeSectionTotalsLine( _subTotalHeading, _xUnitPrice + _xUnitDeposit, _xUnitDisc, _xUnitPriceLessDiscPlusDeposit );
					}
				}
			} // class InvoiceBodySection

			private class SubtotalOfGoods : IInvoiceSection
			{
				internal enum eDisposition { Delivered, Returned };

				private readonly Order _order;
				private readonly PrintInfo _printInfo;
				private readonly eDisposition _disposition;
				/// <summary>
				/// These running totals start at zero and are changed only by Add.
				/// </summary>
				private decimal _gallons = 0.0M;
				private decimal _packs = 0.0M;
				private decimal _splitCaseCharges = 0.0M;

				/// <summary>
				/// Each of these properties picks the sold or the returned figure by disposition.
				/// The dollar properties subtract the deposit so price and deposit print in
				/// separate columns: for example, 120.00 in case dollars with a 12.00 deposit
				/// prints as 108.00 and 12.00.
				/// </summary>
				private decimal Cases { get { return _disposition == eDisposition.Delivered ? _order.XSoldCasesQty : _order.XReturnedCasesQty; } }
				private decimal DolCases { get { return _disposition == eDisposition.Delivered ? _order.XSoldCasesDollars - _order.XSoldCasesDeposit : _order.XReturnedCasesDollars - _order.XReturnedCasesDeposit; } }
				private decimal DepCases { get { return _disposition == eDisposition.Delivered ? _order.XSoldCasesDeposit : _order.XReturnedCasesDeposit; } }
				private decimal Kegs { get { return _disposition == eDisposition.Delivered ? _order.XSoldKegsQty : _order.XReturnedKegsQty; } }
				private decimal DolKegs { get { return _disposition == eDisposition.Delivered ? _order.XSoldKegsDollars - _order.XSoldKegsDeposit : _order.XReturnedKegsDollars - _order.XReturnedKegsDeposit; } }
				private decimal DepKegs { get { return _disposition == eDisposition.Delivered ? _order.XSoldKegsDeposit : _order.XReturnedKegsDeposit; } }
				private decimal Other { get { return _disposition == eDisposition.Delivered ? _order.XSoldOtherQty : _order.XReturnedOtherQty; } }
				private decimal DolOther { get { return _disposition == eDisposition.Delivered ? _order.XSoldOtherDollars - _order.XSoldOtherDeposit : _order.XReturnedOtherDollars - _order.XReturnedOtherDeposit; } }
				private decimal DepOther { get { return _disposition == eDisposition.Delivered ? _order.XSoldOtherDeposit : _order.XReturnedOtherDeposit; } }

				internal SubtotalOfGoods( Order order, PrintInfo printInfo, eDisposition disposition )
				{
					_order = order;
					_printInfo = printInfo;
					_disposition = disposition;
				}

				private int GetPacksOnThisLine( OrderLine orderLine )
				{
					if( orderLine.IsDiscountOnlyLine )
						return 0;
					// Decimal.ToInt32 truncates toward zero, so 2.5 cases at 24 packs per case
					// counts as 2 × 24 = 48 packs.
					return Decimal.ToInt32( _printInfo.GetCaseQty( orderLine.ItemNid, orderLine.QtyShipped ).Decimal ) * _printInfo.GetItemPacksPerCase( orderLine.ItemNid );
				}

				public void Add( OrderLine orderLine )
				{
					// Returned lines subtract from the totals, so gallons and packs go negative,
					// and they add no split case charges.
					if( _disposition == eDisposition.Returned )
					{
						// Discount-only lines and lines used on a service ticket contribute no
						// gallons.
						if( !orderLine.IsDiscountOnlyLine && !orderLine.IsUsedOnServiceTicket )
							_gallons -= (decimal)orderLine.QtyShipped * _printInfo.GetGallonsPerCase( orderLine.ItemNid );
						_packs -= GetPacksOnThisLine( orderLine );
						return;
					}
					if( !orderLine.IsDiscountOnlyLine && !orderLine.IsUsedOnServiceTicket )
						_gallons += (decimal)orderLine.QtyShipped * _printInfo.GetGallonsPerCase( orderLine.ItemNid );
					_packs += GetPacksOnThisLine( orderLine );
					_splitCaseCharges += (decimal)orderLine.QtyShipped * orderLine.UnitSplitCaseCharge;
				}

				public void Print( PrintReport report )
				{
					// The section is skipped when all three running totals are zero, even if the
					// order's case, keg or other totals are not.
					if( _gallons == 0.0M && _packs == 0.0M && _splitCaseCharges == 0.0M )
						return;

					string dolCases = string.Format( "{0,11:#####0.00}", DolCases );
					string depCases = string.Format( "{0,11:#####0.00}", DepCases );
					string dolKegs = string.Format( "{0,11:#####0.00}", DolKegs );
					string depKegs = string.Format( "{0,11:#####0.00}", DepKegs );
					string dolOther = string.Format( "{0,11:#####0.00}", DolOther );
					string depOther = string.Format( "{0,11:#####0.00}", DepOther );
					string gallons = string.Format( "{0,9:#0.00}", _gallons );
					string splitCaseCharges = string.Format( "{0,11:#####0.00}", _splitCaseCharges );

					PrintReport.SectionLines headings = report.AddSection( new string[] { "L1", "R37", "L38" } );
					headings.Add( new string[0] );
					headings.Add( new string[] { _disposition.ToString().ToUpper(), "PRICE", "DEPOSIT" } );
					headings.Add( new string[0] );

					PrintReport.SectionLines lines = report.AddSection( new string[] { "L1", "R24", "R37", "L38", "R69", "R80" } );
					lines.PreventCollisionBetween( 0, 1 );
					lines.PreventCollisionBetween( 1, 2 );
					lines.PreventCollisionBetween( 4, 5 );
					// The plural is used only above one, so zero packs prints as "(0 pack)".
					string packs = string.Format( " (" + _packs + " pack{0})", _packs > 1.0M ? "s" : "" );
					lines.Add( new string[] { "Cases", Cases + packs, dolCases, depCases, "Total split case charges", splitCaseCharges } );
					lines.Add( new string[] { "Kegs", Kegs.ToString(), dolKegs, depKegs, "Total gallons", gallons } );
					// The Misc row appears only when its quantity, dollars or deposit is nonzero.
					if( Other != 0.0M || DolOther != 0.0M || DepOther != 0.0M )
						lines.Add( new string[] { "Misc", Other.ToString(), dolOther, depOther, "", "" } );
					// Three empty rows end the section.
					lines.Add( new string[0] );
					lines.Add( new string[0] );
					lines.Add( new string[0] );
				}
			}
		}
	}
}
