using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace LannoNex.Controls
{
    public class DataGridViewLoadItemsCompletedEventArgs : AsyncCompletedEventArgs
    {
        private int numberOfItems;

        /// <summary>
        /// The count, error, cancel flag and user state are passed straight through, so the count
        /// may be partial when an error or cancel is reported.
        /// </summary>
        public DataGridViewLoadItemsCompletedEventArgs(int numberOfItems,
            Exception e,bool cancelled, object userState) : base(e,cancelled,userState)
        {
            this.numberOfItems = numberOfItems;
        }

        public int NumberOfItems
        {
            get { return numberOfItems; }
        }

    }

    public class DataGridContextMenuNeededEventArgs : EventArgs
    {
        /// <summary>
        /// Left null by the constructor; a handler assigns the strip to show, and a null value
        /// after the event means no menu was supplied.
        /// </summary>
        protected ContextMenuStrip menuStrip;

        public DataGridContextMenuNeededEventArgs()
        { }

        public ContextMenuStrip MenuStrip
        {
            get { return menuStrip; }
            set { menuStrip = value; }
        }
    }

    public class SaveReportPathChangedEventArgs : EventArgs
    {
        private string saveReportPath;

        /// <summary>
        /// A null path throws, but an empty string is accepted.
        /// </summary>
        public SaveReportPathChangedEventArgs(string path){
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            saveReportPath = path;
        }

        public string SaveReportPath
        {
            get { return saveReportPath; }
        }
    }

    /// <summary>
    /// Keeps the most recently used entries first, capped at MaxHistoryCount, in a list owned by
    /// the provider.
    /// </summary>
    public class HistoryComboBox : ComboBox
    {
        private IHistoryComboBoxProvider provider;
        private bool ignoreCase;
        private int maxCount = 5;
        private AutoCompleteMode initialAutoCompleteMode;

        public HistoryComboBox()
        {
        }

        /// <summary>
        /// Does nothing without a provider, and skips empty text unless allowBlank is set. The list
        /// is saved and reloaded even when the provider returns no collection.
        /// </summary>
        public void UpdateHistoryStrings(bool allowBlank = false)
        {
            if (provider != null && (allowBlank || !string.IsNullOrEmpty(this.Text)))
            {
                //get the collection
               System.Collections.Specialized.StringCollection history = provider.Strings;

                //if not null
                if (history != null)
                {
                    //see if this item is already in the collection, if so remove it and reinsert at top of list
                    bool found = false;
                    // A match is moved to the front and the loop stops after the first match, so
                    // any later duplicates stay where they are.
                    for (int i = 0; !found && i < history.Count; i++)
                    {
                        // With IgnoreCase set, the stored entry is replaced by the current text,
                        // so its casing follows the newest entry.
                        if (string.Compare(history[i], this.Text, ignoreCase) == 0)
                        {
                            history.RemoveAt(i);
                            history.Insert(0, this.Text);
                            found = true;
                        }
                    }
                    //if it is not already in the list
                    if (!found)
                    {
                        //if the list is already at the max size remove the last item and insert the new item at
                        //front of list
                        if (history.Count >= maxCount)
                        {
                            // Inserting first and then removing at maxCount drops the oldest
                            // entry. With maxCount 5 and five entries, the new text goes to index
                            // 0 and the old last entry, now at index 5, is removed. If the list
                            // already holds more than maxCount entries, only one is removed.
                            history.Insert(0, this.Text);
                            history.RemoveAt(maxCount);
                        }
                        //size is smaller than max so just insert new item at front of list
                        else
                        {
                            history.Insert(0, this.Text);
                        }
                    }
                }
                //save the new list
                provider.Save();
                //reload the list strings to display new list
                LoadStrings();
            }
        }

        /// <summary>
        /// Items are rebuilt only when the provider returns a collection, so a null collection
        /// leaves the current items as they are.
        /// </summary>
        public void LoadStrings()
        {
            if (provider != null)
            {
                System.Collections.Specialized.StringCollection history = provider.Strings;
            
                if (history != null)
                {
                    //clear the list
                    Items.Clear();
                    //add the strings one by one
                    foreach (string s in history)
                    {
                        Items.Add(s);
                    }
                }
            }
        }

        protected override void OnDropDown(EventArgs e)
        {
            base.OnDropDown(e);
            // SuggestAppend is turned off while the list is open so that the suggestion popup does
            // not run alongside the drop-down, and it is restored in OnDropDownClosed.
            if (AutoCompleteMode == AutoCompleteMode.SuggestAppend)
            {
                initialAutoCompleteMode = AutoCompleteMode;
                AutoCompleteMode = AutoCompleteMode.None;
            }
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            // SuggestAppend is restored only when OnDropDown turned it off for this opening, so a
            // mode the caller set in the meantime stays.
            if (initialAutoCompleteMode == AutoCompleteMode.SuggestAppend)
            {
                AutoCompleteMode = initialAutoCompleteMode;
                initialAutoCompleteMode = AutoCompleteMode.None;
            }
        }

        [Browsable(true)]
        public int MaxHistoryCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }

        [Browsable(false)]
        public IHistoryComboBoxProvider HistoryProvider
        {
            get { return provider; }
            set { provider = value; }
        }

        [Browsable(true)]
        public bool IgnoreCase
        {
            get { return ignoreCase; }
            set { ignoreCase = value; }
        }
    }
}
