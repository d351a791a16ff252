/*
 * Works out incentive-program payouts from goal targets and recorded completions. Callers fill
 * GoalNids, AllGoalTargets, AllGoalCompletions, ParticipatingEmpNids and PaymentPlans, then call
 * ComputeGoalResultsAndPaymentsDue, which builds AllGoalPairs, then GoalResults from them, then
 * PaymentsDue from those. Targets are left-joined to non-voided completions, the pairs are counted
 * per employee, goal and customer, and each plan turns an employee's totals into a percentage, a
 * tier and money earned. GoalCompletion also converts to and from comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace MobileDatabase
{
	public class MboProgram
	{
		public enum ePaymentBasis
		{
			GoalsCompleted=0,
			TotalCases=1,
			TotalCE=2,
		}

		/// <summary>
		/// Holds up to five tiers, each an achievement threshold with the payment percentage it
		/// unlocks, plus the goals it covers and the money that payment percentage applies to.
		/// </summary>
		public class OnePaymentPlan
		{
			public string Description { get; set; }

			public List<Goal> Goals { get { return this.goals; } }

			public int MboPaymentPlanNid { get; set; }
			public decimal MoneyAvailable { get; set; }

			public ePaymentBasis Basis { get; set; }
			public string BasisDescription
			{
				get
				{
					if (this.Basis == ePaymentBasis.GoalsCompleted) return "Goals completed";
					if (this.Basis == ePaymentBasis.TotalCases) return "Total cases";
					if (this.Basis == ePaymentBasis.TotalCE) return "Total CE";
					return "Unknown basis";
				}
			}
			/// <summary>
			/// Casts without checking, so any integer is accepted; a value outside the enum makes
			/// BasisDescription return "Unknown basis" and adds no quantity in GetPaymentsDue.
			/// </summary>
			public int IntBasis { get { return (int)this.Basis; } set { this.Basis = (ePaymentBasis)value; } }
			public bool IsBasedOnGoalsCompleted { get { return (this.Basis == ePaymentBasis.GoalsCompleted); } }
			public bool IsBasedOnTotalCases { get { return (this.Basis == ePaymentBasis.TotalCases); } }
			public bool IsBasedOnTotalCE { get { return (this.Basis == ePaymentBasis.TotalCE); } }

			public decimal AchievementPct1 { get; set; }
			public decimal PaymentPct1 { get; set; }
			public decimal AchievementPct2 { get; set; }
			public decimal PaymentPct2 { get; set; }
			public decimal AchievementPct3 { get; set; }
			public decimal PaymentPct3 { get; set; }
			public decimal AchievementPct4 { get; set; }
			public decimal PaymentPct4 { get; set; }
			public decimal AchievementPct5 { get; set; }
			public decimal PaymentPct5 { get; set; }

			/// <summary>
			/// Only tiers with a positive PaymentPct are kept, whatever their AchievementPct; the
			/// single (0, 0) tier for the empty case means FindPctPair's fallback to element 0
			/// never meets an empty array.
			/// </summary>
			public PctPair[] GetPctPairsSorted()
			{
				List<PctPair> list = new List<PctPair>();
				if (this.PaymentPct1 > 0) list.Add(new PctPair { AchievementPct = this.AchievementPct1, PaymentPct = this.PaymentPct1 });
				if (this.PaymentPct2 > 0) list.Add(new PctPair { AchievementPct = this.AchievementPct2, PaymentPct = this.PaymentPct2 });
				if (this.PaymentPct3 > 0) list.Add(new PctPair { AchievementPct = this.AchievementPct3, PaymentPct = this.PaymentPct3 });
				if (this.PaymentPct4 > 0) list.Add(new PctPair { AchievementPct = this.AchievementPct4, PaymentPct = this.PaymentPct4 });
				if (this.PaymentPct5 > 0) list.Add(new PctPair { AchievementPct = this.AchievementPct5, PaymentPct = this.PaymentPct5 });

				// Always have something in the list...
				if (list.Count == 0) list.Add(new PctPair { AchievementPct = 0, PaymentPct = 0 });

				// Ascending by AchievementPct, ties ordered by PaymentPct: (100,100), (80,50),
				// (80,40) sort to (80,40), (80,50), (100,100).
				list.Sort((x, y) =>
				{
					if (x.AchievementPct == y.AchievementPct) return x.PaymentPct.CompareTo(y.PaymentPct);
					else return x.AchievementPct.CompareTo(y.AchievementPct);
				});

				return list.ToArray();
			}

			/// <summary>
			/// Scans from the highest threshold down and returns the first one pctDone has reached.
			/// With tiers (80,50) and (100,100): 120 gives (100,100), 90 gives (80,50), and 50 also
			/// gives (80,50) through the fallback, so callers must recheck pctDone against the
			/// returned AchievementPct.
			/// </summary>
			public PctPair FindPctPair(decimal pctDone)
			{
				var list = this.GetPctPairsSorted();
				for (int i = list.Length - 1; i >= 0; i--)
				{
					if (list[i].AchievementPct <= pctDone)
						return list[i];
				}

				// Nothing reached: fall back to the lowest tier.
				return list[0];
			}

			public override string ToString() { return this.Description; }

			private List<Goal> goals = new List<Goal>();

			public class Goal
			{
				public int MboGoalNid { get; set; }
				public string MboGoalRecName { get; set; }
				public bool Included { get; set; }
			}

			/// <summary>
			/// Builds new Goal objects rather than sharing them, so editing the clone's goals
			/// leaves the source plan's goals unchanged.
			/// </summary>
			public static OnePaymentPlan Clone(OnePaymentPlan x)
			{
				var y = new OnePaymentPlan
				{
					Description = x.Description,
					MboPaymentPlanNid = x.MboPaymentPlanNid,
					MoneyAvailable = x.MoneyAvailable,
					Basis = x.Basis,
					AchievementPct1 = x.AchievementPct1,
					PaymentPct1 = x.PaymentPct1,
					AchievementPct2 = x.AchievementPct2,
					PaymentPct2 = x.PaymentPct2,
					AchievementPct3 = x.AchievementPct3,
					PaymentPct3 = x.PaymentPct3,
					AchievementPct4 = x.AchievementPct4,
					PaymentPct4 = x.PaymentPct4,
					AchievementPct5 = x.AchievementPct5,
					PaymentPct5 = x.PaymentPct5,
				};
				
				// Use property 'Goals' in case it ever becomes a lazy-load...
				var goalCopy = x.Goals.Select(g => new Goal { Included = g.Included, MboGoalNid = g.MboGoalNid, MboGoalRecName = g.MboGoalRecName });
				y.goals.AddRange(goalCopy);

				return y;
			}

			/// <summary>
			/// A constant satisfies the rule that equal objects share a hash code, whatever fields
			/// Equals compares; every plan lands in the same bucket of a hash-based collection.
			/// </summary>
			public override int GetHashCode()
			{
				return 0;
			}

			/// <summary>
			/// Compares Description, MoneyAvailable, Basis, all ten percentages and the goals
			/// position by position on Included and MboGoalNid; MboPaymentPlanNid and goal names
			/// are ignored, and the same goals in another order make plans unequal.
			/// </summary>
			public override bool Equals(object obj)
			{
				var x = obj as OnePaymentPlan;
				if (x == null) return false;

				if (this.Description != x.Description) return false;
				if (this.MoneyAvailable != x.MoneyAvailable) return false;
				if (this.Basis != x.Basis) return false;

				if (this.AchievementPct1 != x.AchievementPct1) return false;
				if (this.PaymentPct1 != x.PaymentPct1) return false;
				if (this.AchievementPct2 != x.AchievementPct2) return false;
				if (this.PaymentPct2 != x.PaymentPct2) return false;
				if (this.AchievementPct3 != x.AchievementPct3) return false;
				if (this.PaymentPct3 != x.PaymentPct3) return false;
				if (this.AchievementPct4 != x.AchievementPct4) return false;
				if (this.PaymentPct4 != x.PaymentPct4) return false;
				if (this.AchievementPct5 != x.AchievementPct5) return false;
				if (this.PaymentPct5 != x.PaymentPct5) return false;

				if (this.Goals.Count != x.Goals.Count) return false;
				for (int i = 0; i < this.Goals.Count; i++)
				{
					var a = this.Goals[i];
					var b = x.Goals[i];
					if (a.Included != b.Included) return false;
					if (a.MboGoalNid != b.MboGoalNid) return false;
				}

				return true;
			}

			public class PctPair
			{
				public decimal AchievementPct { get; set; }
				public decimal PaymentPct { get; set; }
			}
		}

		public int[] ParticipatingEmpNids { get; set; }
		public int[] GoalNids { get; set; }
		public GoalResult[] GoalResults { get; private set; }
		public PaymentDue[] PaymentsDue { get; private set; }

		public GoalPair[] AllGoalPairs { get; private set; }

		/// <summary>
		/// AdditionalGoalCompletions take part in this run only and are not added to
		/// AllGoalCompletions; calling with none passes an empty array. Each step reads the
		/// previous step's output, so the three assignments must stay in this order.
		/// </summary>
		public void ComputeGoalResultsAndPaymentsDue(IDatabaseCache databaseCache,
			params GoalCompletion[] AdditionalGoalCompletions)
		{
			this.AllGoalPairs = GetAllGoalPairs(this.GoalNids, 
				this.AllGoalTargets, 
				this.AllGoalCompletions.Concat(AdditionalGoalCompletions).ToArray());

			this.GoalResults = GetEmpGoalResults(this.AllGoalPairs);
			this.PaymentsDue = GetPaymentsDue(databaseCache, this.ParticipatingEmpNids, this.PaymentPlans, this.GoalResults);
		}

		public MboProgram.GoalTarget[] AllGoalTargets { get; set; }

		public MboProgram.GoalCompletion[] AllGoalCompletions { get; set; }

		public OnePaymentPlan[] PaymentPlans { get; set; }


		#region Private Methods

		/// <summary>
		/// Per (employee, goal, customer) group, QtyTodo counts pairs with a positive target and
		/// CasesTodo sums those targets; QtyDone and CasesDone do the same for those pairs that
		/// have a completion. Targets 10 and 5 with a completion of 6 on the first give 2, 15, 1
		/// and 6. Groups whose targets are all zero still yield a result of zeros.
		/// </summary>
		private static GoalResult[] GetEmpGoalResults(GoalPair[] allGoalPairs)
		{
			var empGoalResults = new List<GoalResult>();
			var result_keys =
				from gp in allGoalPairs
				group gp by new { gp.EmpNid, gp.GoalNid, gp.CusNid } into g
				select g.Key;

			GoalResult ger;
			foreach (var key in result_keys)
			{
				ger = new GoalResult()
				{
					EmpNid = key.EmpNid,
					GoalNid = key.GoalNid,
					CusNid = key.CusNid,
				};

				foreach (var gp in allGoalPairs
						.Where(x => x.EmpNid == key.EmpNid && x.GoalNid == key.GoalNid && x.CusNid == key.CusNid))
				{
					// Because the left join yields one pair per matching completion, a target with
					// two non-voided completions is counted twice here.
					if (gp.QtyTodo > 0)
					{
						ger.QtyTodo += 1;
						ger.CasesTodo += gp.QtyTodo;

						if (gp.QtyDone != null)
						{
							ger.QtyDone += 1;
							ger.CasesDone += gp.QtyDone.Value;
						}
					}
				}

				empGoalResults.Add(ger);
			}

			return empGoalResults.ToArray();
		}

		/// <summary>
		/// Keeps only targets whose GoalNid is listed and drops voided completions before joining,
		/// so a voided completion behaves like none. Every kept target yields at least one pair,
		/// with null QtyDone and EntryTime when unmatched; completions without a target yield
		/// nothing.
		/// </summary>
		private static GoalPair[] GetAllGoalPairs(int[] GoalNids, 
			GoalTarget[] targets, 
			GoalCompletion[] completions)
		{
			var allpairs =
				from t in targets.Where(y => GoalNids.Contains(y.GoalNid))
				join c1 in completions.Where(y => !y.IsVoided) on new { t.EmpNid, t.CusNid, t.GoalNid }
					equals new { c1.EmpNid, c1.CusNid, c1.GoalNid }
					into tc1
				from c2 in tc1.DefaultIfEmpty()
				select new GoalPair
				{
					EmpNid = t.EmpNid,
					CusNid = t.CusNid,
					GoalNid = t.GoalNid,
					QtyTodo = t.QtyTodo,
					QtyDone = (c2 == null ? (int?)null : c2.QtyDone),
					EntryTime = (c2 == null ? (DateTime?)null : c2.EntryTime)
						// NOTE: This is how "left join" is done in LINQ...
				};

			return allpairs.ToArray();
		}

		/// <summary>
		/// Produces one PaymentDue for every employee and plan combination, including employees
		/// with no goal results, whose totals stay zero.
		/// </summary>
		private static PaymentDue[] GetPaymentsDue(IDatabaseCache databaseCache,
			int[] empNids,
			OnePaymentPlan[] paymentPlans,
			GoalResult[] empGoalResults)
		{
			List<PaymentDue> result = new List<PaymentDue>();
			foreach (int empNid in empNids)
			{
				foreach (var plan in paymentPlans)
				{
					string bonusText = "";
					var list = plan.GetPctPairsSorted();
					// Walks the sorted tiers from highest to lowest, so a plan with tiers (80,50)
					// and (100,100) gets "[100% = 100% PPF]   [80% = 50% PPF]   " in front of its
					// Description.
					for (int i = list.Length - 1; i >= 0; i--)
					{
						var pair = list[i];
						bonusText += "[" + pair.AchievementPct + "% = " + pair.PaymentPct + "% PPF]";
						bonusText += "   ";
					}
					
					PaymentDue pd = new PaymentDue
					{
						EmpNid = empNid,
						EmpRecName = databaseCache.GetEmpRecName(empNid),
						PaymentPlanDescription = bonusText + plan.Description,
						Basis = plan.Basis,
						MoneyAvailable = plan.MoneyAvailable,
						BasisDescription = plan.BasisDescription,
					};

					// 1. Get the (number_done, number_todo) pairs for all included goals
					//    in this plan for this employee.
					foreach (var goal in plan.Goals)
					{
						// Results are matched on employee and goal only, so every customer's
						// results are added together. GoalsCompleted adds goal counts; TotalCases
						// and TotalCE both add case sums into the same fields.
						if (goal.Included)
						{
							foreach (var r in empGoalResults)
							{
								if (r.EmpNid == empNid && r.GoalNid == goal.MboGoalNid)
								{
									if (pd.Basis == MboProgram.ePaymentBasis.GoalsCompleted)
									{
										pd.QtyTodo += r.QtyTodo;
										pd.QtyDone += r.QtyDone;
									}
									else if (pd.Basis == MboProgram.ePaymentBasis.TotalCases
										|| pd.Basis == MboProgram.ePaymentBasis.TotalCE)
									{
										pd.QtyTodo += r.CasesTodo;
										pd.QtyDone += r.CasesDone;
									}
								}
							}
						}
					}

					// 2. Compute overall percentage.
					if (pd.QtyTodo == 0) pd.PctDone = 0.0M;
					else pd.PctDone = sollevik.Numbers.Round2((decimal)pd.QtyDone * 100 / pd.QtyTodo);

					// 3. Compute achievement and payment percentages based on the overall percentage.
					var pctPair = plan.FindPctPair(pd.PctDone);
					// PctDone is QtyDone × 100 ÷ QtyTodo through Numbers.Round2, or 0 with nothing
					// to do: 9 of 12 gives 75. With tiers (80,50) and (100,100), 75 falls back to
					// (80,50) and, being below 80, earns nothing, while 90 would earn 200 × 50 ÷
					// 100 = 100 from MoneyAvailable 200.
					pd.AchievementPct = pctPair.AchievementPct;
					pd.PaymentPct = pctPair.PaymentPct;

					// 4. Compute money earned.
					if (pd.PctDone >= pd.AchievementPct)
						pd.PaymentEarned = sollevik.Numbers.Round2(pd.MoneyAvailable * pd.PaymentPct / 100);

					// 5. Add to collection...
					result.Add(pd);
				}
			}

			return result.ToArray();
		}

		public class GoalTarget
		{
			public int EmpNid { get; set; }
			public int CusNid { get; set; }
			public int GoalNid { get; set; }
			public int QtyTodo { get; set; }
		}

		public class GoalPair
		{
			public int EmpNid { get; set; }
			public int CusNid { get; set; }
			public int GoalNid { get; set; }
			public int QtyTodo { get; set; }
			public int? QtyDone { get; set; }
			public DateTime? EntryTime { get; set; }
		}

		public class GoalCompletion
		{
			public int MboIncentiveProgramNid { get; set; }
			public int EmpNid { get; set; }
			public int CusNid { get; set; }
			public int GoalNid { get; set; }
			public int QtyDone { get; set; }
			public bool IsCEGoalCompletion { get; set; }
			public DateTime EntryTime { get; set; }
			public bool IsVoided { get; set; }
			public int? VoidedByNid { get; set; }
			public DateTime? VoidedDate { get; set; }

			public GoalCompletion() { }

			/// <summary>
			/// Reads comma-separated fields in fixed order: program, employee, customer, goal,
			/// quantity, CE flag, entry time, voided flag, then voider and void date only when
			/// voided. Flags are true only for "1"; times use yyyyMMdd:HHmmss in the invariant
			/// culture. Too few fields makes the indexing throw.
			/// </summary>
			public GoalCompletion(string blob)
			{
				var flds = blob.Split(',');
				this.MboIncentiveProgramNid = int.Parse(flds[0], System.Globalization.CultureInfo.InvariantCulture);
				this.EmpNid = int.Parse(flds[1], System.Globalization.CultureInfo.InvariantCulture);
				this.CusNid = int.Parse(flds[2], System.Globalization.CultureInfo.InvariantCulture);
				this.GoalNid = int.Parse(flds[3], System.Globalization.CultureInfo.InvariantCulture);
				this.QtyDone = int.Parse(flds[4], System.Globalization.CultureInfo.InvariantCulture);
				this.IsCEGoalCompletion = (flds[5] == "1");
				this.EntryTime = DateTime.ParseExact(flds[6], "yyyyMMdd:HHmmss", System.Globalization.CultureInfo.InvariantCulture);
				this.IsVoided = (flds[7] == "1");
				if (this.IsVoided)
				{
					this.VoidedByNid = int.Parse(flds[8], System.Globalization.CultureInfo.InvariantCulture);
					this.VoidedDate = DateTime.ParseExact(flds[9], "yyyyMMdd:HHmmss", System.Globalization.CultureInfo.InvariantCulture);
				}
			}

			/// <summary>
			/// Writes the order the blob constructor reads, with false flags as empty text, which
			/// it reads back as false. When IsVoided, VoidedByNid and VoidedDate must have values,
			/// since .Value is read.
			/// </summary>
			public string ToBlob()
			{
				List<string> flds = new List<string>(9);
				flds.Add(this.MboIncentiveProgramNid.ToString(System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.EmpNid.ToString(System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.CusNid.ToString(System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.GoalNid.ToString(System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.QtyDone.ToString(System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.IsCEGoalCompletion ? "1" : "");
				flds.Add(this.EntryTime.ToString("yyyyMMdd:HHmmss", System.Globalization.CultureInfo.InvariantCulture));
				flds.Add(this.IsVoided ? "1" : "");
				if (this.IsVoided)
				{
					flds.Add(this.VoidedByNid.Value.ToString (System.Globalization.CultureInfo.InvariantCulture));
					flds.Add(this.VoidedDate.Value.ToString("yyyyMMdd:HHmmss", System.Globalization.CultureInfo.InvariantCulture));
				}

				return string.Join(",", flds.ToArray());
			}
		}

		public class GoalResult
		{
			public int EmpNid { get; set; }
			public int GoalNid { get; set; }
			public int CusNid { get; set; }

			public int QtyTodo { get; set; }
			public int QtyDone { get; set; }

			public int CasesTodo { get; set; }
			public int CasesDone { get; set; }

			public sollevik.PctDecimal CasesPct { get { return new sollevik.PctDecimal(this.CasesDone, this.CasesTodo); } }
			public sollevik.PctDecimal QtyPct { get { return new sollevik.PctDecimal(this.QtyDone, this.QtyTodo); } }
		}

		public class PaymentDue
		{
			public int EmpNid { get; set; }
			public string EmpRecName { get; set; }
			public ePaymentBasis Basis { get; set; }
			public string BasisDescription { get; set; }
			public string PaymentPlanDescription { get; set; }
			public decimal MoneyAvailable { get; set; }
			public int QtyTodo { get; set; }
			public int QtyDone { get; set; }
			public decimal PctDone { get; set; }
			public decimal AchievementPct { get; set; }
			public decimal PaymentPct { get; set; }
			public decimal PaymentEarned { get; set; }
		}
		#endregion
	}
}
