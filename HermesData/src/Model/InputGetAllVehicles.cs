/*
 * Carries a dealer code and four flags for fetching a dealer's vehicles: include new vehicles,
 * include all accessories, filter by dealer policies, and restrict to motorcycles. The constructor
 * takes the flags by position, so swapped arguments still compile.
 */
namespace Hermes.Data.Model
{
    public class InputGetAllVehicles : AInput
    {
        public bool includeNewVehicles { get; set; }
        public bool includeAllAccessories { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool onlyMotorCycles { get; set; }
        public InputGetAllVehicles(string DealerID, bool includeNewVehicles, bool includeAllAccessories, bool filterStockWithDealerPolicies, bool onlyMotorCycles) : base(DealerID) 
        {
            this.includeNewVehicles = includeNewVehicles;
            this.includeAllAccessories = includeAllAccessories;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.onlyMotorCycles = onlyMotorCycles;
        }
    }
}
