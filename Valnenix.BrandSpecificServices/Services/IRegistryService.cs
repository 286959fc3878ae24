namespace Valnenix.BrandSpecificServices.Services
{
    /// <summary>
    /// Named values under one registry key of the brand, handed in by the host program (the
    /// licence dialog and HistoryComboProvider keep the licence path history and the location here).
    /// </summary>
    public interface IRegistryService
    {
        /// <summary>
        /// Number of values under the key.
        /// </summary>
        int CountValues();

        /// <summary>
        /// Reads a value; a missing string value reads as null.
        /// </summary>
        T ReadData<T>(string valueName);

        void SaveData<T>(string valueName, T data);

        void DeleteData(string valueName);
    }
}
