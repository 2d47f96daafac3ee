/*
 * Carries a dealer code, a vehicle list and a FiltersDTO for building a stock summary, along with
 * financing presets and flags for slider output, dealer policies, separating vehicles from VIC,
 * motorcycles only and scarcity.
 */
using Smiledealer.Core.Data.Models;
using Smiledealer.Core.Services.Financial;
using Smiledealer.Core.Services.Vehicles;
using System.Collections.Generic;

namespace Hermes.Data.Model
{
    public class InputGetStockSummary : AInput
    {
        /// <summary>
        /// Stored by reference, not copied.
        /// </summary>
        public List<Vehicle> stock { get; set; }
        public FiltersDTO filters { get; set; }
        public bool slider { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public bool separatesVehiclesFromVic { get; set; }
        public List<PresetParameters> financialParams { get; set; }
        public bool onlyMotorCycles { get; set; }
        /// <summary>
        /// Spelled applyScarcity here, while the other inputs use applyScarcicty, so code that
        /// reads the flag by name must use this spelling.
        /// </summary>
        public bool applyScarcity { get; set; }
        public InputGetStockSummary(string DealerID, List<Vehicle> stock, FiltersDTO filters, bool slider, bool filterStockWithDealerPolicies, bool separatesVehiclesFromVic, List<PresetParameters> financialParams, bool onlyMotorCycles, bool applyScarcity) : base(DealerID) 
        {
            this.stock = stock;
            this.filters = filters;
            this.slider = slider;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.separatesVehiclesFromVic = separatesVehiclesFromVic;
            this.financialParams = financialParams;
            this.onlyMotorCycles = onlyMotorCycles;
            this.applyScarcity = applyScarcity;
        }
    }
}
