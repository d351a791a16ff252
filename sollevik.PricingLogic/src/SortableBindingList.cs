using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// A BindingList that a bound grid can sort by clicking a column: the items are reordered
    /// in place by the property's values (IComparable, nulls first) and one Reset is raised.
    /// RemoveSort leaves the current order as it is.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool isSorted;
        private PropertyDescriptor sortProperty;
        private ListSortDirection sortDirection = ListSortDirection.Ascending;

        protected override bool SupportsSortingCore { get { return true; } }
        protected override bool IsSortedCore { get { return isSorted; } }
        protected override PropertyDescriptor SortPropertyCore { get { return sortProperty; } }
        protected override ListSortDirection SortDirectionCore { get { return sortDirection; } }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            var items = this.Items;

            // A stable sort, so rows with equal values keep their relative order.
            var sorted = new List<KeyValuePair<int, T>>();
            for (int i = 0; i < items.Count; i++)
                sorted.Add(new KeyValuePair<int, T>(i, items[i]));
            sorted.Sort((x, y) =>
            {
                int result = Comparer.Default.Compare(prop.GetValue(x.Value), prop.GetValue(y.Value));
                if (direction == ListSortDirection.Descending)
                    result = -result;
                return result != 0 ? result : x.Key.CompareTo(y.Key);
            });
            for (int i = 0; i < items.Count; i++)
                items[i] = sorted[i].Value;

            this.sortProperty = prop;
            this.sortDirection = direction;
            this.isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            this.isSorted = false;
            this.sortProperty = null;
        }
    }
}
