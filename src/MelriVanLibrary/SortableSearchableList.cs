/*
 * Extends BindingList with sorting by any property and a linear search, so that grids bound to the
 * list can sort columns and IBindingList.Find works. Three fields hold the sort state that the
 * Core properties report, and each sort raises a Reset so that bound views reload the whole list.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace MelriVanLibrary
{
    public class SortableSearchableList<T> : BindingList<T>
    {
        private bool isSorted = false;
        private PropertyDescriptor sortProperty = null;
        private ListSortDirection sortDirection = ListSortDirection.Ascending;

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool SupportsSearchingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return isSorted; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return sortProperty; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return sortDirection; }
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // The cast holds for a list built with the default constructor, whose backing store is
            // a List<T>. Sorting it in place raises no per-item change events.
            List<T> items = (List<T>)this.Items;
            int sign = (direction == ListSortDirection.Ascending) ? 1 : -1;
            items.Sort(delegate(T x, T y)
            {
                // Values are compared through IComparable, and a sign of -1 flips each result for
                // descending order. List.Sort isn't stable, so items with equal values may swap
                // places.
                return sign * Comparer.Default.Compare(prop.GetValue(x), prop.GetValue(y));
            });

            sortProperty = prop;
            sortDirection = direction;
            isSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            // Clears only the flags, and the items keep their current order.
            isSorted = false;
            sortProperty = null;
        }

        protected override int FindCore(PropertyDescriptor prop, object key)
        {
            for (int i = 0; i < Count; i++)
            {
                // Static Equals accepts null on either side. The first matching index is returned,
                // or -1 if none matches.
                if (Equals(prop.GetValue(this[i]), key)) return i;
            }
            return -1;
        }
    }
}
