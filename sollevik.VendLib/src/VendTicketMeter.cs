/*
 * Describes one meter on a vend ticket: its prior and new readings and prices, a status such as
 * none, set, pull or roll, and any test vends. Clicks derives the vends counted from the readings
 * and status, and Sales turns those vends into money. RolloverNines supplies the wrap point that
 * Clicks uses for a rolled meter. GetDescription builds a localized, comma-joined summary of one
 * meter, GetName labels it among its siblings, and GetMeterTransactions produces one detailed log
 * line per meter. Derived figures are recomputed on every property read, and GetDescription is the
 * one method here that writes back to the meter.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace sollevik.VendLib {
    public class VendTicketMeter {
        public int TicketNumber { get; set; }
        public eVendTicketMeterType MeterType { get; set; }
        public int MeterSequence { get; set; }

        public eVendTicketMeterStatus MeterStatus { get; set; }

        public Money2? OldPrice { get; set; } //The price before this transaction
        /// <summary>
        /// NewPrice may stay null when the price did not change; GetMeterTransactions falls back to
        /// OldPrice in that case, and GetDescription copies OldPrice into it.
        /// </summary>
        public Money2? NewPrice { get; set; } 

        public int? OldReading { get; set; } //The meter reading before this transaction.
        public int? NewReading { get; set; }

        /// <summary>
        /// Clicks subtracts these from the counted vends and treats null as zero.
        /// </summary>
        public int? TestVends { get; set; }

        /// <summary>
        /// With several meters of this meter's type in allMeters, returns a numbered label such as
        /// "Cash meter 2 of 3", taken from this meter's reference position in that filtered list. A
        /// list of exactly one meter is used unfiltered. If this meter is alone of its type or is
        /// not in the list, the plain localized "Cash meter" or "Unit meter" is returned.
        /// </summary>
        public string GetName(List<VendTicketMeter> allMeters) {
            var sametypematches = (allMeters.Count==1)? allMeters : allMeters.Where(x => x.MeterType == this.MeterType).ToList();
            if(sametypematches.Count>1) {
                for(int i=0;i<sametypematches.Count;i++) {
                    if(sametypematches[i]==this) {
                        var meterName=(this.MeterType==eVendTicketMeterType.Cash)?
                            "Cash meter {0} of {1}" :
                            "Unit meter {0} of {1}";
                        return string.Format(meterName, i + 1, sametypematches.Count);
                    }
                }
            }
            if(this.MeterType==eVendTicketMeterType.Cash) {
                return eoLocale.GetText("Cash meter");
            }
            return eoLocale.GetText("Unit meter");
        }
        /// <summary>
        /// Pulled meters and reset meters return a single fixed phrase. Otherwise the parts for
        /// expected sales, test vends, vends, rollover and price change are joined with ", ", and
        /// the result is an empty string when none of them apply.
        /// </summary>
        public string GetDescription() {
            // This writes to the meter itself, so an unchanged price compares equal below and
            // produces no price-change text.
            if(NewPrice==null) {
                NewPrice=OldPrice;
            }
            if(MeterStatus==eVendTicketMeterStatus.Pull) {
                return eoLocale.GetText("Meter is pulled");
            }

            // Cash meters format counts with two decimals and unit meters as whole numbers.
            var meterFormat=(this.MeterType==eVendTicketMeterType.Cash)?
                "n2" :
                "n0";

            // Test vends appear only when greater than zero, and null here leaves them out of the
            // summary.
            string TestVend=
                (TestVends>0) ?
                    ((int)TestVends).ToString(meterFormat) :
                    null;

            // The vend count is shown whenever Clicks can be computed, including zero or negative
            // values.
            string SoldStr=
                (Clicks != null) ?
                    ((int)Clicks).ToString(meterFormat) :
                    null;

            //This is unused, but we need to make sure these are valid.
            if(OldReading > 0) {
                ((int)OldReading).ToString(meterFormat);
            }


            string NowStr=
                (NewReading>0) ?
                    ((int)NewReading).ToString(meterFormat) :
                    null;

            string OldPriceStr=
                 (OldPrice>0) ?
                    OldPrice.Value.ToString("c2"):
                null;

            string NewPriceStr=
                (NewPrice>0) ?
                    NewPrice.Value.ToString("c2") :
                null;


            // A reset shows the new reading and the new price only when each is positive; for
            // example, reading 500 at price 1.25 gives "Meter is reset to 500 @ " followed by the
            // currency text for 1.25. No sales or vend text follows a reset.
            if(MeterStatus==eVendTicketMeterStatus.Set) {
                if(NowStr==null) {
                    if(NewPriceStr==null) {
                        return eoLocale.GetText("Meter is reset");
                    } else {
                        return eoLocale.Format("Meter is reset to {0}", NewPriceStr);
                    }
                } else {
                    if(NewPriceStr==null) {
                        return eoLocale.Format("Meter is reset to {0}",NowStr);
                    } else {
                        return eoLocale.Format("Meter is reset to {0} @ {1}",NowStr,NewPriceStr);
                    }
                }
            }


            var IntendedSalesStr = (this.Sales!=null) ?
                this.Sales.Value.ToString("c2") :
                null;

            var words=new List<string>();

            if(IntendedSalesStr!=null) {
                // Cash meters, and meters without a vend count, show only the amount; unit meters
                // add the vend count and the old price it was charged at.
                if((this.MeterType==eVendTicketMeterType.Cash) || (SoldStr==null)) {
                    words.Add(eoLocale.Format("{0} expected",IntendedSalesStr));
                } else {
                    words.Add(eoLocale.Format("{0} expected ({1} @ {2})",IntendedSalesStr,SoldStr,OldPriceStr));
                }
            }
            if(TestVend!=null) {
                if(TestVends==1) {
                    words.Add("1 test vend");
                } else {
                    words.Add(eoLocale.Format("{0} test vends",TestVend));
                }
            }

            if(SoldStr!=null) {
                if(Clicks==1) {
                    words.Add("1 vend");
                } else {
                    words.Add(eoLocale.Format("{0} vends",SoldStr));
                }
            }
            if(MeterStatus==eVendTicketMeterStatus.Roll) {
                words.Add(eoLocale.Format("meter rolled over at {0}", RolloverNines));
            }
            // The price texts are compared rather than the prices, so two missing or non-positive
            // prices count as equal.
            if(NewPriceStr!=OldPriceStr) {
                if(OldPriceStr==null) {
                    words.Add(eoLocale.Format("price set to {0}", NewPriceStr));
                } else {
                    words.Add(eoLocale.Format("price changed to {0} from {1}",NewPriceStr,OldPriceStr));
                }
            }

            var result=String.Join(", ",words.ToArray());

            return result;
        }

        /// <summary>
        /// Lazily yields lines whose prefix numbers the meter as MeterSequence plus one and, for
        /// unit meters, shows the effective price. A pulled meter yields just "Pulled". Every other
        /// meter always gets a reading entry, so it always yields a line, with its entries
        /// separated by two spaces.
        /// </summary>
        public static IEnumerable<string> GetMeterTransactions(IEnumerable<VendTicketMeter> meters) {
            foreach(var m in meters) {

                var meterFormat=(m.MeterType==eVendTicketMeterType.Cash)?
                    "n2" :
                    "n0";

                var changes = new List<string>();

                string prefix;
                var NewPrice=m.NewPrice ?? m.OldPrice; //Sometimes, we roll over, set, or pull, and there is still a price.
                if(m.MeterType==eVendTicketMeterType.Cash) {
                    prefix=String.Format("Cash meter {0}: ", m.MeterSequence + 1);
                } else {
                    prefix=String.Format("Meter {0} @ {1}: ", m.MeterSequence + 1, (NewPrice==null)? "UNKNOWN PRICE" : NewPrice.Value.ToString("c2"));
                    // Only unit meters report a price change, measured against OldPrice; the meter
                    // itself is not modified.
                    if(NewPrice != m.OldPrice) {
                        changes.Add(String.Format("Price changed from {0}", ((m.OldPrice==null)? "NONE" : m.OldPrice.Value.ToString("c2"))));
                    }
                }

                if(m.MeterStatus==eVendTicketMeterStatus.Pull) {
                    yield return prefix+"Pulled";
                    continue;
                }


                // When the reading moved, the prior value and a roll or reset tag are shown; a set
                // or rolled meter whose reading did not change gets no tag.
                if(m.NewReading!=m.OldReading) {
                    string RolloverStatus;
                    if(m.MeterStatus==eVendTicketMeterStatus.Roll) {
                        RolloverStatus=String.Format(" [Rolled over at {0}]", ((m.RolloverNines==null)?"Unknown number" : m.RolloverNines.Value.ToString(meterFormat)));
                    } else if(m.MeterStatus==eVendTicketMeterStatus.Set) {
                        RolloverStatus=" [RESET]";
                    } else {
                        RolloverStatus="";
                    }

                    changes.Add(String.Format("Reading={0} Prior={1}{2}",
                        ((m.NewReading==null)? "NONE" : m.NewReading.Value.ToString(meterFormat)),
                        ((m.OldReading==null)? "NONE" : m.OldReading.Value.ToString(meterFormat)),
                        RolloverStatus
                    ));
                } else {
                    changes.Add(String.Format("Reading={0}",
                        ((m.NewReading==null)? "NONE" : m.NewReading.Value.ToString(meterFormat))
                    ));
                }
                // Null and zero test vends are both omitted.
                if((m.TestVends??0)!=0) {
                    changes.Add(String.Format("TestVends={0}",m.TestVends.Value.ToString(meterFormat)));
                }
                if(m.Clicks!=null) {
                    if(m.MeterType==eVendTicketMeterType.Cash) {
                        changes.Add(String.Format("Sales={0}",((m.Sales==null)? "NONE" : m.Sales.Value.ToString("c2"))));
                    } else {
                        // When the price changed, the vends are shown at OldPrice, the price Sales
                        // uses to value them.
                        if(NewPrice == m.OldPrice) {
                            changes.Add(String.Format("Sales={0} ({1} units)",((m.Sales==null)? "NONE" : m.Sales.Value.ToString("c2")),m.Clicks));
                        } else {
                            changes.Add(String.Format("Sales={0} ({1} @ {2})",((m.Sales==null)? "NONE" : m.Sales.Value.ToString("c2")),m.Clicks,((m.OldPrice==null)? "NO PRICE" : m.OldPrice.Value.ToString("c2"))));
                        }
                    }
                }
                if(changes.Count>0) {
                    yield return prefix+String.Join("  ",changes.ToArray());
                }
            }
        }

        /// <summary>
        /// This is the smallest all-nines value not below OldReading, e.g. a reading of 20 gives 99
        /// and 120 gives 999.
        /// </summary>
        public int? RolloverNines {
            get {
                var rolloverNines=9;
                // If OldReading is null the comparison is false, so 9 is returned.
                while(rolloverNines < OldReading) {
                    rolloverNines=(rolloverNines*10)+9;
                }
                return rolloverNines;
            }
        }
        /// <summary>
        /// Vends counted on this ticket, net of test vends. Null when either reading is missing or
        /// when the meter was set or pulled.
        /// </summary>
        public int? Clicks {
            get {
                if(OldReading == null || NewReading == null)
                    return null;
                switch(MeterStatus) {
                    case eVendTicketMeterStatus.Set:
                    case eVendTicketMeterStatus.Pull:
                        return null;
                    case eVendTicketMeterStatus.None:
                        // For example, going from 1200 to 1350 with 5 test vends gives 145.
                        return (NewReading - OldReading) - (TestVends ?? 0);
                    case eVendTicketMeterStatus.Roll:
                        //roll from 9xxx to 1xxx is 3001 vends because you roll by 3000 and then up by 1.
                        return (((RolloverNines - OldReading) + 1) + NewReading) - (TestVends ?? 0);
                    default:
                        // Any status other than the four handled above throws.
                        throw new Exception();
                }
            }
        }
        /// <summary>
        /// Null whenever Clicks is null.
        /// </summary>
        public Money2? Sales {
            get {
                if(Clicks == null) {
                    return null;
                }
                // Cash meters count hundredths, so 1250 clicks are 12.50. Unit meters multiply
                // clicks by OldPrice, so 30 clicks at 1.25 are 37.50, and they give null when
                // there is no OldPrice.
                if(MeterType==eVendTicketMeterType.Cash) {
                    return new Money2((decimal)Clicks.Value/100);
                } else {
                    if(this.OldPrice==null)
                        return null;
                    return new Money2(((decimal)Clicks.Value)*(decimal)this.OldPrice.Value);                    
                }
            }
        }

        /// <summary>
        /// Uses the enum name and the zero-based MeterSequence as stored, unlike
        /// GetMeterTransactions, which shows the sequence plus one. ToString returns this same
        /// text.
        /// </summary>
        public string MeterName {
            get {
                return String.Format("{0} meter {1}",MeterType,MeterSequence);
            }
        }

        public override string ToString() {
            return MeterName;
        }
    }
}
