using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// A <see cref="PickAssignment"/>  represents the internal work unit needed to track pallet assignments.  
    /// During a Central-Worker wave process, Case assignments are assigned to Pallets, Pallets are assigned to Workers and Pick Assignments are created.  
    /// Pick Assignments can be modified when Pallets are returned to the queue - for example, when the Pallet is re-assigned a new Worker.
    /// </summary>
    public class PickAssignment : IEquatable<PickAssignment>
    {
        #region Public properties

        /// <summary>
        /// Specifies the type of assignment - for example, Case assignment or Pallet assignment
        /// </summary>
        public ePickAssignmentType Type { get; set; }

        /// <summary>
        /// The database primary key value
        /// </summary>
        public int PickAssignmentNid { get; set; }

        /// <summary>
        /// The Employee that the Case/Pallet is assigned to.
        /// </summary>
        public int AssignedEmpNid { get; set; }

        /// <summary>
        /// The time when the assignment was originally created
        /// </summary>
        public DateTime TimeAssigned { get; set; }

        /// <summary>
        /// The time when the file was started, if at all. A Case/Pallet Assignment has not been started until the worker scans the first Case, and with RF scanners, this value may be NULL if a Pick Session is queued for transmission.
        /// </summary>
        public DateTime? TimeStarted { get; set; }

        /// <summary>
        /// The time when the worker dropped off the assignment. This value is set only after the assignment has been completed. If this value is set, then the assignment is considered completed.
        /// </summary>
        public DateTime? TimeDroppedOff { get; set; }

        /// <summary>
        /// Only used by Voice Pick, this is an Assignment Identifier within an order. It is returned to Voice Pick in the pallet ID. This allows one logical pallet to be assigned to a worker multiple times.  Without this, an order pallet that was started, returned, and then reassigned cannot be distingushed from its prior assignment record.
        /// </summary>
        public int PickSessionID { get; set; }

        public Int32 HandheldPalletNumber { get; set; } 

        #endregion

        #region Constructors & destructors

        /// <summary>
        /// Not callable from outside the class, so instances come only through the full
        /// constructor.
        /// </summary>
        private PickAssignment()
        {
        }


        /// <summary>
        /// Sets every property without checks, so TimeStarted and TimeDroppedOff may be null in any
        /// combination.
        /// </summary>
        public PickAssignment(ePickAssignmentType Type, int PickAssignmentNid, int AssignedEmpNid, 
            DateTime TimeAssigned, DateTime? TimeStarted, DateTime? TimeDroppedOff, int PickSessionID, int handheldPalletNumber)
        {
            this.Type = Type;
            this.PickAssignmentNid = PickAssignmentNid;
            this.AssignedEmpNid = AssignedEmpNid;
            this.TimeAssigned = TimeAssigned;
            this.TimeStarted = TimeStarted;
            this.TimeDroppedOff = TimeDroppedOff;
            this.PickSessionID = PickSessionID;
            this.HandheldPalletNumber = handheldPalletNumber; 
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Hashes the key alone, matching Equals, so PickAssignmentNid must not change while the
        /// assignment is in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return PickAssignmentNid;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PickAssignment);
        }

        public bool Equals(PickAssignment other)
        {
            // Only the key decides equality. Two assignments with the same PickAssignmentNid are
            // equal even when employee, times or session differ.
            return (other != null && other.PickAssignmentNid == this.PickAssignmentNid);
        }

        public XElement ToXElement()
        {
            return this.ToXElement("PickAssignment");
        }

        public XElement ToXElement(string Name)
        {
            // Type is written through ToString, which gives the enum member name. TimeDroppedOff
            // and HandheldPalletNumber are never written, so the element does not show whether the
            // assignment was completed.
            XElement result = new XElement(Name,
                new XAttribute("Type", this.Type),
                new XAttribute("PickAssignmentNid", this.PickAssignmentNid),
                new XAttribute("AssignedEmpNid", this.AssignedEmpNid),
                new XAttribute("TimeAssigned", this.TimeAssigned),
                new XAttribute("PickSessionID", this.PickSessionID)
                );

            // Left out when null because XAttribute rejects a null value. A missing attribute
            // means the pick has not started or its start is not yet known.
            if (this.TimeStarted != null)
                result.Add(new XAttribute("TimeStarted", this.TimeStarted));

            return result;
        }

        #endregion
    }

   
}
