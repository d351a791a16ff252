using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace sollevik
{
    /// <summary>
    /// Represents a collection of object Changes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    public class DeltaSet<T, U>
    {
        /// <summary>
        /// Gets a collection of all tracked changes
        /// </summary>
        public ICollection<Delta<T, U>> AllChanges { get; private set; }

        /// <summary>
        /// Gets a collection of deleted originals
        /// </summary>
        public IEnumerable<T> Deletions { get { return AllChanges.Where(x => x.New == null).Select(x => x.Old); } }

        /// <summary>
        /// Gets a collection of added value
        /// </summary>
        public IEnumerable<U> Additions { get { return AllChanges.Where(x => x.Old == null).Select(x => x.New); } }

        /// <summary>
        /// Gets a collection of values that exist in the original set and have been updated
        /// </summary>
        public IEnumerable<Delta<T, U>> Updates { get { return AllChanges.Where(x => x.Old != null && x.New != null); } }

        public DeltaSet(ICollection<Delta<T, U>> Changes)
        {
            AllChanges = Changes;
        }
    }

    /// <summary>
    /// Represents an Old and New version of a given value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="U"></typeparam>
    public class Delta<T, U>
    {
        public T Old { get; internal set; }
        public U New { get; internal set; }
    }

    /// <summary>
    /// Builds a DeltaSet by pairing items from an old and a new collection that share a key. Items
    /// with no partner end up with only Old or only New set.
    /// </summary>
    public static class DeltaSet
    {
		public static DeltaSet<T, T> GetAddedExistingDeleted<T>(IEnumerable<T> Old, IEnumerable<T> New)
		{
			// When T implements IIdentifiable, items are matched by ID. Otherwise the item itself
			// is the dictionary key, so matching relies on T's Equals and GetHashCode.
			var isIdentifiable = typeof(IIdentifiable).IsAssignableFrom(typeof(T));
			Func<T, object> idSelector = isIdentifiable
				? new Func<T, object>(x => ((IIdentifiable)x).ID)
				: new Func<T, object>(x => x);
			return GetAddedExistingDeleted<T>(Old, New, idSelector);
		}

	    public static DeltaSet<T, T> GetAddedExistingDeleted<T>(IEnumerable<T> Old, IEnumerable<T> New, Func<T, object> IDSelector)
		{
			// The same selector keys both sides, so old and new keys must be comparable values.
			return GetAddedExistingDeleted<T, T>(Old, IDSelector, New, IDSelector);
		}

		/// <summary>
		/// Gets new additions, existing changes and deleted entities
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="Old">Original collection</param>
		/// <param name="New">New collection</param>
		/// <returns></returns>
		public static DeltaSet<T, U> GetAddedExistingDeleted<T, U>(IEnumerable<T> Old, Func<T, object> OldIDSelector, IEnumerable<U> New, Func<U, object> NewIDSelector)
        {
			// Keys are objects, so IDs are compared with Equals; boxed ints with equal values
			// match. A selector that returns null makes Dictionary throw ArgumentNullException.
			var dict = new Dictionary<object, Delta<T, U>>();

			//Add New 
			foreach (var o in New)
			{ //key by id
				var id = NewIDSelector(o);
				Delta<T, U> value;
				// If the same key appears twice within one collection, the later item overwrites
				// the earlier one in the same Delta and the earlier item is dropped.
				if (!dict.TryGetValue(id, out value))
				{
					dict[id] = value = new Delta<T, U>();
				}
				value.New = o; //Add new o
			}

			//Existing, Deleted
			foreach (var o in Old)
			{ // key by id
				var id = OldIDSelector(o);
				Delta<T, U> value;
				if (!dict.TryGetValue(id, out value))
				{
					dict[id] = value = new Delta<T, U>();
				}
				value.Old = o; //Add old o
			}

			// Classification relies on null meaning "absent": Additions are entries with no Old,
			// Deletions are entries with no New, and Updates have both.
			return new DeltaSet<T, U>(dict.Values);
        }
    }

    public static class BindingListExtensions
    {
        /// <summary>
        /// Update BindingList with set changes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="List"></param>
        /// <param name="Items"></param>
        /// <returns>True if List was updated</returns>
        public static bool UpdateWith<T>(this BindingList<T> List, IEnumerable<T> Items) where T : IUpdatable<T>
		{
			// Deleted items are removed by default.
			return List.UpdateWith(DeltaSet.GetAddedExistingDeleted(List, Items), true);
        }

        /// <summary>
        /// Update BindingList with set changes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="List"></param>
        /// <param name="Items"></param>
        /// <param name="RemoveDeleted"></param>
        /// <returns></returns>
        public static bool UpdateWith<T>(this BindingList<T> List, IEnumerable<T> Items, bool RemoveDeleted) where T : IUpdatable<T>
		{
			return List.UpdateWith(DeltaSet.GetAddedExistingDeleted(List, Items), RemoveDeleted);
        }

        /// <summary>
        /// Update BindingList with set changes
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="List"></param>
        /// <param name="Deltas"></param>
        /// <param name="RemoveDeleted"></param>
        /// <returns></returns>
        public static bool UpdateWith<T>(this BindingList<T> List, DeltaSet<T, T> Deltas, bool RemoveDeleted) where T : IUpdatable<T>
        {
            // Events are suspended so each Add and Remove raises no ListChanged of its own. The
            // finally block restores them and issues one ResetBindings, even if an exception is
            // thrown partway.
            try
            {
                List.RaiseListChangedEvents = false;
                var change = false;

                foreach (var item in Deltas.Additions)
                {
                    change = true;
                    List.Add(item);
                }
                // Updates are applied in place to the instance already in the list (Old); the New
                // object is never inserted. The bool returned by UpdateWith is taken as whether
                // anything changed.
                foreach (var item in Deltas.Updates)
                {
                    change |= item.Old.UpdateWith(item.New);
                }

                if (RemoveDeleted)
                {
                    foreach (var item in Deltas.Deletions)
                    {
                        // Remove returns false when the item is no longer in the list, which
                        // leaves change as it was.
                        change |= List.Remove(item);
                    }
                }

                return change;
            }
            finally
            {
                List.RaiseListChangedEvents = true;
                // Runs even when nothing changed, so bound controls always refresh once.
                List.ResetBindings();
            }
        }

        /// <summary>
        /// Clears existing items and adds new items
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="List"></param>
        /// <param name="Items"></param>
        public static void Overwrite<T>(this BindingList<T> List, IEnumerable<T> Items) where T : IUpdatable<T>
        {
            try
            {
                List.RaiseListChangedEvents = false;
                // Clear and the Adds raise no individual events; bindings get a single reset in
                // finally.
                List.Clear();


                foreach (var item in Items)
                {
                    List.Add(item);
                }
            }
            finally
            {
                List.RaiseListChangedEvents = true;
                List.ResetBindings();
            }
        }
    }
}
