/*
 * Carries a dealer code and the inputs of a filtered stock query: a FiltersDTO, a list of
 * financial PresetParameters, an OrderExtendedType sort choice and five flags, among them
 * dealer-policy filtering, accessories, motorcycles only and scarcity. Every argument is copied to
 * its property without checks, and the filter and the preset list are kept by reference.
 */
using Smiledealer.Core.Services.Financial;
using Smiledealer.Core.Services.Vehicles;
using System.Collections.Generic;
using static Smiledealer.Core.Services.Vehicles.DealerVehiclesExtendedService;

namespace Hermes.Data.Model
{
    public class InputGetStockFilteredDTO : AInput
    {
        public FiltersDTO filter { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool separatesVehiclesFromVic { get; set; }
        public List<PresetParameters> financialParams { get; set; }
        public bool includeAccessories { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public OrderExtendedType orderExtended { get; set; }
        /// <summary>
        /// Bool parameters sit on both sides of financialParams, so check positions when calling;
        /// swapped bools still compile.
        /// </summary>
        public InputGetStockFilteredDTO(string DealerID, FiltersDTO filter, bool filterStockWithDealerPolicies, bool separatesVehiclesFromVic, List<PresetParameters> financialParams, bool includeAccessories, bool onlyMotorCycles, bool applyScarcicty, OrderExtendedType orderExtended) : base(DealerID) 
        {
            this.filter = filter;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.separatesVehiclesFromVic = separatesVehiclesFromVic;
            this.financialParams = financialParams;
            this.includeAccessories = includeAccessories;
            this.onlyMotorCycles = onlyMotorCycles;
            this.applyScarcicty = applyScarcicty;
            this.orderExtended = orderExtended;
        }
    }
}
