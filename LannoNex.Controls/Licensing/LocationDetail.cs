using System.Collections;
using System.Collections.Generic;

namespace LannoNex.Controls.Licensing
{
    /// <summary>
    /// One entry of the licence dialog's Location drop-down. The dialog stores NumericValue and
    /// later selects that index again, so NumericValue is the entry's index in
    /// GetPossibleLocations.
    /// </summary>
    public class LocationDetail
    {
        private static readonly string[] locationNames =
        {
            "North America",
            "South America",
            "Europe",
            "Middle East and Africa",
            "Asia Pacific",
        };

        private readonly string name;
        private readonly int numericValue;

        private LocationDetail(string name, int numericValue)
        {
            this.name = name;
            this.numericValue = numericValue;
        }

        public int NumericValue
        {
            get { return numericValue; }
        }

        /// <summary>
        /// The text the drop-down shows.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        public static IList GetPossibleLocations()
        {
            var locations = new List<LocationDetail>();
            for (int i = 0; i < locationNames.Length; i++)
            {
                locations.Add(new LocationDetail(locationNames[i], i));
            }
            return locations;
        }
    }
}
