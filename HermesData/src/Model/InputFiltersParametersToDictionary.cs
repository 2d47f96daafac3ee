/*
 * Pairs a dealer code with a FiltersDTO meant for conversion to a dictionary; the object is kept
 * as passed.
 */
using Smiledealer.Core.Services.Vehicles;

namespace Hermes.Data.Model
{
    public class InputFiltersParametersToDictionary : AInput
    {

        public FiltersDTO filters { get; set; }

        public InputFiltersParametersToDictionary(string DealerID, FiltersDTO filters) : base(DealerID) 
        {
            this.filters = filters;
        }
    }
}
