/*
 * Keeps a history list of strings mirrored in a registry service, each item stored under its index
 * as an invariant-culture name ("0", "1", ...). The constructor loads that list, callers read or
 * replace it, and Save or DeleteValues rewrite the stored copy by clearing every old index name
 * before writing the current items in order.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Valnenix.BrandSpecificServices.Services;
using LannoNex.Controls;

namespace Valnenix.CLM.CLS
{
    public sealed class HistoryComboProvider : IHistoryComboBoxManager, IHistoryComboBoxProvider
    {
        private readonly IRegistryService _registryService;
        private StringCollection _myStringCollection;

        public HistoryComboProvider( IRegistryService registryService )
        {
            _registryService = registryService;
            _myStringCollection = new StringCollection();
            FillSavedData();
        }

        private void FillSavedData()
        {
            // Only names 0 to count-1 are read, and null reads are skipped, so later items move
            // down one index at the next save.
            var itemsCount = _registryService.CountValues();
            for ( var i = 0; i < itemsCount; i++ )
            {
                var myString = _registryService.ReadData<string>( i.ToString( CultureInfo.InvariantCulture ) );
                if ( myString != null )
                {
                    _myStringCollection.Add( myString );
                }
            }
        }

        /// <summary>
        /// Replaces the list by reference; nothing reaches the registry until Save or DeleteValues.
        /// </summary>
        public void SetStrings( StringCollection stringCollection )
        {
            _myStringCollection = stringCollection;
        }

        /// <summary>
        /// Matches any value containing ".ini" and can be passed to DeleteValues.
        /// </summary>
        public static Func<string, bool> IsIniFilter = v => v.Contains( ".ini" );

        System.Collections.Specialized.StringCollection IHistoryComboBoxProvider.Strings => _myStringCollection;

        void IHistoryComboBoxProvider.Save()
        {
            // Clearing first drops stale entries when the list shrank: with three stored and one
            // kept, "0" to "2" are deleted, then only "0" is written.
            DeletePreviousValues();
            SaveNewValues();
        }

        void IHistoryComboBoxManager.DeleteValues( Func<string, bool> ShouldDeleteValue )
        {
            // Walks backwards so RemoveAt never shifts an unchecked item into the current index.
            for ( var index = _myStringCollection.Count - 1; index >= 0; index-- )
            {
                if ( ShouldDeleteValue( _myStringCollection[index] ) )
                {
                    _myStringCollection.RemoveAt( index );
                }
            }

            DeletePreviousValues();
            SaveNewValues();
        }

        private void SaveNewValues()
        {
            for ( var i = 0; i < _myStringCollection.Count; i++ )
            {
                _registryService.SaveData( i.ToString( CultureInfo.InvariantCulture ),
                    _myStringCollection[i] );
            }
        }

        private void DeletePreviousValues()
        {
            var lastValuesCount = _registryService.CountValues();
            for ( var i = 0; i < lastValuesCount; i++ )
            {
                _registryService.DeleteData( i.ToString( CultureInfo.InvariantCulture ) );
            }
        }
    }
}
