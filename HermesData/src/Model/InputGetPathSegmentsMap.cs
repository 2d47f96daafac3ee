/*
 * Holds the same dealer code and four flags as InputGetAllVehicles, in the same order, for
 * building a path-segment map; since all four are bool, passing them in the wrong order still
 * compiles.
 */
namespace Hermes.Data.Model
{
    public class InputGetPathSegmentsMap : AInput
    {
        public bool includeNewVehicles { get; set; }
        public bool includeAllAccessories { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool onlyMotorCycles { get; set; }
        public InputGetPathSegmentsMap(string DealerID, bool includeNewVehicles, bool includeAllAccessories, bool filterStockWithDealerPolicies, bool onlyMotorCycles) : base(DealerID) 
        {
            this.includeNewVehicles = includeNewVehicles;
            this.includeAllAccessories = includeAllAccessories;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.onlyMotorCycles = onlyMotorCycles;
        }
    }
}
