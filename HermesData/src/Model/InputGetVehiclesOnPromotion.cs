/*
 * Carries a dealer code and options for a promotion listing: how many to take, a macro usage code,
 * a sort order, a brand to favour, and flags for commercial, motorcycles, scarcity, dealer
 * policies and filling the sequence. Values are stored unchecked.
 */
using Smiledealer.Core.Services.Vehicles;

namespace Hermes.Data.Model
{
    public class InputGetVehiclesOnPromotion : AInput
    {
        public int take { get; set; }
        public string macroUsageCode { get; set; }
        public bool iscommercial { get; set; }
        public OrderBy orderBy { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        public string priorityOnBrand { get; set; }
        public bool tryToFillSequence { get; set; }
        /// <summary>
        /// The two string parameters, macroUsageCode and priorityOnBrand, sit far apart with bools
        /// between them; both take null without complaint, and swaps among the bools compile.
        /// </summary>
        public InputGetVehiclesOnPromotion(string DealerID, int take, string macroUsageCode, bool iscommercial, OrderBy orderBy, bool onlyMotorCycles, bool applyScarcicty, bool filterStockWithDealerPolicies, string priorityOnBrand, bool tryToFillSequence) : base(DealerID) 
        {
            this.take = take;
            this.macroUsageCode = macroUsageCode;
            this.iscommercial = iscommercial;
            this.orderBy = orderBy;
            this.onlyMotorCycles = onlyMotorCycles;
            this.applyScarcicty = applyScarcicty;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
            this.priorityOnBrand = priorityOnBrand;
            this.tryToFillSequence = tryToFillSequence;
        }
    }
}
