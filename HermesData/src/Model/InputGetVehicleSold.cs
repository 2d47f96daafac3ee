/*
 * Carries a dealer code and one vehicle uid for a sold-vehicle request.
 */
namespace Hermes.Data.Model
{
    public class InputGetVehicleSold : AInput
    {
        public long uid { get; set; }
        public InputGetVehicleSold(string DealerID, long uid) : base(DealerID) 
        {
            this.uid = uid;
        }
    }
}
