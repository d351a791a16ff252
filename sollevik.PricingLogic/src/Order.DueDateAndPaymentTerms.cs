/*
 * Keeps an order's linked records (the distributor, the payment terms, the terms saved before an
 * automatic COD switch, and the Emp lookups for each handling step) as paired numeric ids and text
 * keys, kept in step through _databaseCache lookups. Each change raises notifications for the id,
 * key and name together. A change of payment terms copies the discount days, discount percent,
 * charge flag and EFT flag from the cached terms, then marks the due date for lazy recomputation
 * from the terms and the sales history date. GetReceivableInfo combines these values with the
 * invoice total to report a charge, a credit, a zero invoice or a voided order. Reconciliation and
 * Dr/Cr key values are exposed as well.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace sollevik.PricingLogic
{
	public partial class Order : INotifyPropertyChanged, IDrCrOrder
	{
		// ---------------------------------------------------------------
		#region Complex Properties

		public int ToDistributorNid
		{
			get { return f.ToDistributorNid; }
			set
			{
				// Work happens only on a real change, so assigning the same id again raises no
				// notifications and skips the recomputation in NotifyToDistributorNidChanged.
				if ( value != f.ToDistributorNid )
				{
					f.ToDistributorNid = value;
					// The id is written before GetCusRecKey fills the paired key, so both halves
					// hold the new record by the time the notifications below fire.
					toDistributorRecKey = _databaseCache.GetCusRecKey( value );
					this.NotifyToDistributorNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		private void NotifyToDistributorNidChanged()
		{
			// All three views of the distributor are announced because the id, key and name change
			// together. AccumulateComputedFields runs last, after f.ToDistributorNid already holds
			// the new id.
			NotifyPropertyChanged( "ToDistributorNid" );
			NotifyPropertyChanged( "ToDistributorRecKey" );
			NotifyPropertyChanged( "ToDistributorRecName" );
			this.AccumulateComputedFields();
		}
		// ---------------------------------------------------------------

		public string ToDistributorRecKey
		{
			get { return toDistributorRecKey; }
			set
			{
				if ( value != toDistributorRecKey )
				{
					toDistributorRecKey = value;
					// This is the reverse lookup from key to id. The typed key is kept even when
					// GetCusRecNid yields 0, which is what lets ToDistributorRecName report that
					// key as not on file.
					f.ToDistributorNid = _databaseCache.GetCusRecNid( toDistributorRecKey );
					this.NotifyToDistributorNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string ToDistributorRecName
		{
			get
			{
				// An id of 0 means no matching record. A leftover key such as 123 produces "#123:
				// NOT ON FILE", and no key gives an empty string, so the cache is asked only for
				// the names of nonzero ids.
				if ( f.ToDistributorNid == 0 )
				{
					if ( !string.IsNullOrEmpty( toDistributorRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", toDistributorRecKey );
					else
						return "";
				}

				return _databaseCache.GetCusRecName( f.ToDistributorNid );
			}
		}
		// ---------------------------------------------------------------
		#region DueDate

		private void InvalidateDueDateAndReceivableDescription()
		{
			// Clearing the flag is what makes the next DueDate read call ComputeDueDate. DueDate
			// is not read here, so the recomputation waits until a listener reads it after these
			// notifications.
			this.IsDueDateComputed = false;
			NotifyPropertyChanged( "DueDate" );
			NotifyPropertyChanged( "ReceivableDescription" );
		}
		// ---------------------------------------------------------------

		private ShortDate? ComputeDueDate()
		{
			// The due date comes from the current payment terms applied to the sales history date,
			// so PaymentTermsNid must already hold the new terms when this runs.
			ShortDate newDueDate = _databaseCache.GetDueDate( this.PaymentTermsNid, (ShortDate)this.SalesHistoryDate );

			// A due date that lands on the sales date itself (time of day dropped) is returned as
			// null. For example, a sale on the 5th whose terms give the 5th yields null, while
			// terms giving the 20th return the 20th.
			if ( (DateTime)newDueDate != this.SalesHistoryDate.Date )
			{
				return newDueDate;
			}
			else
			{
				return null;
			}
		}
		// ---------------------------------------------------------------

		/// <summary>
		/// Computed if null.
		/// </summary>
		public ShortDate? DueDate
		{
			get
			{
				// This is a lazy cache. The first read after
				// InvalidateDueDateAndReceivableDescription recomputes and overwrites f.DueDate,
				// including any value assigned earlier, and later reads return the stored value
				// until the flag is cleared again.
				if ( this.IsDueDateComputed == false )
				{
					// Computed DueDate is requeted.

					// Compute / Cache it.
					f.DueDate = this.ComputeDueDate();

					this.IsDueDateComputed = true;
				}

				return f.DueDate;
			}
			set
			{
				// Null and ShortDate.MinValue compare as the same value here, so replacing one
				// with the other counts as no change and raises no notification.
				if ( (value ?? ShortDate.MinValue) != (f.DueDate ?? ShortDate.MinValue) )
				{
					f.DueDate = value;
					this.IsDueDateComputed = true;	// The assigned value should be used.

					// ReceivableDescription is announced as well because it is built from
					// GetReceivableInfo, which carries DueDate.
					NotifyPropertyChanged( "DueDate" );
					NotifyPropertyChanged( "ReceivableDescription" );
				}
			}
		}
		// ---------------------------------------------------------------
		#endregion

		// ---------------------------------------------------------------
		public string ReceivableDescription
		{
			// The whole receivable summary is rebuilt on every read. Nothing is cached here beyond
			// what DueDate itself caches.
			get { return this.GetReceivableInfo().Description; }
		}
		// ---------------------------------------------------------------

		public bool DoNotOptimizePalletsWithLayerRounding
		{
			get { return f.DoNotOptimizePallets; }
			set
			{
				// Only a change of the flag acts. Turning it on for a new order takes each line's
				// layer-rounding adjustment out of its quantity; turning it off, or changing it on
				// an existing order, leaves quantities alone. No property-change notification is
				// raised for this flag.
				if ( value != f.DoNotOptimizePallets )
				{
					f.DoNotOptimizePallets = value;

					if ( ( value == true ) && ( this.IsNewOrder == true ) )
					{
						foreach ( OrderLine orderLine in this.orderLines )
						{
							// For example, a line at 12 with an adjustment of 2 drops to 10.
							// Turning the flag back off does not add the 2 back.
							orderLine.QtyOrderedAndShipped -= orderLine.QtyLayerRoundingAdjustment;
						}
					}
				}
			}
		}
		// ---------------------------------------------------------------

		public bool IsForPlanogramReset
		{
			get { return f.IsForPlanogramReset; }
			// This is a plain pass-through with no change check and no notification.
			set { f.IsForPlanogramReset = value; }
		}
		// ---------------------------------------------------------------


		public ReceivableInfo GetReceivableInfo()
		{
			// A voided order returns at once. The result carries only IsVoided, with no totals,
			// dates or terms.
			if ( f.IsVoided == true )
			{
				return new ReceivableInfo()
				{
					IsVoided = true,
				};
			}
			else
			{

				// Get Total Credit Amount.
				Money2 invoiceTotal;

				// The total is chosen in this order: a non-charge order with a FromDistributorNid
				// above 0 counts as zero; otherwise a stored LegacyBalance wins when present;
				// otherwise c.InvoiceTotal is used. A non-charge distributor order therefore
				// always takes the zero-total path below.
				if ( ( f.IsCharge == false ) && ( f.FromDistributorNid > 0 ) )
				{
					invoiceTotal = Money2.Zero;
				}
				else if ( f.LegacyBalance != null )
				{
					invoiceTotal = f.LegacyBalance.Value;
				}
				else
				{
					invoiceTotal = c.InvoiceTotal;
				}

				Money2 totalReceivable;

				Money2 totalReceivableRemaining;




				// A positive total is a charge, and the amount remaining is that total less
				// f.TotalPaidOff. For example, 100.00 charged with 40.00 paid off leaves 60.00.
				if ( invoiceTotal > 0 )
				{
					totalReceivable = invoiceTotal;

					totalReceivableRemaining = totalReceivable - f.TotalPaidOff;
				}
				else if ( invoiceTotal == 0 )
				{
					// A zero total returns at once. IsZeroInvoice is true only when every line has
					// a unit price of 0, which also holds when there are no lines, so a zero total
					// on an order with any priced line reports false.
					bool isZeroInvoice = this.orderLines.All( x => x.UnitPrice == 0 );

					return new ReceivableInfo()
					{
						IsZeroInvoice = isZeroInvoice,
					};
				}
				else
				{
					// A negative total is a credit, reported as a positive amount. For example, a
					// total of -25.00 with 10.00 of credit used gives TotalCredited 25.00 and
					// TotalCreditRemaining 15.00.
					Money2 invoiceTotalCredited = -invoiceTotal;

					Money2 invoiceCreditRemaining = invoiceTotalCredited - f.TotalCreditUsed;

					return new ReceivableInfo()
					{
						TotalCredited = invoiceTotalCredited,
						TotalCreditRemaining = invoiceCreditRemaining,
					};
				}


				// Only the charge path reaches this point. The early-pay date stays null and the
				// discount stays zero unless the terms carry discount days.
				ShortDate? earlyPayByDate = null;
				Money2 earlyPayDiscountAmtPossible = Money2.Zero;

				// Prompt spelled out terms.
				if ( f.TermDiscountDays > 0 )
				{
					// f.TermDiscountDays was copied from the terms in
					// NotifyPaymentTermsNidChanged, so these early-pay values follow whatever
					// terms were last set.
					earlyPayByDate = (ShortDate)c.EarlyPayByDate;
					earlyPayDiscountAmtPossible = c.EarlyPayDiscountAmtPossible;
				}


				// Reading this.DueDate here can trigger the lazy recomputation, so building the
				// summary may write f.DueDate as a side effect.
				return new ReceivableInfo()
				{
					TotalCredited = Money2.Zero,
					TotalCreditRemaining = Money2.Zero,
					IsEft = this.IsEft,
					IsCharge = this.IsCharge,
					PaymentTermsNid = this.PaymentTermsNid,
					DueDate = this.DueDate,
					TotalCharged = totalReceivable,
					TotalReceivableRemaining = totalReceivableRemaining,
					EarlyPayByDate = earlyPayByDate,
					EarlyPayDiscountAmtPossible = earlyPayDiscountAmtPossible,
					TermDiscountPct = this.TermDiscountPct,
					SalesHistoryDate = (ShortDate)this.SalesHistoryDate,
				};
			}
		}
		// ---------------------------------------------------------------

		#region AutoCOD PaymentTerms Switching

		[SuppressMessage( "Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops" )]
		private void SwitchAutoCODPaymentTerms(
			int CODPaymentTermsNid,
			bool bApplyCODTermsToOrder )
		{
			// Applying saves the current terms before overwriting them, so the order of the two
			// lines matters, and applying twice in a row records the COD terms themselves as the
			// prior terms. Reverting restores the saved terms, or 0 when none were saved, and only
			// then clears the saved value.
			if ( bApplyCODTermsToOrder == true )
			{
				this.AutoCODPriorPaymentTermsNid = this.PaymentTermsNid;
				// When the id actually differs, this assignment runs the full PaymentTermsNid
				// change path: partitions are invalidated, the discount and flag fields are copied
				// again and the due date is invalidated.
				this.PaymentTermsNid = CODPaymentTermsNid;
			}
			else
			{
				this.PaymentTermsNid = this.AutoCODPriorPaymentTermsNid ?? 0;
				this.AutoCODPriorPaymentTermsNid = null;
			}

			// Both directions mark the terms as special. Reverting does not clear this flag.
			this.IsSpecialPaymentTerms = true;
		}
		// ---------------------------------------------------------------

		public bool AllowAutoCODTermsSwitch
		{
			get
			{
				// A switch is allowed only on an order that is not voided and that either has no
				// delivered date yet (DateTime.MinValue) or is a new order with IsOffTruck set.
				return ( ( this.IsVoided == false ) &&
						 ( ( this.DeliveredDate == DateTime.MinValue ) ||
						   ( ( this.IsNewOrder == true ) && ( this.IsOffTruck == true ) ) ) );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyAutoCODPriorPaymentTermsNidChanged()
		{
			// The prior-terms id, key and name are announced together. Unlike the current-terms
			// path, nothing dependent is recopied and the due date is not invalidated.
			NotifyPropertyChanged( "AutoCODPriorPaymentTermsNid" );
			NotifyPropertyChanged( "AutoCODPriorPaymentTermsRecKey" );
			NotifyPropertyChanged( "AutoCODPriorPaymentTermsRecName" );
		}
		// ---------------------------------------------------------------

		public int? AutoCODPriorPaymentTermsNid
		{
			get { return f.AutoCODPriorPaymentTermsNid; }
			set
			{
				// Unlike the other id setters, this one has no change check, so every assignment
				// looks up the key again and raises all three notifications. A null id is looked
				// up as 0.
				f.AutoCODPriorPaymentTermsNid = value;
				this.autoCODPriorPaymentTermsRecKey = _databaseCache.GetPaymentTermsRecKey( value ?? 0 );
				this.NotifyAutoCODPriorPaymentTermsNidChanged();
			}
		}
		// ---------------------------------------------------------------

		public string AutoCODPriorPaymentTermsRecKey
		{
			get { return autoCODPriorPaymentTermsRecKey; }
			set
			{
				// Only a different key acts. The id then takes whatever number
				// GetPaymentTermsRecNid returns for the key, and the name getter treats 0 as
				// unmatched.
				if ( value != autoCODPriorPaymentTermsRecKey )
				{
					autoCODPriorPaymentTermsRecKey = value;
					f.AutoCODPriorPaymentTermsNid = _databaseCache.GetPaymentTermsRecNid( autoCODPriorPaymentTermsRecKey );
					this.NotifyAutoCODPriorPaymentTermsNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string AutoCODPriorPaymentTermsRecName
		{
			get
			{
				// Both null and 0 mean that no prior terms are recorded. The short-circuit keeps
				// .Value from being read on null, and the cache is asked for a name only for a
				// real id.
				if ( ( f.AutoCODPriorPaymentTermsNid == null ) ||
					 ( this.AutoCODPriorPaymentTermsNid.Value == 0 ) )
				{
					if ( !string.IsNullOrEmpty( autoCODPriorPaymentTermsRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", autoCODPriorPaymentTermsRecKey );
					else
						return "";
				}

				return _databaseCache.GetPaymentTermsRecName( f.AutoCODPriorPaymentTermsNid.Value );
			}
		}
		// ---------------------------------------------------------------
		#endregion AutoCOD PaymentTerms Switching


		// ---------------------------------------------------------------
		#region PaymentTerms

		private void NotifyPaymentTermsNidChanged()
		{
			// The terms id, key and name are announced before the dependent fields are refreshed
			// below.
			NotifyPropertyChanged( "PaymentTermsNid" );
			NotifyPropertyChanged( "PaymentTermsRecKey" );
			NotifyPropertyChanged( "PaymentTermsRecName" );

			// Cache the other audit fields which depend on PaymentTermsNid, or default them, in case it got unset.
			if ( this.PaymentTermsNid != 0 )
			{
				// Each value is assigned through its property rather than written straight into
				// storage. When the id is 0, zeros and false replace whatever the previous terms
				// had set, so no discount or charge flag outlives its terms.
				var paymentTerms = _databaseCache.GetPaymentTermsInfo( this.PaymentTermsNid );

				this.TermDiscountDays = paymentTerms.TermDiscountDays;
				this.TermDiscountPct = paymentTerms.TermDiscountPct;

				this.IsCharge = paymentTerms.IsCharge;
				this.IsEft = paymentTerms.IsEFT;
			}
			else
			{
				this.TermDiscountDays = 0;
				this.TermDiscountPct = 0;

				this.IsCharge = false;
				this.IsEft = false;
			}

			// DueDate needs to know this value to compute, so it needs to be recomputed.
			this.InvalidateDueDateAndReceivableDescription();
		}
		// ---------------------------------------------------------------

		public int PaymentTermsNid
		{
			get { return f.PaymentTermsNid; }
			set
			{
				if ( value != f.PaymentTermsNid )
				{
					// InvalidatePartitions runs before the new id is written, while
					// f.PaymentTermsNid still holds the old terms.
					this.InvalidatePartitions();

					f.PaymentTermsNid = value;
					// The key is refreshed before NotifyPaymentTermsNidChanged, so the key and
					// name that are announced already match the new id.
					paymentTermsRecKey = _databaseCache.GetPaymentTermsRecKey( value );
					this.NotifyPaymentTermsNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PaymentTermsRecKey
		{
			get { return paymentTermsRecKey; }
			set
			{
				if ( value != paymentTermsRecKey )
				{
					// The key path keeps the same order as the id path: partitions are invalidated
					// first, then key and id are updated, then the dependent fields are refreshed
					// and the due date is invalidated.
					this.InvalidatePartitions();

					paymentTermsRecKey = value;
					// The id comes from the key lookup. When the key has no record and the lookup
					// gives 0, PaymentTermsRecName reports the key as not on file and the terms
					// fields fall back to zero and false.
					f.PaymentTermsNid = _databaseCache.GetPaymentTermsRecNid( paymentTermsRecKey );
					this.NotifyPaymentTermsNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PaymentTermsRecName
		{
			get
			{
				// The name follows the same rule as the other lookups: id 0 with a key gives the
				// NOT ON FILE text, id 0 with no key gives an empty string, and any other id is
				// looked up by name.
				if ( f.PaymentTermsNid == 0 )
				{
					if ( !string.IsNullOrEmpty( paymentTermsRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", paymentTermsRecKey );
					else
						return "";
				}

				return _databaseCache.GetPaymentTermsRecName( f.PaymentTermsNid );
			}
		}
		// ---------------------------------------------------------------
		#endregion PaymentTerms

		// ---------------------------------------------------------------

		private void NotifyAuthenticatedByNidChanged()
		{
			// The three names announced here let a binding on any view of the AuthenticatedBy
			// record refresh after a change made through either the id or the key.
			NotifyPropertyChanged( "AuthenticatedByNid" );
			NotifyPropertyChanged( "AuthenticatedByRecKey" );
			NotifyPropertyChanged( "AuthenticatedByRecName" );
		}
		// ---------------------------------------------------------------

		public int AuthenticatedByNid
		{
			get { return f.AuthenticatedByNid; }
			set
			{
				// This group and every ...By group below repeat one pattern. The id setter fetches
				// the key with GetEmpRecKey, the key setter fetches the id with GetEmpRecNid, each
				// acts only on a real change, and none of them recomputes any totals.
				if ( value != f.AuthenticatedByNid )
				{
					f.AuthenticatedByNid = value;
					authenticatedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyAuthenticatedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string AuthenticatedByRecKey
		{
			get { return authenticatedByRecKey; }
			set
			{
				if ( value != authenticatedByRecKey )
				{
					authenticatedByRecKey = value;
					// A key with no match still stays in authenticatedByRecKey, so
					// AuthenticatedByRecName can show it as not on file while the id is 0.
					f.AuthenticatedByNid = _databaseCache.GetEmpRecNid( authenticatedByRecKey );
					this.NotifyAuthenticatedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string AuthenticatedByRecName
		{
			get
			{
				if ( f.AuthenticatedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( authenticatedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", authenticatedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.AuthenticatedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyVerifyByNidChanged()
		{
			// The method is named NotifyVerifyByNidChanged, but the names it announces are
			// VerifiedBy..., and those announced strings are what bindings listen to.
			NotifyPropertyChanged( "VerifiedByNid" );
			NotifyPropertyChanged( "VerifiedByRecKey" );
			NotifyPropertyChanged( "VerifiedByRecName" );
		}
		// ---------------------------------------------------------------

		public int VerifiedByNid
		{
			get { return f.VerifiedByNid; }
			set
			{
				if ( value != f.VerifiedByNid )
				{
					// The id is written first and its key second, so when the notifications fire,
					// VerifiedByRecName already reads the new id.
					f.VerifiedByNid = value;
					verifiedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyVerifyByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string VerifiedByRecKey
		{
			get { return verifiedByRecKey; }
			set
			{
				if ( value != verifiedByRecKey )
				{
					verifiedByRecKey = value;
					f.VerifiedByNid = _databaseCache.GetEmpRecNid( verifiedByRecKey );
					this.NotifyVerifyByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string VerifiedByRecName
		{
			get
			{
				// The name comes from GetEmpRecName only for a nonzero id. For id 0 the result
				// depends on whether a key was typed.
				if ( f.VerifiedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( verifiedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", verifiedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.VerifiedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyPickListByNidChanged()
		{
			NotifyPropertyChanged( "PickListByNid" );
			NotifyPropertyChanged( "PickListByRecKey" );
			NotifyPropertyChanged( "PickListByRecName" );
		}
		// ---------------------------------------------------------------

		public int PickListByNid
		{
			get { return f.PickListByNid; }
			set
			{
				if ( value != f.PickListByNid )
				{
					// The same id-then-key-then-notify order keeps PickListByNid and
					// PickListByRecKey consistent for anything reading them during the
					// notifications.
					f.PickListByNid = value;
					pickListByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyPickListByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PickListByRecKey
		{
			get { return pickListByRecKey; }
			set
			{
				if ( value != pickListByRecKey )
				{
					pickListByRecKey = value;
					// Setting the key replaces the id with the result of GetEmpRecNid, even when
					// the id was set directly before.
					f.PickListByNid = _databaseCache.GetEmpRecNid( pickListByRecKey );
					this.NotifyPickListByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PickListByRecName
		{
			get
			{
				if ( f.PickListByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( pickListByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", pickListByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.PickListByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyDispatchedByNidChanged()
		{
			NotifyPropertyChanged( "DispatchedByNid" );
			NotifyPropertyChanged( "DispatchedByRecKey" );
			NotifyPropertyChanged( "DispatchedByRecName" );
		}
		// ---------------------------------------------------------------

		public int DispatchedByNid
		{
			get { return f.DispatchedByNid; }
			set
			{
				if ( value != f.DispatchedByNid )
				{
					// The id and key are refreshed as a pair, so assigning either one overwrites
					// the other for the DispatchedBy record.
					f.DispatchedByNid = value;
					dispatchedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyDispatchedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DispatchedByRecKey
		{
			get { return dispatchedByRecKey; }
			set
			{
				if ( value != dispatchedByRecKey )
				{
					dispatchedByRecKey = value;
					f.DispatchedByNid = _databaseCache.GetEmpRecNid( dispatchedByRecKey );
					this.NotifyDispatchedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DispatchedByRecName
		{
			get
			{
				// With id 0 and key 42, this returns "#42: NOT ON FILE"; with id 0 and no key, it
				// returns an empty string.
				if ( f.DispatchedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( dispatchedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", dispatchedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.DispatchedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyPalletizedByNidChanged()
		{
			NotifyPropertyChanged( "PalletizedByNid" );
			NotifyPropertyChanged( "PalletizedByRecKey" );
			NotifyPropertyChanged( "PalletizedByRecName" );
		}
		// ---------------------------------------------------------------

		public int PalletizedByNid
		{
			get { return f.PalletizedByNid; }
			set
			{
				if ( value != f.PalletizedByNid )
				{
					// The PalletizedBy pair follows the shared pattern, and setting the id to 0
					// clears the key to whatever GetEmpRecKey returns for 0.
					f.PalletizedByNid = value;
					palletizedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyPalletizedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PalletizedByRecKey
		{
			get { return palletizedByRecKey; }
			set
			{
				if ( value != palletizedByRecKey )
				{
					palletizedByRecKey = value;
					f.PalletizedByNid = _databaseCache.GetEmpRecNid( palletizedByRecKey );
					this.NotifyPalletizedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string PalletizedByRecName
		{
			get
			{
				if ( f.PalletizedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( palletizedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", palletizedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.PalletizedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyEdiShipNoticeByNidChanged()
		{
			NotifyPropertyChanged( "EdiShipNoticeByNid" );
			NotifyPropertyChanged( "EdiShipNoticeByRecKey" );
			NotifyPropertyChanged( "EdiShipNoticeByRecName" );
		}
		// ---------------------------------------------------------------

		public int EdiShipNoticeByNid
		{
			get { return f.EdiShipNoticeByNid; }
			set
			{
				if ( value != f.EdiShipNoticeByNid )
				{
					// The EdiShipNoticeBy pair is kept through the same Emp lookups as the other
					// handling steps.
					f.EdiShipNoticeByNid = value;
					ediShipNoticeByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyEdiShipNoticeByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiShipNoticeByRecKey
		{
			get { return ediShipNoticeByRecKey; }
			set
			{
				if ( value != ediShipNoticeByRecKey )
				{
					ediShipNoticeByRecKey = value;
					f.EdiShipNoticeByNid = _databaseCache.GetEmpRecNid( ediShipNoticeByRecKey );
					this.NotifyEdiShipNoticeByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiShipNoticeByRecName
		{
			get
			{
				if ( f.EdiShipNoticeByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( ediShipNoticeByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", ediShipNoticeByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.EdiShipNoticeByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyEdiInvoiceByNidChanged()
		{
			NotifyPropertyChanged( "EdiInvoiceByNid" );
			NotifyPropertyChanged( "EdiInvoiceByRecKey" );
			NotifyPropertyChanged( "EdiInvoiceByRecName" );
		}
		// ---------------------------------------------------------------

		public int EdiInvoiceByNid
		{
			get { return f.EdiInvoiceByNid; }
			set
			{
				if ( value != f.EdiInvoiceByNid )
				{
					// The EdiInvoiceBy pair is updated only on a change, so writing the same id or
					// key again leaves all notifications silent.
					f.EdiInvoiceByNid = value;
					ediInvoiceByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyEdiInvoiceByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiInvoiceByRecKey
		{
			get { return ediInvoiceByRecKey; }
			set
			{
				if ( value != ediInvoiceByRecKey )
				{
					ediInvoiceByRecKey = value;
					f.EdiInvoiceByNid = _databaseCache.GetEmpRecNid( ediInvoiceByRecKey );
					this.NotifyEdiInvoiceByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiInvoiceByRecName
		{
			get
			{
				if ( f.EdiInvoiceByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( ediInvoiceByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", ediInvoiceByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.EdiInvoiceByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyEdiPaymentByNidChanged()
		{
			NotifyPropertyChanged( "EdiPaymentByNid" );
			NotifyPropertyChanged( "EdiPaymentByRecKey" );
			NotifyPropertyChanged( "EdiPaymentByRecName" );
		}
		// ---------------------------------------------------------------

		public int EdiPaymentByNid
		{
			get { return f.EdiPaymentByNid; }
			set
			{
				if ( value != f.EdiPaymentByNid )
				{
					// The EdiPaymentBy id is written, then its key is fetched, then the three
					// names are announced.
					f.EdiPaymentByNid = value;
					ediPaymentByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyEdiPaymentByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiPaymentByRecKey
		{
			get { return ediPaymentByRecKey; }
			set
			{
				if ( value != ediPaymentByRecKey )
				{
					ediPaymentByRecKey = value;
					f.EdiPaymentByNid = _databaseCache.GetEmpRecNid( ediPaymentByRecKey );
					this.NotifyEdiPaymentByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string EdiPaymentByRecName
		{
			get
			{
				if ( f.EdiPaymentByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( ediPaymentByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", ediPaymentByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.EdiPaymentByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyOTLCommitByNidChanged()
		{
			NotifyPropertyChanged( "OTLCommitByNid" );
			NotifyPropertyChanged( "OTLCommitByRecKey" );
			NotifyPropertyChanged( "OTLCommitByRecName" );
		}
		// ---------------------------------------------------------------

		public int OTLCommitByNid
		{
			get { return f.OTLCommitByNid; }
			set
			{
				if ( value != f.OTLCommitByNid )
				{
					// The OTLCommitBy pair follows the shared pattern. Its key is stored in
					// otlCommitByRecKey, whose spelling differs from the property's capitals.
					f.OTLCommitByNid = value;
					otlCommitByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyOTLCommitByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string OTLCommitByRecKey
		{
			get { return otlCommitByRecKey; }
			set
			{
				if ( value != otlCommitByRecKey )
				{
					otlCommitByRecKey = value;
					f.OTLCommitByNid = _databaseCache.GetEmpRecNid( otlCommitByRecKey );
					this.NotifyOTLCommitByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string OTLCommitByRecName
		{
			get
			{
				if ( f.OTLCommitByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( otlCommitByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", otlCommitByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.OTLCommitByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyStagedByNidChanged()
		{
			NotifyPropertyChanged( "StagedByNid" );
			NotifyPropertyChanged( "StagedByRecKey" );
			NotifyPropertyChanged( "StagedByRecName" );
		}
		// ---------------------------------------------------------------

		public int StagedByNid
		{
			get { return f.StagedByNid; }
			set
			{
				if ( value != f.StagedByNid )
				{
					// The StagedBy id change refreshes the key before any listener is told.
					f.StagedByNid = value;
					stagedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyStagedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string StagedByRecKey
		{
			get { return stagedByRecKey; }
			set
			{
				if ( value != stagedByRecKey )
				{
					stagedByRecKey = value;
					f.StagedByNid = _databaseCache.GetEmpRecNid( stagedByRecKey );
					this.NotifyStagedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string StagedByRecName
		{
			get
			{
				if ( f.StagedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( stagedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", stagedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.StagedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyDeliveryDocumentByNidChanged()
		{
			NotifyPropertyChanged( "DeliveryDocumentByNid" );
			NotifyPropertyChanged( "DeliveryDocumentByRecKey" );
			NotifyPropertyChanged( "DeliveryDocumentByRecName" );
		}
		// ---------------------------------------------------------------

		public int DeliveryDocumentByNid
		{
			get { return f.DeliveryDocumentByNid; }
			set
			{
				if ( value != f.DeliveryDocumentByNid )
				{
					// The DeliveryDocumentBy id and key are kept paired through GetEmpRecKey and
					// GetEmpRecNid.
					f.DeliveryDocumentByNid = value;
					deliveryDocumentByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyDeliveryDocumentByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DeliveryDocumentByRecKey
		{
			get { return deliveryDocumentByRecKey; }
			set
			{
				if ( value != deliveryDocumentByRecKey )
				{
					deliveryDocumentByRecKey = value;
					f.DeliveryDocumentByNid = _databaseCache.GetEmpRecNid( deliveryDocumentByRecKey );
					this.NotifyDeliveryDocumentByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DeliveryDocumentByRecName
		{
			get
			{
				if ( f.DeliveryDocumentByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( deliveryDocumentByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", deliveryDocumentByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.DeliveryDocumentByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyLoadedByNidChanged()
		{
			NotifyPropertyChanged( "LoadedByNid" );
			NotifyPropertyChanged( "LoadedByRecKey" );
			NotifyPropertyChanged( "LoadedByRecName" );
		}
		// ---------------------------------------------------------------

		public int LoadedByNid
		{
			get { return f.LoadedByNid; }
			set
			{
				if ( value != f.LoadedByNid )
				{
					// The LoadedBy pair follows the shared pattern, with no side effects beyond
					// its own three notifications.
					f.LoadedByNid = value;
					loadedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyLoadedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string LoadedByRecKey
		{
			get { return loadedByRecKey; }
			set
			{
				if ( value != loadedByRecKey )
				{
					loadedByRecKey = value;
					f.LoadedByNid = _databaseCache.GetEmpRecNid( loadedByRecKey );
					this.NotifyLoadedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string LoadedByRecName
		{
			get
			{
				if ( f.LoadedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( loadedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", loadedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.LoadedByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyDeliveredByNidChanged()
		{
			NotifyPropertyChanged( "DeliveredByNid" );
			NotifyPropertyChanged( "DeliveredByRecKey" );
			NotifyPropertyChanged( "DeliveredByRecName" );
		}
		// ---------------------------------------------------------------

		public int DeliveredByNid
		{
			get { return f.DeliveredByNid; }
			set
			{
				if ( value != f.DeliveredByNid )
				{
					// Changing DeliveredByNid touches only the DeliveredBy fields; DeliveredDate
					// is a separate value.
					f.DeliveredByNid = value;
					deliveredByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyDeliveredByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DeliveredByRecKey
		{
			get { return deliveredByRecKey; }
			set
			{
				if ( value != deliveredByRecKey )
				{
					deliveredByRecKey = value;
					f.DeliveredByNid = _databaseCache.GetEmpRecNid( deliveredByRecKey );
					this.NotifyDeliveredByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string DeliveredByRecName
		{
			get
			{
				if ( f.DeliveredByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( deliveredByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", deliveredByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.DeliveredByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyFollowupInvoiceByNidChanged()
		{
			NotifyPropertyChanged( "FollowupInvoiceByNid" );
			NotifyPropertyChanged( "FollowupInvoiceByRecKey" );
			NotifyPropertyChanged( "FollowupInvoiceByRecName" );
		}
		// ---------------------------------------------------------------

		public int FollowupInvoiceByNid
		{
			get { return f.FollowupInvoiceByNid; }
			set
			{
				if ( value != f.FollowupInvoiceByNid )
				{
					// The FollowupInvoiceBy pair refreshes its key and announces the id, key and
					// name on each real change.
					f.FollowupInvoiceByNid = value;
					followupInvoiceByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyFollowupInvoiceByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string FollowupInvoiceByRecKey
		{
			get { return followupInvoiceByRecKey; }
			set
			{
				if ( value != followupInvoiceByRecKey )
				{
					followupInvoiceByRecKey = value;
					f.FollowupInvoiceByNid = _databaseCache.GetEmpRecNid( followupInvoiceByRecKey );
					this.NotifyFollowupInvoiceByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string FollowupInvoiceByRecName
		{
			get
			{
				if ( f.FollowupInvoiceByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( followupInvoiceByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", followupInvoiceByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.FollowupInvoiceByNid );
			}
		}
		// ---------------------------------------------------------------

		private void NotifyVoidedByNidChanged()
		{
			NotifyPropertyChanged( "VoidedByNid" );
			NotifyPropertyChanged( "VoidedByRecKey" );
			NotifyPropertyChanged( "VoidedByRecName" );
		}
		// ---------------------------------------------------------------

		public int VoidedByNid
		{
			get { return f.VoidedByNid; }
			set
			{
				if ( value != f.VoidedByNid )
				{
					// Changing VoidedByNid does not change IsVoided, so the voided state of the
					// receivable summary is unaffected.
					f.VoidedByNid = value;
					voidedByRecKey = _databaseCache.GetEmpRecKey( value );
					this.NotifyVoidedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string VoidedByRecKey
		{
			get { return voidedByRecKey; }
			set
			{
				if ( value != voidedByRecKey )
				{
					voidedByRecKey = value;
					f.VoidedByNid = _databaseCache.GetEmpRecNid( voidedByRecKey );
					this.NotifyVoidedByNidChanged();
				}
			}
		}
		// ---------------------------------------------------------------

		public string VoidedByRecName
		{
			get
			{
				if ( f.VoidedByNid == 0 )
				{
					if ( !string.IsNullOrEmpty( voidedByRecKey ) )
						return string.Format( "#{0}: NOT ON FILE", voidedByRecKey );
					else
						return "";
				}

				return _databaseCache.GetEmpRecName( f.VoidedByNid );
			}
		}
		// ---------------------------------------------------------------
		#endregion Complex Properties

		// ---------------------------------------------------------------
		#region Dr/Cr Key Properties
		// ---------------------------------------------------------------

		public int ReconciliationNid
		{
			get { return f.ReconciliationNid; }
			set
			{
				// Only a different id acts, and just this one name is announced because no key or
				// name is paired with the reconciliation id.
				if ( value != f.ReconciliationNid )
				{
					f.ReconciliationNid = value;

					this.NotifyPropertyChanged( "ReconciliationNid" );
				}
			}
		}
		// ---------------------------------------------------------------

		public int? DriverDiscrepancyReconciliationWhseNid
		{
			get { return f.DriverDiscrepancyReconciliationWhseNid; }
			set
			{
				// Zero and null count as the same value, and 0 is stored as null. Setting 0 over a
				// stored null does nothing, while setting 0 over 7 stores null and notifies.
				if ( (value ?? 0) != (f.DriverDiscrepancyReconciliationWhseNid ?? 0) )
				{
					f.DriverDiscrepancyReconciliationWhseNid = (value == 0) ? ( null ) : ( value );

					this.NotifyPropertyChanged( "DriverDiscrepancyReconciliationWhseNid" );
				}
			}
		}
		// ---------------------------------------------------------------

		public string DriverDiscrepancyBankDepositID
		{
			get { return f.DriverDiscrepancyBankDepositID; }
			set
			{
				if ( value != f.DriverDiscrepancyBankDepositID )
				{
					// An empty string is stored as null. Because "" differs from a stored null in
					// the comparison above, assigning "" over null rewrites null and still
					// notifies.
					f.DriverDiscrepancyBankDepositID = string.IsNullOrEmpty( value ) ? ( null ) : ( value );

					this.NotifyPropertyChanged( "DriverDiscrepancyBankDepositID" );
				}
			}
		}
		// ---------------------------------------------------------------
		#endregion Dr/Cr Key Properties

		// ---------------------------------------------------------------

		public bool HasDrCr
		{
			// This flag is held by the auto-property itself rather than in f, and it raises no
			// notification.
			get;
			set;
		}
		// ---------------------------------------------------------------

		// Uses that didn't finalize before bringing an order offtruck will not have it added to drcrorder.
		// Simpler is to treat that as if an order can never have drcrorder fields; treat it as any other
		// v12, legacy, or hypercache order; and let the legacy undo undo it.
		// Make it ( SendToDrCrTable == IsDelivered ), prohibiting this order's drcrorder fields even if being tracked.
		public bool SendToDrCrTable
		{
			get { return this.IsDelivered; }
		}
		// ---------------------------------------------------------------

		public int Dr_SalesTax
		{
			get { return f.Dr_SalesTax; }
			set
			{
				// The Dr_ values pass straight through to f with no change check and no
				// notification.
				f.Dr_SalesTax = value;
			}
		}
		// ---------------------------------------------------------------

		public int Dr_SalesTaxState
		{
			get { return f.Dr_SalesTaxState; }
			set
			{
				// As with Dr_SalesTax, the value is written unconditionally and no listener is
				// told.
				f.Dr_SalesTaxState = value;
			}
		}
		// ---------------------------------------------------------------

		public int Dr_SalesTaxStateB
		{
			get { return f.Dr_SalesTaxStateB; }
			set
			{
				// As with the other Dr_ values, the value is written unconditionally with no
				// notification.
				f.Dr_SalesTaxStateB = value;
			}
		}
		// ---------------------------------------------------------------
	}
}
