/*
 * Pairs a dealer code with a FiltersDTO for conversion to text, plus a flag narrowing that text to
 * H1 tags.
 */
using Smiledealer.Core.Services.Vehicles;

namespace Hermes.Data.Model
{
    public class InputFiltersParametersToString : AInput
    {
        public FiltersDTO filters { get; set; }
        public bool onlyForH1Tags { get; set; }

        public InputFiltersParametersToString(string DealerID, FiltersDTO filters, bool onlyForH1Tags) : base(DealerID)
        {
            this.filters = filters;
            this.onlyForH1Tags = onlyForH1Tags;
        }
    }
}
