/*
 * Pairs a dealer code with a NameValueCollection of query-string values and an onlyForKey string;
 * both are stored exactly as passed, null included.
 */
using Smiledealer.Core.Services.Vehicles;
using System.Collections.Specialized;

namespace Hermes.Data.Model
{
    public class InputQueryStringParametersToString : AInput
    {
        public NameValueCollection query { get; set; }
        public string onlyForKey { get; set; }

        public InputQueryStringParametersToString(string DealerID, NameValueCollection query, string onlyForKey) : base(DealerID) 
        {
            this.query = query;
            this.onlyForKey = onlyForKey;
        }
    }
}
