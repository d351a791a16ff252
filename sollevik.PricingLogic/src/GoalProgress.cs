/*
 * Holds one salesperson's goal data, with its customers and goals, and reads and writes it as a
 * tab-separated text stream. Serialize writes a header line, a SalesPerson line, a Customers
 * section and a Goals section, in that order. Deserialize reads the lines back by their first word
 * and rebuilds each goal's tree of GoalGroup nodes, with CustomerGoal entries at the leaves. While
 * reading, GetGoalGroup rolls goal counts up from the leaves to the root. The goal readers look
 * customers up in the dictionary built from the Customers section, so customer lines must come
 * before goal lines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace sollevik.PricingLogic
{
	/// <summary>
	/// A GoalProgress is the ball of wax for the Goal Progress Web Service.  It contains all the data about goals
	/// in one place.
	/// </summary>
	public class GoalProgress
	{
		public static string CurrentVersion { get { return "1.0.0.0"; } }
		public string Version { get; private set; }
		public DateTime CreationTime { get; private set; }
		public double TimeToComputeProgress { get; private set; }
		public GoalEmployee SalesPerson { get; private set; }
		public Dictionary<int, GoalCustomer> Customers { get; private set; }
		public Goal[] Goals { get; private set; }

		/// <summary>
		/// Shared empty instance built by the private constructor: no customers, no goals and a
		/// default GoalEmployee.
		/// </summary>
		public static GoalProgress Zero = new GoalProgress();

		private GoalProgress()
		{
			Version = "0.0.0";
			CreationTime = DateTime.Now;
			TimeToComputeProgress = 0.0;
			SalesPerson = new GoalEmployee();
			Customers = new Dictionary<int, GoalCustomer>();
			Goals = new Goal[0];
		}

		public GoalProgress(string Version, DateTime CreationTime, double TimeToCompute, GoalEmployee Salesperson, IEnumerable<GoalCustomer> Customers, IEnumerable<Goal> Goals)
		{
			this.Version = Version;
			this.CreationTime = CreationTime;
			this.TimeToComputeProgress = TimeToCompute;
			this.SalesPerson = Salesperson;
			// ToDictionary keys customers by CusNid, so a duplicate CusNid in the input throws an
			// ArgumentException.
			this.Customers = Customers.ToDictionary(c => c.CusNid);
			this.Goals = Goals.ToArray();
		}

		/// <summary>
		/// Filters goals lazily. For each goal, GetDetails(this) materializes every CustomerGoal in
		/// its tree, and the goal is kept if any of them belongs to CusNid. The cached per-customer
		/// overload is not used here.
		/// </summary>
		public IEnumerable<Goal> GetGoalsForCustomer(int CusNid)
		{
			return Goals.Where(Goal => Goal.GetDetails(this).Any(x => x.CusNid == CusNid));
		}

		/// <summary>
		/// Reads lines until the end of the stream and dispatches on the first word; a first word
		/// that matches no case is skipped. The section readers consume their own lines from fp, so
		/// those lines never reach this switch. Sections that never appear keep the empty values
		/// set by the private constructor.
		/// </summary>
		public static GoalProgress Deserialize(StreamReader fp)
		{
			GoalProgress Result = new GoalProgress();
			while (true)
			{
				string[] Words = ReadLine(fp);
				if (Words == null)
					break;
				switch (Words[0])
				{
					case "GoalProgress":
						Result.Version = Words[1];
						// Parsing uses the invariant culture, matching how Serialize writes these
						// values.
						Result.CreationTime = DateTime.Parse(Words[2], CultureInfo.InvariantCulture);
						Result.TimeToComputeProgress = Double.Parse(Words[3], CultureInfo.InvariantCulture);
						break;
					case "SalesPerson":
						Result.SalesPerson = ReadSalesPerson(Words);
						break;
					case "Customers":
						// ToDictionary forces the lazy ReadCustomers to read all its lines now,
						// before the loop reads again. Only the count in Words[1] is used; the
						// column-name field after it is ignored.
						Result.Customers = ReadCustomers(Int32.Parse(Words[1], CultureInfo.InvariantCulture), fp).ToDictionary(x => x.CusNid);
						break;
					case "Goals":
						// Must follow the Customers section, because each 'c' line is looked up in
						// Result.Customers and a missing CusNid makes the dictionary indexer throw
						// KeyNotFoundException. ToArray reads all goals before the loop continues.
						Result.Goals = ReadGoals(Int32.Parse(Words[1], CultureInfo.InvariantCulture), Result.Customers, fp).ToArray();
						break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Writes the sections in the order Deserialize needs: header, salesperson, customers, then
		/// goals. It flushes fp but leaves it open.
		/// </summary>
		public void Serialize(StreamWriter fp)
		{
			// Values are written with the invariant culture's default formatting.
			fp.WriteLine(String.Format(CultureInfo.InvariantCulture, "GoalProgress\t{0}\t{1}\t{2}", Version, CreationTime, TimeToComputeProgress));
			WriteSalesPerson(SalesPerson, fp);
			WriteCustomers(Customers.Values, fp);
			WriteGoals(Goals, fp);
			fp.Flush();
		}

		#region Reading Serialized Data

		#region Reading just the raw lines
		static string[] ReadLine(StreamReader fp)
		{
			string Line = fp.ReadLine();
			if (Line == null)
				return null;
			// Returns null only at the end of the stream; any other line, even an empty one,
			// splits into at least one word.
			return Line.Split('\t');
		}

		/// <summary>
		/// Enumerate <paramref name="n"/> lines from a <paramref name="fp"/> and return them as words
		/// </summary>
		static IEnumerable<string[]> ReadNLines(int n, StreamReader fp)
		{
			// Counts down from n and yields exactly n results; if the stream ends first, the
			// remaining results are null.
			for ( ; n-- > 0; )
				yield return ReadLine(fp);
		}
		#endregion

		#region Reading Salesperson
		/// <summary>
		/// Read the <see cref="GoalEmployee"/> data points.
		/// </summary>
		static GoalEmployee ReadSalesPerson(string[] x)
		{
			// Field order matches WriteSalesPerson: index 0 is the 'SalesPerson' tag, then EmpNid,
			// RecKey, RecName, Email, PhoneNumber and WhseNid.
			return new GoalEmployee { EmpNid = Int32.Parse(x[1], CultureInfo.InvariantCulture), RecKey = x[2], RecName = x[3], Email = x[4], PhoneNumber = x[5], WhseNid = Int32.Parse(x[6], CultureInfo.InvariantCulture) };
		}
		#endregion

		#region Reading Customers
		static IEnumerable<GoalCustomer> ReadCustomers(int NumberOfCustomers, StreamReader fp)
		{
			// Lazy: lines are read only as the result is enumerated, so the caller must enumerate
			// it fully before reading anything else from fp. Columns follow WriteCustomers, with
			// numbers in the invariant culture.
			return ReadNLines(NumberOfCustomers, fp).Select(x => new GoalCustomer
			{
				CusNid = Int32.Parse(x[0], CultureInfo.InvariantCulture),
				RecKey = x[1],
				RecName = x[2],
				ShipAdr2 = x[3],
				ShipLatitude = double.Parse(x[4], CultureInfo.InvariantCulture),
				ShipLongitude = double.Parse(x[5], CultureInfo.InvariantCulture),
			});
		}
		#endregion

		#region Reading Goals
		static IEnumerable<Goal> ReadGoals(int NumberOfGoals, IDictionary<int, GoalCustomer> Customers, StreamReader fp)
		{
			for ( ; NumberOfGoals-- > 0; )
				yield return ReadGoal(fp, Customers);
		}

		static Goal ReadGoal(StreamReader fp, IDictionary<int, GoalCustomer> Customers)
		{
			string[] Line = ReadLine(fp);
			if (Line[0] != "Goal")
				throw new Exception("Invalid Goal file format");
			// o walks the fields from left to right. The goal line holds a variable number of key
			// captions, so every position after the caption count is taken relative to o.
			int o = 1;
			int GoalNid = Int32.Parse(Line[o++], CultureInfo.InvariantCulture);
			string RecKey = Line[o++];
			string RecName = Line[o++];
			GoalBasis GoalBasis = GoalBasis.Deserialize(Line[o++]);
			int NbrGoalKeys = Int32.Parse(Line[o++], CultureInfo.InvariantCulture);
			string[] GoalKeyCaptions = new string[NbrGoalKeys];
			// With zero captions, the writer's String.Join still leaves one empty field, so that
			// field is skipped. Example: with two captions they sit at indexes 6 and 7 and
			// FromDate at 8; with none, index 6 is empty and FromDate is at 7.
			if (GoalKeyCaptions.Length == 0)
				o++;
			else
			{
				for (int i = 0; i < GoalKeyCaptions.Length; i++)
					GoalKeyCaptions[i] = Line[o++];
			}
			// Dates use the fixed yyyyMMdd pattern that WriteGoal writes, so reading them does not
			// depend on culture.
			DateTime FromDate = DateTime.ParseExact(Line[o++], "yyyyMMdd", CultureInfo.InvariantCulture);
			DateTime ThruDate = DateTime.ParseExact(Line[o++], "yyyyMMdd", CultureInfo.InvariantCulture);
			DateTime BaseFromDate = DateTime.ParseExact(Line[o++], "yyyyMMdd", CultureInfo.InvariantCulture);
			DateTime BaseThruDate = DateTime.ParseExact(Line[o++], "yyyyMMdd", CultureInfo.InvariantCulture);
			string Description = Line[o++];
			int SellingDaysUsed = Int32.Parse(Line[o++], CultureInfo.InvariantCulture);
			int SellingDaysRemaining = Int32.Parse(Line[o++], CultureInfo.InvariantCulture);
			bool IsSalespersonSpecific = Boolean.Parse(Line[o++]);
			bool IsCustomerSpecific = Boolean.Parse(Line[o++]);
			GoalGroup Group = new GoalGroup(null);
			// The root group has no key and no parent. Its lines run from here to the 'x' that
			// WriteGoal writes after the last child group.
			GetGoalGroup(Group, GoalKeyCaptions, Customers, fp, 0);
			Goal Result = new Goal
			{
				GoalNid = GoalNid,
				RecKey = RecKey,
				RecName = RecName,
				Description = Description,
				KeyCaptions = GoalKeyCaptions,
				FromDate = FromDate,
				ThruDate = ThruDate,
				Group = Group,
				BaseFromDate = BaseFromDate,
				BaseThruDate = BaseThruDate,
				GoalBasis = GoalBasis,
				SellingDaysRemaining = SellingDaysRemaining,
				SellingDaysUsed = SellingDaysUsed,
				IsCustomerSpecific = IsCustomerSpecific,
				IsSalespersonSpecific = IsSalespersonSpecific,
			};
			return Result;
		}

		/// <summary>
		/// Reads one group's body recursively: 'g' plus a key value starts a child group read at
		/// Depth + 1, 'c' plus a CusNid adds a customer goal, and 'x' ends this group. After the
		/// loop it checks the group's shape and fills its totals from its own customer goals or
		/// from its children. The children are already totaled by then, so totals build from the
		/// bottom up.
		/// </summary>
		static void GetGoalGroup(GoalGroup Group, string[] KeyCaptions, IDictionary<int, GoalCustomer> Customers, StreamReader fp, int Depth)
		{
			for ( ; ; )
			{
				string[] Line = ReadLine(fp);
				// Done when a line starts with 'x'
				if (Line[0][0] == 'x')
					break;
				if (Line[0][0] == 'g') // Its a group
				{
					GoalGroup Child = new GoalGroup(Group);
					Child.KeyValue = Line[0].Substring(1);
					Child.KeyCaption = String.Empty;
					// A child read at Depth d takes caption d, so first-level groups get
					// KeyCaptions[0]. Levels beyond the end of the caption list keep an empty
					// caption.
					if (Depth >= 0 && Depth < KeyCaptions.Length)
						Child.KeyCaption = KeyCaptions[Depth];
					GetGoalGroup(Child, KeyCaptions, Customers, fp, Depth + 1);
					if (Group.Children == null)
						Group.Children = new List<GoalGroup>();
					Group.Children.Add(Child);
				}
				else if (Line[0][0] == 'c') // It's a CustomerGoal
				{
					if (Group.CustomerGoals == null)
						Group.CustomerGoals = new Dictionary<int, CustomerGoal>();
					// The CusNid after 'c' must exist in Customers. Missing trailing fields leave
					// Base, Actual and Goal at zero, which matches the short 'c' lines
					// WriteGoalLines writes for all-zero entries. A repeated CusNid within one
					// group replaces the earlier entry.
					CustomerGoal cg = new CustomerGoal(Group, Customers[Int32.Parse(Line[0].Substring(1), CultureInfo.InvariantCulture)]);
					if (Line.Length > 1)
						cg.Base = Double.Parse(Line[1], CultureInfo.InvariantCulture);
					if (Line.Length > 2)
						cg.Actual = Double.Parse(Line[2], CultureInfo.InvariantCulture);
					if (Line.Length > 3)
						cg.Goal = Int32.Parse(Line[3], CultureInfo.InvariantCulture);
					Group.CustomerGoals[cg.CusNid] = cg;
				}
				else
				{
					throw new Exception(String.Format("Data format error (A), expected to start with an 'x', 'g' or 'c' at line[0] and instead have '{0}'", Line[0]));
				}
			}
			// Now we can compute a few things
			if (Group.Children.Any() && Group.CustomerGoals.Any())
				throw new Exception("Data format error (B)");
			// Together with the check above, this means a group holds either child groups or
			// customer goals, not both, and only the root at Depth 0 may hold neither.
			// WriteGoalLines omits empty groups, in line with the second rule.
			if (!Group.Children.Any() && !Group.CustomerGoals.Any() && Depth > 0)
				throw new Exception("Data format error (C)");
			Group.Children.TrimExcess();
			// For a leaf, QtyToDo sums the integer Goal values and QtyDone sums Actual. Both are
			// zero for a group that has only children.
			Group.QtyToDo = Group.CustomerGoals.Values.Sum(x => x.Goal);
			Group.QtyDone = Group.CustomerGoals.Values.Sum(x => x.Actual);
			if (Group.CustomerGoals.Any())
			{
				Group.NbrGoalsToDo = 1;
				// A leaf counts as one goal, and it is done only when its actuals reach its total
				// goal. Example: Goals 5 and 3 give QtyToDo 8; Actuals 4.5 and 2 give QtyDone 6.5,
				// which is below 8, so NbrGoalsDone is 0.
				Group.NbrGoalsDone = (Group.QtyDone < Group.QtyToDo) ? 0 : 1;
			}
			// If this node has child nodes, add all their up for the child nodes above this node
			if (Group.Children.Any())
			{
				// The recursive call has already read and totaled each child, so these sums count
				// the leaves beneath this node. Example: three leaf children, two of them met,
				// give NbrGoalsToDo 3 and NbrGoalsDone 2.
				Group.NbrGoalsToDo = Group.Children.Sum(x => x.NbrGoalsToDo);
				Group.NbrGoalsDone = Group.Children.Sum(x => x.NbrGoalsDone);
			}
		}
		#endregion
		#endregion

		#region Write out serialized data

		#region Writing SalesPerson
		static void WriteSalesPerson(GoalEmployee x, StreamWriter fp)
		{
			fp.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", "SalesPerson",
				x.EmpNid,
				x.RecKey,
				x.RecName,
				x.Email,
				x.PhoneNumber,
				x.WhseNid
			);
		}
		#endregion

		#region Writing Customers
		static void WriteCustomers(IEnumerable<GoalCustomer> Customers, StreamWriter fp)
		{
			// Customers are written sorted by RecName. The reader keys them by CusNid, so this
			// order has no effect on reading back.
			GoalCustomer[] Custs = Customers.OrderBy(c => c.RecName).ToArray();
			// The count tells the reader how many customer lines follow; the reader does not parse
			// the column list written after it.
			fp.WriteLine("Customers\t{0}\t{1}", Custs.Length, "CusNid,RecKey,RecName,ShipAdr2,ShipLatitude,ShipLongitude");
			foreach (GoalCustomer Cust in Custs)
			{
				fp.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
					Cust.CusNid,
					Cust.RecKey,
					Cust.RecName,
					Cust.ShipAdr2,
					Cust.ShipLatitude,
					Cust.ShipLongitude));
			}
		}
		#endregion

		#region Writing Goals
		static void WriteGoals(Goal[] Goals, StreamWriter fp)
		{
			fp.WriteLine("Goals\t{0}", Goals.Length);
			foreach (Goal x in Goals)
				WriteGoal(x, fp);
		}

		static void WriteGoal(Goal Goal, StreamWriter fp)
		{
			// Field positions must stay in step with ReadGoal. Key captions are joined with tabs
			// into field 6, so each caption becomes its own field, and an empty caption list still
			// leaves one empty field.
			fp.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7:yyyyMMdd}\t{8:yyyyMMdd}\t{9:yyyyMMdd}\t{10:yyyyMMdd}\t{11}\t{12}\t{13}\t{14}\t{15}",
				"Goal",
				Goal.GoalNid,
				Goal.RecKey,
				Goal.RecName,
				Goal.GoalBasis.Serialize(),
				Goal.KeyCaptions.Length,
				String.Join("\t", Goal.KeyCaptions),
				Goal.FromDate,
				Goal.ThruDate,
				Goal.BaseFromDate,
				Goal.BaseThruDate,
				Goal.Description,
				Goal.SellingDaysUsed,
				Goal.SellingDaysRemaining,
				Goal.IsSalespersonSpecific,
				Goal.IsCustomerSpecific
				));
			// Only the root's child groups are written, each through WriteGoalLines. The trailing
			// 'x' closes the root group for GetGoalGroup.
			foreach (GoalGroup Child in Goal.Group.Children)
				WriteGoalLines(Child, fp);
			fp.WriteLine("x");
		}

		static void WriteGoalLines(GoalGroup Group, StreamWriter fp)
		{
			// A group with neither children nor customer goals produces no lines at all, since the
			// reader rejects an empty non-root group.
			if (Group.Children.Any() || Group.CustomerGoals.Any())
			{
				fp.WriteLine("g{0}", Group.KeyValue);
				foreach (GoalGroup Child in Group.Children)
					WriteGoalLines(Child, fp);
				foreach (CustomerGoal cg in Group.CustomerGoals.Values)
				{
					// An all-zero entry is written as just the tag and CusNid; the reader restores
					// zeros for the missing fields.
					if (cg.Base == 0.0 && cg.Actual == 0.0 && cg.Goal == 0)
						fp.WriteLine("c{0}", cg.CusNid);
					else
						fp.WriteLine(String.Format(CultureInfo.InvariantCulture, "c{0}\t{1}\t{2}\t{3}", cg.CusNid, cg.Base, cg.Actual, cg.Goal));
				}
				fp.WriteLine("x");
			}
		}
		#endregion
		#endregion

		#region Data Classes
		public class GoalCustomer
		{
			public int CusNid { get; set; }
			public string RecKey { get; set; }
			public string RecName { get; set; }
			public string ShipAdr2 { get; set; }
			public double ShipLatitude { get; set; }
			public double ShipLongitude { get; set; }

			public override string ToString()
			{
				return String.Format("{0}: {1} - {2}", RecKey, RecName, ShipAdr2);
			}
		}

		public class GoalEmployee
		{
			public int WhseNid { get; set; }
			public int EmpNid { get; set; }
			public string RecKey { get; set; }
			public string RecName { get; set; }
			public string PhoneNumber { get; set; }
			public string Email { get; set; }
		}

		/// <summary>
		/// Contains all the data for an individual goal that is needed for drilldown into Goal Progress.
		/// </summary>
		public class Goal
		{
			public GoalProgress Parent { get; set; }
			public GoalGroup Group { get; set; }

			public GoalBasis GoalBasis { get; set; }
			public int GoalNid { get; set; }
			public string RecKey { get; set; }
			public string RecName { get; set; }
			public string Description { get; set; }
			public DateTime FromDate { get; set; }
			public DateTime ThruDate { get; set; }
			public string[] KeyCaptions { get; set; }
			public DateTime BaseFromDate { get; set; }
			public DateTime BaseThruDate { get; set; }
			public int SellingDaysUsed { get; set; }
			public int SellingDaysRemaining { get; set; }
			public bool IsSalespersonSpecific { get; set; }
			public bool IsCustomerSpecific { get; set; }

			/// <summary>
			/// Dictionary of goal details for each customer.
			/// </summary>
			private Dictionary<int, IList<CustomerGoal>> GoalDetailsByCustomer = new Dictionary<int, IList<CustomerGoal>>();

			/// <summary>
			/// Caches the result for each customer on the first call, so later calls return the
			/// same list even if the group tree changes afterwards.
			/// </summary>
			public IList<CustomerGoal> GetDetails(GoalProgress data, int cusNid)
			{
				if (!this.GoalDetailsByCustomer.ContainsKey(cusNid))
				{
					this.GoalDetailsByCustomer.Add(cusNid, this.Group.EnumerateGoals(data.Customers, cusNid).ToArray());
				}

				return this.GoalDetailsByCustomer[cusNid];
			}

			/// <summary>
			/// Not cached: each call walks the whole tree and builds a new array of every
			/// CustomerGoal.
			/// </summary>
			public IList<CustomerGoal> GetDetails(GoalProgress data)
			{
				return this.Group.EnumerateGoals(data.Customers).ToArray();
			}
		}

		/// <summary>
		/// Contains an individual goal detail line's data for a salesperson.
		/// 
		/// A GoalLine is at the group level of the hierarchy. It's the leaf nodes of the group tree that contain all the values to make a line.
		/// </summary>
		public class GoalLine
		{
			public string[] KeyValues { get; set; }
			/// <summary>
			/// Joins the key values with ' :: '; for example, 'East' and 'Tools' give 'East ::
			/// Tools'.
			/// </summary>
			public string GroupKey { get { return String.Join(" :: ", KeyValues); } }
			public GoalCustomer Customer { get; set; }
			public double Base { get; set; }
			public double Actual { get; set; }
			public int Goal { get; set; }
		}

		/// <summary>
		/// A <see cref="CustomerGoal"/> is a leaf node of the Group, describing the Qty and amount for that Customer
		/// for the key values described by the Parent.
		/// </summary>
		public class CustomerGoal
		{
			public string CustomerName { get { return this.Customer.RecName; } }
			public double Base { get; set; }
			public double Actual { get; set; }
			public int Goal { get; set; }
			public int CusNid { get { return this.Customer.CusNid; } }
			public GoalCustomer Customer { get; private set; }
			public GoalGroup Parent { get; private set; }

			/// <summary>
			/// Path text comes from the parent group, so every CustomerGoal in one group shares the
			/// same path.
			/// </summary>
			public IEnumerable<string> PathValues { get { return this.Parent.PathValues; } }
			public string FormattedPath { get { return this.Parent.FormattedPath; } }

			/// <summary>
			/// Only constructor for a CustomerGoal
			/// </summary>
			public CustomerGoal(GoalGroup Parent, GoalCustomer Customer)
			{
				this.Parent = Parent;
				this.Customer = Customer;
			}

			public override string ToString()
			{
				return String.Format("{0} / {1} / B={2} A={3} G={4}", this.FormattedPath, this.CusNid, this.Base, this.Actual, this.Goal);
			}
		}

		public class GoalGroup
		{
			public enum eNodeType { GroupOfGoals, LeafWithGoal, }
			public eNodeType NodeType
			{
				get
				{
					if (this.CustomerGoals == null)
						return eNodeType.GroupOfGoals;
					return eNodeType.LeafWithGoal;
				}
			}
			public string KeyValue { get; set; }
			public string KeyCaption { get; set; }
			/// <summary>
			/// GetPathNodes yields the root first, and Skip(1) drops the keyless root. Example:
			/// root, then 'East', then an empty key with caption 'Product' gives 'East' and
			/// 'Product: None', so FormattedPath is 'East | Product: None'.
			/// </summary>
			public IEnumerable<string> PathValues { get { return GetPathNodes().Skip(1).Select(p => p.FormatKey()); } }
			public string FormattedPath { get { return String.Join(" | ", PathValues.ToArray()); } }
			public int QtyToDo { get; set; }
			public double QtyDone { get; set; }
			public int NbrGoalsToDo { get; set; }
			public int NbrGoalsDone { get; set; }
			public List<GoalGroup> Children { get; set; }
			public Dictionary<int, CustomerGoal> CustomerGoals { get; set; }
			public GoalGroup Parent { get; private set; }

			public override string ToString()
			{
				if (this.CustomerGoals != null)
					return String.Format("{0}: ToDo={1} Done={2} NodeType={3}", this.KeyValue, this.QtyToDo, this.QtyDone, this.NodeType);
				return String.Format("{0}: ToDo={1} Done={2} NodeType={3}", this.KeyValue, this.NbrGoalsToDo, this.NbrGoalsDone, this.NodeType);
			}

			/// <summary>
			/// A null or empty key shows as 'Caption: None', or as 'None' when the caption is also
			/// empty.
			/// </summary>
			private string FormatKey()
			{
				if (String.IsNullOrEmpty(KeyValue))
				{
					if (!String.IsNullOrEmpty(KeyCaption))
						return String.Format("{0}: None", KeyCaption);
					return "None";
				}
				return KeyValue;
			}

			/// <summary>
			/// Used by the deserializer to start a sub node.
			/// </summary>
			public GoalGroup(GoalGroup Parent)
			{
				this.Parent = Parent;
				this.Children = new List<GoalGroup>();
				this.CustomerGoals = new Dictionary<int, CustomerGoal>();
			}

			/// <summary>
			/// Recurses up through Parent before yielding itself, so nodes come out root first and
			/// this node last.
			/// </summary>
			public IEnumerable<GoalGroup> GetPathNodes()
			{
				if (this.Parent != null)
				{
					foreach (GoalGroup node in this.Parent.GetPathNodes())
						yield return node;
				}
				yield return this;
			}

			/// <summary>
			/// This enumerates all the <see cref="CustomerGoals"/> in either the Group or Groups beneath it. If cusNid is not null then it 
			/// will only enumerate the CustomerGoal for the specified customer Nid.
			/// </summary>
			/// <param name="cusNid">Either null, to enumerate all CustomeerGoal in this Group and below, or the specific customer Nid to enumerate all matching CustomerGoal in this Group.</param>
			public IEnumerable<CustomerGoal> EnumerateGoals(Dictionary<int, GoalCustomer> Customers, int? cusNid = null)
			{
				// Depth-first: all customer goals of the child groups come before this group's own
				// entries.
				if (this.Children != null)
				{
					foreach (GoalGroup Child in this.Children)
						foreach (CustomerGoal x in Child.EnumerateGoals(Customers, cusNid))
							yield return x;
				}
				if (this.CustomerGoals != null)
				{
					// With cusNid set, each group yields at most one entry, since CustomerGoals is
					// keyed by CusNid.
					if (cusNid.HasValue)
					{
						CustomerGoal cg;
						if (this.CustomerGoals.TryGetValue(cusNid.Value, out cg))
							yield return cg;
					}
					else
					{
						foreach (CustomerGoal x in this.CustomerGoals.Values)
							yield return x;
					}
				}
			}
		}
		#endregion
	}
}
