namespace sollevik.PricingLogic
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	/// <summary>
	/// Base Class that provides a framework for NotifyPropertyChanged, and tracking changes to properties
    /// </summary>
    public class PropertyChangedBaseClass : INotifyPropertyChanged
    {
        private bool TrackingChangesForSQLPosting = false;

        private PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// Tells us which properties changed, and whether they changed at all.
        /// Contains PropertyName as key, and Bool (True) as value
        /// </summary>
        private Dictionary<string, bool> changedFlags = null;

        /// <summary>
        /// Tells the class object to start tracking changes for posting changes to SQL.
        /// </summary>
        public void StartTrackingChangesForSQLPosting()
        {
            this.TrackingChangesForSQLPosting = true;

            // Discarding the flags here means changes made before tracking started, such as while
            // loading, are never reported.
            this.changedFlags = null;
        }

        /// <summary>
        /// Event that is fired when the value of any of the properties is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks the instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                propertyChangedHandler += value;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                propertyChangedHandler -= value;
            }
        }

        /// <summary>
        /// Returns a list of property names that have been changed since the object was first created or tracking was turned on
        /// </summary>
        public IEnumerable<string> ChangedProperties
        {
            get
            {
                // Callers get an empty sequence rather than null when nothing changed.
                if (this.changedFlags != null)
                    return this.changedFlags.Keys;
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// True if ANY property has been changed but those changes have not been posted to SQL.  
        /// Setting this to false resets ChangedProperties list to empty list.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return (this.changedFlags != null);
            }
            internal set
            {
                // Only a reset is allowed, because true would have no property names to record.
                if (value == true)
                {
                    Exception ex = new Exception("You can only set HasChanges to false");
                    throw ex; ;
                }
                else
                {
                    this.changedFlags = null;
                }
            }
        }

        /// <summary>
        /// Returns Boolean if property has been changed
        /// </summary>
        public bool IsChanged(String PropertyName)
        {
            return (this.changedFlags != null && this.changedFlags.ContainsKey(PropertyName));
        }

        /// <summary>
        /// Intended for use to cause bindings to update that would not normally get updated, for instance when an instance method is calculated, but based upon properties that have changed.
        /// </summary>
        protected void NotifyDisplayPropertyChanged(string propertyName)
        {
            // Nothing is recorded here, so refreshing a calculated display value never marks the
            // object as changed.
            if (this.propertyChangedHandler != null)
            {
                this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called by a property, or other event to set off the PropertyChanged event that is monitored.
        /// IF TrackingChangesForSQLPosting has been set to true, it will track the change, and provide a dirty flag.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // When tracking is off, listeners are still notified, but nothing is recorded.
            if (this.TrackingChangesForSQLPosting == true)
            {
                // The first recorded change after tracking starts or after a reset flips
                // HasChanges from false to true, so listeners get a HasChanges notice once, before
                // the property's own notice.
                if (this.changedFlags == null)
                {
                    this.changedFlags = new Dictionary<string, bool>();
                    if (this.propertyChangedHandler != null)
                    {
                        this.propertyChangedHandler(this, new PropertyChangedEventArgs("HasChanges"));
                    }
                }

                // Assigning through the indexer lets a property change repeatedly and still hold a
                // single entry.
                this.changedFlags[propertyName] = true;
            }

            if (this.propertyChangedHandler != null)
            {
                this.propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
