/*
 * Carries a vehicle uid, a dealer code and a map of field names to values.
 */
using System.Collections.Generic;

namespace Hermes.Data.Interface
{
    public class ForcingVehicleInput
    {
        public long Uid { get; set; }
        public int CodConc { get; set; }
        public Dictionary<string, string> Fields { get; set; }
    }
}
