/*
 * Carries a dealer code, a vehicle uid, a dealer-policy flag and a motorcycle flag.
 */
namespace Hermes.Data.Model
{
    public class InputGetVehicle : AInput
    {
        public long uid { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool isMotorCycle { get; set; }

        /// <summary>
        /// Both flags are bool and adjacent, so swapped arguments compile.
        /// </summary>
        public InputGetVehicle(string DealerID,long uid,bool filterStockWithDealerPolicies,bool isMotorCycle) : base(DealerID)
        {
            this.uid = uid;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.isMotorCycle = isMotorCycle;
        }
    }
}
