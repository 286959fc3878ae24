/*
 * Extends the history combo box provider with deletion of values chosen by a predicate.
 */
using System;
using LannoNex.Controls;

namespace Valnenix.CLM.CLS
{
    public interface IHistoryComboBoxManager : LannoNex.Controls.IHistoryComboBoxProvider
    {
        void DeleteValues(Func<string, bool> ShouldDeleteValue);
    }
}
