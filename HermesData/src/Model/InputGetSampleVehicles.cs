/*
 * Carries a dealer code and sampling options: how many vehicles, a macro usage code, flags for
 * commercial, mixed, promo and motorcycle vehicles, scarcity and dealer-policy filtering, and a
 * sort order. Values are stored as passed.
 */
using static Smiledealer.Core.Services.Vehicles.DealerVehiclesExtendedService;

namespace Hermes.Data.Model
{
    public class InputGetSampleVehicles : AInput
    {
        public int quantity { get; set; }
        public string macroUsageCode { get; set; }
        public bool iscommercial { get; set; }
        public bool mixVehicle { get; set; }
        public bool ispromo { get; set; }
        /// <summary>
        /// The type is written out in full so that it names the OrderBy in the
        /// Smiledealer.Core.Services.Vehicles namespace, whatever the static import of
        /// DealerVehiclesExtendedService brings into scope.
        /// </summary>
        public Smiledealer.Core.Services.Vehicles.OrderBy orderBy { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public InputGetSampleVehicles(string DealerID, int quantity, string macroUsageCode, bool iscommercial, bool mixVehicle, bool ispromo, Smiledealer.Core.Services.Vehicles.OrderBy orderBy, bool onlyMotorCycles, bool applyScarcicty, bool filterStockWithDealerPolicies) : base(DealerID)
        {
            this.quantity = quantity;
            this.macroUsageCode = macroUsageCode;
            this.iscommercial = iscommercial;
            this.mixVehicle = mixVehicle;
            this.ispromo = ispromo;
            this.orderBy = orderBy;
            this.onlyMotorCycles = onlyMotorCycles;
            this.applyScarcicty = applyScarcicty;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
        }
    }
}
