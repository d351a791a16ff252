/*
 * Reads an incentive program record from a FieldScanner: the base record fields, the date range
 * and description, then a format tag. Only the tag "Format-A" causes a nested MboProgram to be
 * built; for any other tag MboProgram stays null and nothing further is read. The Format-A body is
 * five counts followed by five sections in the same order: goal targets, goal completions, payment
 * plans, participating employee ids and goal ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.VendLib;
using MobileDatabase;
using MobileDatabase.Download;
using vm = sollevik.VendLib;

namespace MobileDatabase.Download
{
	public class MboIncentiveProgram : PlusOptionRecord
  {
    public MboIncentiveProgram()
		{
		}

		public DateTime FromDate {get; private set;}
		public DateTime ThruDate {get; private set;}
		public string Description {get; private set;}
		public MboProgram MboProgram {get; private set;}

		internal MboIncentiveProgram(FieldScanner rr)
			: base(rr)
		{
			FromDate = rr.FetchDate();
			ThruDate = rr.FetchDate();
			Description = rr.FetchField();
			var format = rr.FetchField();
			if (format == "Format-A")
			{
				MboProgram = new MboProgram();
				// All five counts come before any section data, so each array is sized up front
				// and then filled by the loops below in the same order.
				MboProgram.AllGoalTargets = new MboProgram.GoalTarget[rr.FetchInt()];
				MboProgram.AllGoalCompletions = new MboProgram.GoalCompletion[rr.FetchInt()];
				MboProgram.PaymentPlans = new MboProgram.OnePaymentPlan[rr.FetchInt()];
				MboProgram.ParticipatingEmpNids = new int[rr.FetchInt()];
				MboProgram.GoalNids = new int[rr.FetchInt()];

				for (int i=0; i<MboProgram.AllGoalTargets.Length; i++)
				{
					MboProgram.AllGoalTargets[i] = new MboProgram.GoalTarget()
					{
						EmpNid = rr.FetchInt(),
						CusNid = rr.FetchInt(),
						GoalNid = rr.FetchInt(),
						QtyTodo = rr.FetchInt(),
					};
				}
				var goalCompletions = new List<MboProgram.GoalCompletion>();
				// The loop bound is the count read above, because AllGoalCompletions is only
				// replaced after the loop; voided completions are still read but dropped, so 5
				// read with 2 voided leaves 3.
				for (int i = 0; i < MboProgram.AllGoalCompletions.Length; i++)
				{
					var goalCompletion = new MboProgram.GoalCompletion(rr.FetchField());
					if (!goalCompletion.IsVoided)
						goalCompletions.Add(goalCompletion);
				}
				MboProgram.AllGoalCompletions = goalCompletions.ToArray();
				for (int i = 0; i < MboProgram.PaymentPlans.Length; i++)
				{
					var paymentPlan = new MboProgram.OnePaymentPlan()
					{
						Description = rr.FetchField(),
						MboPaymentPlanNid = rr.FetchInt(),
						MoneyAvailable = rr.FetchAmount2(),
						Basis = (MboProgram.ePaymentBasis)rr.FetchInt(),
						AchievementPct1 = rr.FetchAmount2(),
						AchievementPct2 = rr.FetchAmount2(),
						AchievementPct3 = rr.FetchAmount2(),
						AchievementPct4 = rr.FetchAmount2(),
						AchievementPct5 = rr.FetchAmount2(),
						PaymentPct1 = rr.FetchAmount2(),
						PaymentPct2 = rr.FetchAmount2(),
						PaymentPct3 = rr.FetchAmount2(),
						PaymentPct4 = rr.FetchAmount2(),
						PaymentPct5 = rr.FetchAmount2()
					};
					// Each payment plan carries its own goal list, read right after the plan's
					// fixed fields and before the next plan starts.
					int goalCount = rr.FetchInt();
					for (int j = 0; j < goalCount; j++)
					{
						paymentPlan.Goals.Add(new MboProgram.OnePaymentPlan.Goal(){
							MboGoalNid = rr.FetchInt(),
							MboGoalRecName = rr.FetchField(),
							Included = rr.FetchBool()
						});
					}
					MboProgram.PaymentPlans[i] = paymentPlan;
				}
				for (int i = 0; i < MboProgram.ParticipatingEmpNids.Length; i++)
				{
					MboProgram.ParticipatingEmpNids[i] = rr.FetchInt();
				}
				for (int i = 0; i < MboProgram.GoalNids.Length; i++)
				{
					MboProgram.GoalNids[i] = rr.FetchInt();
				}
			}
		}

		public override string ToString()
		{
			return string.Format("{0}: {1} - From={2:d} Thru={3:d} Description={4}", RecKey, RecName, FromDate, ThruDate, Description);
		}
	}

}
