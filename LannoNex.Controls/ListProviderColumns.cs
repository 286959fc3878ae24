#pragma warning disable 1591

namespace LannoNex.Controls
{
    using System;
    using LannoNex.Diagnostics;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// This class keeps IListColumn items ordered by DisplayIndex. After Sort or
    /// AlignDisplayIndexes, the position of each column in the list equals its DisplayIndex.
    /// </summary>
    public class ListProviderColumns : List<IListColumn>
    {
        bool indexesAligned = false;

        public ListProviderColumns() : base()
        {
        }

        /// <summary>
        /// Adding a column that doesn't have display index defined will add the column and set
        /// the display position to the last column, the columns aren't sorted after adding either
        /// so if a sort is desired afterwards use the Sort() method
        /// </summary>
        /// <param name="column">The column to add</param>
        new public void Add(IListColumn column)
        {
            const string methodName = "ListProviderColumns::Add";
            Logger.MethodStart(methodName);

            // A negative DisplayIndex is taken to mean the index is missing, and the column is
            // placed after the current last column. For example, with 3 columns present it gets
            // index 3.
            if (column.DisplayIndex < 0)
            {
                //notify of the programming error
                column.DisplayIndex = this.Count;
                Logger.Write(methodName + " - set the displayIndex of column: " + column.Name, TraceLevel.Error);
            }
            base.Add(column);
            // Adding a column can break the rule that list position equals display index, so the
            // next reorder aligns the indexes again first.
            indexesAligned = false;

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Sorts the list of column on the display index property.  The standard Sort() method 
        /// causes issues because you can't sort on two values at once.  The DisplayIndexes are
        /// aligned after the sort.
        /// </summary>
        new public void Sort()
        {
            const string methodName = "ListProviderColumns::Sort";
            Logger.MethodStart(methodName);

            //sort on display index
            base.Sort(new ListProviderColumnsComparer());

            //align the indexes
            this.AlignDisplayIndexes();
            
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Makes a copy of the current list of columns and all of its items.
        /// </summary>
        /// <returns></returns>
        public ListProviderColumns Copy()
        {
            const string methodName = "ListProviderColumns::Copy";
            ListProviderColumns copyList = new ListProviderColumns();
            Logger.MethodStart(methodName);

            foreach (IListColumn column in this)
            {
                // Each column is cloned and added through Add. The copy therefore starts not
                // aligned, and any negative indexes in it are repaired.
                copyList.Add((IListColumn)column.Clone());
            }

            Logger.MethodEnd(methodName);
            return copyList;
        }

        /// <summary>
        /// Changes the width for the specified column, typically done when the list control
        /// has received the notification that the width of a column has changed
        /// </summary>
        /// <param name="columnName">The column name to change the width of</param>
        /// <param name="newWidth">The new width for the column</param>
        public void ColumnWidthChanged(string columnName, int newWidth)
        {
            const string methodName = "ListProviderColumns::ColumnWidthChanged";
            Logger.MethodStart(methodName);

            // Names are matched by exact, case-sensitive comparison, and the first match is used.
            int i = this.IndexOf(columnName);
            if (i >= 0)
            {
                this[i].Width = newWidth;
            }
            else
            {
                Logger.Write(methodName + " - couldn't find column to change its width: " + columnName, TraceLevel.Error);
            }
            
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Changes the DisplayIndex for a column, typically done when the list control
        /// has received the notification that the order of the columns has changed
        /// </summary>
        /// <param name="columnName">The name of the column needing the new order</param>
        /// <param name="newIndex">The new DisplayIndex</param>
        public void ColumnOrderChanged(string columnName, int newIndex)
        {
            const string methodName = "ListProviderColumns::ColumnOrderChanged";
            Logger.MethodStart(methodName);

            // An out-of-range index is clamped into the range 0 to Count - 1. With 4 columns, for
            // example, a value of 9 becomes 3.
            if (newIndex >= this.Count)
            {
                newIndex = this.Count - 1;
                Logger.Write(methodName + " - the newIndex is larger then the List count.  Set the index to the List count: " + columnName, TraceLevel.Error);
            }
            else if (newIndex < 0)
            {
                Logger.Write(methodName + " - the newIndex is < 0.  Set the index to 0: " + columnName, TraceLevel.Error);
                newIndex = 0;
            }

            //make sure the indexes are aligned before we adjust them
            if (this.indexesAligned == false)
            {
                // The shifting below walks list positions as if they were display indexes, so both
                // must be equal before it starts.
                this.AlignDisplayIndexes();
            }

            int oldIndex = this.IndexOf(columnName);
            if (oldIndex >= 0 && this[oldIndex].DisplayIndex != newIndex)
            {
                // Worked example: columns A, B, C, D hold display indexes 0 to 3. Moving C from 2
                // to 0 shifts A and B up by one, giving C, A, B, D. Moving A from 0 to 2 shifts B
                // and C down by one, giving B, C, A, D.
                this[oldIndex].DisplayIndex = newIndex;
                int moveDirection = 1;
                int start = newIndex;
                int end = oldIndex;
                if (newIndex > oldIndex)
                {
                    start = oldIndex + 1;
                    end = newIndex + 1;
                    moveDirection = -1;
                }

                for (int i = start; i < end; i++)
                {
                    this[i].DisplayIndex += moveDirection;
                }

                // Sort reorders the list by the new indexes and then aligns them again. This keeps
                // the indexes contiguous from 0 to Count - 1.
                this.Sort();
            }
            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Determines the index of the column with the specified column name
        /// </summary>
        /// <param name="columnName">The name of the column to get the index for</param>
        /// <returns></returns>
        public int IndexOf(string columnName)
        {
            // The method returns -1 when no column has the given name.
            int index = -1;
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == columnName)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Each DisplayIndex is set to the position of its column in the list, so the indexes
        /// become 0 to Count - 1 with no gaps or duplicates.
        /// </summary>
        private void AlignDisplayIndexes()
        {
            const string methodName = "ListProviderColumns::AlignDisplayIndexes";
            Logger.MethodStart(methodName);

            for (int i = 0; i < this.Count; i++)
            {
                this[i].DisplayIndex = i;
            }
            this.indexesAligned = true;

            Logger.MethodEnd(methodName);
        }

        //our class to do the comparisons
        private class ListProviderColumnsComparer : IComparer<IListColumn>
        {
            public int Compare(IListColumn x, IListColumn y)
            {
                // The indexes are boxed and compared as ints. List.Sort is not stable, so columns
                // that share a DisplayIndex can end up in either order.
                IComparable cx = x.DisplayIndex;
                IComparable cy = y.DisplayIndex;
                return cx.CompareTo(cy);
            }
        }
    }
}

#pragma warning restore 1591
