/*
 * Carries a dealer code, how many random vehicles to return and whether dealer policies filter the
 * stock; quantity is not range-checked.
 */
namespace Hermes.Data.Model
{
    public class InputGetRandomVehicles : AInput
    {
        public int quantity { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public InputGetRandomVehicles(string DealerID, int quantity, bool filterStockWithDealerPolicies) : base(DealerID) 
        {
            this.quantity = quantity;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
        }
    }
}
