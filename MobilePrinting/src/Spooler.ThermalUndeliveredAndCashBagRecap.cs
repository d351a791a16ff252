using System;
using System.Linq;
using MobileDatabase;
using MobileDatabase.Download;
using sollevik.PricingLogic;
using sollevik.VendLib;


namespace MobilePrinting
{
	/// <summary>
	/// Sends jobs to the printer in the correct sequence, according to their priority.
	/// </summary>
	static public partial class Spooler
	{

		//////////////////////////////////////////////////////////////////////////////////////////////////////////////////
		#region "undelivered recap"

		/// <summary>
		/// Lists undelivered orders in the downloaded deliveries
		/// </summary>
		private class ThermalUndelivered
		{
			const string ReportName = "UNDELIVERED RECAP";

			//////////////////////////////////////////////////////////////////////
			public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi)
			{
				PrintReport printReport = new PrintReport(PrintReportType.Undelivered);
				PrintReport.SectionLines headerLines = printReport.AddSection("L1", "R79");

				//Get current date and time
				string currentDay = System.DateTime.Now.ToString("ddd M/d/yy");

				string currentTime = System.DateTime.Now.ToString("h:mm tt");

				//Add report header
				headerLines.Add("UNDELIVERED RECAP FOR " + pi.CurrentEmployeeRecName.ToUpper().Trim() + ", HANDHELD " + mobileCache.MobileDownload.HandheldRecord.RecKey, currentDay);
				headerLines.Add(string.Empty, currentTime);
				headerLines.Add(EightyProportionalUnders);

				decimal totalAmountCharged = 0;
				int numOrdersToDeliver = 0;
				int totalQtyToDeliver = 0;

				//And also for push off or void message at end
				bool hasPushOrVoid = false;

				//Look for order equipment nid other than zero
				bool isVendOrderFlag;

				//Get customer sequences in one call so we don't do them individually
				sollevik.ShortDate firstDeliveryDate = sollevik.ShortDate.Today;

				// An empty delivery list keeps today as the sequence date, so GetCustomerSequences
				// is still called and the report prints only its header and a zero summary.
				if (mobileCache.DownloadedDeliveries.Any())
				{
					sollevik.ShortDate firstDatePossible = mobileCache.DownloadedDeliveries.Select(x => x.ShippedDate).OrderBy(x => x).FirstOrDefault();
					// The sequence date only moves forward: a delivery shipped earlier than today
					// never pulls it back, so sequences are asked for today or the earliest later
					// ship date.
					if (firstDatePossible > firstDeliveryDate)
						firstDeliveryDate = firstDatePossible;
				}

				var customerSequences = mobileCache.MobileDownload.GetCustomerSequences(firstDeliveryDate);

				//Print report section header.
				{
					foreach (var group in mobileCache.DownloadedDeliveries.GroupBy(y => y.ToCusNid))
					{
						foreach (var item in group)
						{
							// The ContainsKey guard stops Add from throwing when a group holds
							// several orders for the same customer; only the first one inserts the
							// 9999 placeholder.
							if (!customerSequences.ContainsKey(item.ToCusNid))
							{
								customerSequences.Add(item.ToCusNid, 9999);
							}
						}

						//Translate mobile order blobs (MobileDownload.OrderBlob objects) into mobile orders (MobileDatabase.PrimaryOrderBlob).
						//PrimaryOrderBlob inherits from Order.

						//Read back mobile order file.

						var orders = group.Select(orderBlobFromDownload =>
						{
							MobileDatabase.eOrderLocation eOrderLocation;
							// Each order is reloaded from the handheld's own copy so its
							// delivered, voided and push-off state is current; the location it
							// came from decides below whether it is listed at all.
							MobileDatabase.OrderBlob orderBlob = mobileCache.GetMobileOrderBlob(orderBlobFromDownload.OrderNumber, out eOrderLocation);   //locates and loads scanned orders
							Order order = MobileDatabase.Upload.MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, orderBlob.Blob);
							return new { Order = order, Location = eOrderLocation };
						}).ToArray();

						// When the one-stop option is on, the customer's orders are priced
						// together before totals are read, so TotalChargedOrCredited reflects the
						// combined stop. Delivered orders are not recomputed and keep their
						// recorded totals.
						if (mobileCache.MobileDownload.HandheldRecord.UseDeliverStopForMultiInvoiceCustomers)
						{
							var pricingOrder = orders.Select(x => x.Order).ToArray();
							TriggerQtys.OneStopTriggers.SetOneStopOrders(mobileCache, pricingOrder);
							foreach (var pricingOrder2 in pricingOrder)
							{
								if (!pricingOrder2.IsDelivered)
									pricingOrder2.Recompute();
							}
						}

						// Orders within one customer group are printed in stop order; a customer
						// missing from the downloaded sequences was given 9999 above, so it sorts
						// after every customer that has a real sequence.
						foreach (var info in orders.OrderBy(info => customerSequences[info.Order.ToCusNid]))
						{
							Order order = info.Order;
							MobileDatabase.eOrderLocation eOrderLocation = info.Location;

							// Scanned orders are always listed. Processed orders are listed only
							// if they were pushed off, voided or not yet delivered.
							if ((eOrderLocation == MobileDatabase.eOrderLocation.Scanned)
								|| ((eOrderLocation == MobileDatabase.eOrderLocation.Processed) &&
									((order.PushOffDate != DateTime.MinValue) || order.IsVoided || !order.IsDelivered))) //Order is unscanned, or haulaway/push/void
							{
								// Any nonzero equipment nid marks a vend order, which prints as a
								// machine line instead of an order number.
								isVendOrderFlag = (order.ToEquipNid == 0) ? false : true;   //True if order is for vend machine.

								string statusStr = "Expected: " + order.ShippedDate.ToString("ddd M/d/yy");

								bool hideOrderFromDeliver = false;

								if (isVendOrderFlag)
								{
									//Vend orders cannot be void or pushed off,
									//We will not show these in the undelivered report
									hideOrderFromDeliver = order.IsVoided || order.PushOffDate != DateTime.MinValue;
								}
								else
								{
									if (order.IsVoided)
									{
										statusStr = "DELIVERY VOIDED";
										hideOrderFromDeliver = true;
										// Only non-vend voids and push-offs set this flag, so the
										// closing note about excluded orders appears only when
										// such an order was printed.
										hasPushOrVoid = true;
									}
									else if (order.PushOffDate != DateTime.MinValue)
									{
										statusStr = "PUSHED TO " + order.PushOffDate.ToString("ddd M/d/yy");
										hideOrderFromDeliver = true;
										hasPushOrVoid = true;
									}
								}

								if (!hideOrderFromDeliver)
									numOrdersToDeliver++;       //this vars used for reports summary section

								//Determine total qty of primary packs.
								int nPrimaryPacks = 0;
								foreach (var orderOrderLine in order.OrderLines)
								{
									// Lines with nothing shipped, discount-only lines and lines
									// used on a service ticket add no packs. Example: 3 shipped of
									// an item whose pack count rounds to 12 adds 36.
									if ((orderOrderLine.QtyShipped > 0) && (!orderOrderLine.IsDiscountOnlyLine)
										&& (!orderOrderLine.IsUsedOnServiceTicket))
									{
										nPrimaryPacks = nPrimaryPacks + (int)((decimal)(orderOrderLine.QtyShipped) * (sollevik.Numbers.Round0(mobileCache.GetItemInfo(orderOrderLine.ItemNid).NbrPrimaryPacks)));
										//Calculate number of primary packs in this ordered category.
									}
								}

								// Hidden orders still print their detail and their own Qty, but
								// their packs and charges stay out of the summary totals.
								if (!hideOrderFromDeliver)
								{
									totalQtyToDeliver = totalQtyToDeliver + nPrimaryPacks;      //this vars used for reports summary section
									totalAmountCharged += order.TotalChargedOrCredited;
								}

								//Print next few lines of orders.
								{
									//Print blank line to add some space between lines.

									PrintReport.SectionLines orderLines = printReport.AddSection("L1", "R79");
									orderLines.Add();

									if (!isVendOrderFlag)
									{
										//print order #, qty of primary packs, status
										//print customer info.
										//print order date, charges

										orderLines.Add("Order # " + order.OrderNumber + "   " + order.TotalChargedOrCredited.ToString("C") + "   Qty: " + nPrimaryPacks.ToString(), statusStr);

										//Shows the payment term name
										orderLines.Add("Payment terms: " + order.PaymentTermsRecName);
									}
									else
									{
										//Print vend order info.
										//print order #, qty of primary packs, status
										//print customer info.
										orderLines.Add("Vending machine " + mobileCache.GetEquipRecName(order.ToEquipNid) + "   (# " + mobileCache.GetEquipRecKey(order.ToEquipNid) + ")   Qty: " + nPrimaryPacks.ToString(), statusStr); //For vend machines, instead of order #, display vend machine recname and key.
									}
								}

								//Print part of invoice detail
								{
									PrintReport.SectionLines customerLines = printReport.AddSection("L1", "R45", "L47");

									//print cus name and label name
									string labelNameStr = mobileCache.GetCusLabelName(order.ToCusNid);
									var businessHoursStr = mobileCache.GetCusBusinessHours(order.ToCusNid);
									// Blank text and the stored "Hours not on file" text both
									// print as "Not on file", so the column reads the same either
									// way.
									var hoursStr = string.IsNullOrEmpty(businessHoursStr) || businessHoursStr.Trim() == "" || businessHoursStr == "Hours not on file" ? "Not on file" : businessHoursStr;

									//Print cus number and contact
									string customerNumberStr = "Customer # " + mobileCache.GetCusRecKey(order.ToCusNid);
									var contactNameStr = "Not on file";
									string phone1Str = "";
									string phone2Str = "";

									// Only the first contact record is printed; blank name or
									// phone fields keep the defaults set above.
									if (mobileCache.GetUpdatableContactRecords(order.ToCusNid).Length > 0)
									{
										var firstContact = mobileCache.GetUpdatableContactRecords(order.ToCusNid)[0];
										if (!(string.IsNullOrEmpty(firstContact.ContactName) || firstContact.ContactName.Trim() == "") )
											contactNameStr = firstContact.ContactName;

										if (!(string.IsNullOrEmpty(firstContact.PhoneNumber) || firstContact.PhoneNumber.Trim() == ""))
											phone1Str = firstContact.PhoneNumber;

										if (!(string.IsNullOrEmpty(firstContact.PhoneNumber2) || firstContact.PhoneNumber2.Trim() == ""))
											phone2Str = firstContact.PhoneNumber2;
									}


									//portion of customer info:
									//address, hours, and phone info
									string shipAddress = mobileCache.GetCusShipAdr2(order.ToCusNid).Replace("\n", "").Trim();
									// Line breaks are removed so each address part fits on a
									// single printed row.
									string cityStateZipStr = (mobileCache.GetCusShipCity(order.ToCusNid) + ", " + mobileCache.GetCusShipState(order.ToCusNid) + "  " + mobileCache.GetCusShipZip(order.ToCusNid)).Replace("\n", "").Trim();

									//print spacer
									customerLines.Add();

									customerLines.Add(labelNameStr, "Hours: ", hoursStr);
									customerLines.Add(customerNumberStr, "Contact: ", contactNameStr);
									customerLines.Add(shipAddress, string.Empty, phone1Str);
									customerLines.Add(cityStateZipStr, string.Empty, phone2Str);
								}

								//If there are messages to deliver or invoice messages, print them.
								var dloaded = mobileCache.MobileDownload.Customer(order.ToCusNid).CusDeliveryInstruction;
								var invNote = order.InvoiceNote;

								bool dloadedIsEmpty = string.IsNullOrEmpty(dloaded) || dloaded.Trim() == "";
								bool invNoteIsEmpty = string.IsNullOrEmpty(invNote) || invNote.Trim() == "";

								// With no notes, the closing rule goes straight under the order.
								// Otherwise the notes print indented, each preceded by a blank
								// line, and the rule comes after them.
								if (dloadedIsEmpty && invNoteIsEmpty)
								{
									//No messages to print.
									PrintReport.SectionLines ruleLines = printReport.AddSection("L1");
									ruleLines.Add(EightyProportionalUnders);
								}
								else
								{
									//There are messages to print.
									PrintReport.SectionLines noteLines = printReport.AddSection("L5");

									if (!dloadedIsEmpty)
									{
										noteLines.Add(); //Print the next bit on a separate line.
										// Notes are wrapped at 60 characters so they fit inside
										// the indented column.
										var msgInstr = Spooler.GetSplitLines(60, dloaded.Trim()); //60 chars per line.

										foreach (var aLine in msgInstr)
										{
											noteLines.Add(aLine);
										}
									}

									if (!invNoteIsEmpty)
									{
										noteLines.Add(); //Print the next bit on a separate line.
										var msgInstr = Spooler.GetSplitLines(60, invNote.Trim());//60 chars per line.

										foreach (var aLine in msgInstr)
										{
											noteLines.Add(aLine);
										}
									}

									PrintReport.SectionLines ruleLines = printReport.AddSection("L1");
									ruleLines.Add(EightyProportionalUnders);
								}
							}
						}
					} //current order loop.
				}

				//Print summary information.
				{
					//Add final line.
					PrintReport.SectionLines summaryLines = printReport.AddSection("L1");
					summaryLines.Add();

					// These totals count only orders that were not hidden.
					summaryLines.Add("TO DELIVER: " + numOrdersToDeliver.ToString() + "     TOTAL AMOUNT: " + totalAmountCharged.ToString("C") + "     TOTAL QTY: " + totalQtyToDeliver.ToString());

					//for push off or void message at end			
					if (hasPushOrVoid)
					{	
						summaryLines.Add();
						summaryLines.Add("*** Summary does not include voids or push-offs ***");
					}
					
					summaryLines.Add(EightyProportionalUnders);
				}
				return new PrintRequest(pi, printReport, ReportName);
			}
		}

		#endregion

		//////////////////////////////////////////////////////////////////////////////////////////////////////////////////
		#region "vend cash bag recap"

		/// <summary>
		/// Print a listing of all the vending cash bags generated during the current day's vending
		/// </summary>
		private class ThermalCashBagRecap
		{
			const string ReportName = "Vending cash bag recap";

			//////////////////////////
			public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi, VendTicket[] tickets)
			{
				PrintReport printReport = new PrintReport(PrintReportType.VendServiceRecap);
				//Print report section header.
				{
					PrintReport.SectionLines titleLines = printReport.AddSection("L1");
					titleLines.Add(string.Format("Vending cash bag recap for {0}", DateTime.Now.ToString("MM/dd/yyy")));
					titleLines.Add(EightyProportionalUnders);
				}

				PrintReport.SectionLines headerLines = printReport.AddSection("L1");
				headerLines.Add();

				// Tickets without a bag number are skipped, so a customer whose tickets all lack
				// one is not listed at all.
				var customerGroups = from y in tickets
									 where !string.IsNullOrEmpty(y.BagNumber)
									 group y by y.CusNid into x
									 select x;

				foreach (var customerGroup in customerGroups)
				{
					headerLines.Add("Customer: " + mobileCache.GetCusRecName(customerGroup.Key) + " (" + mobileCache.GetCusRecKey(customerGroup.Key) + ")");
					foreach (var tkt in customerGroup)
					{
						var equip = mobileCache.MobileDownload.EquipmentRecord(tkt.EquipNid);
						headerLines.Add("          Bag number: " + tkt.BagNumber + "     Equipment: " + equip.RecName );
					}
					headerLines.Add();
				}

				// The query is deferred, so Count runs the grouping again. With no bags the
				// summary and bag total are left off entirely.
				if (customerGroups.Count() >= 1)
				{
					PrintReport.SectionLines summaryLines = printReport.AddSection("R80");
					summaryLines.Add(EightyProportionalUnders);
					// Every ticket with a bag number counts as one bag, so the same number
					// repeated on two tickets counts twice.
					summaryLines.Add("Total bags: " + tickets.Where(x => !string.IsNullOrEmpty(x.BagNumber)).Count());
				}
				return new PrintRequest(pi, printReport, ReportName);
			}

		}

		#endregion
	}
}
