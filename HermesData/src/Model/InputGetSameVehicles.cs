/*
 * Carries a reference vehicle uid, a maximum count, an optional macro usage code and eleven
 * boolean options for finding vehicles like that one: body code, same body alone and combined with
 * price, fuel or transmission, near price only, random pick, photo only, motorcycles only,
 * scarcity and dealer-policy filtering. The constructor copies every argument to its property with
 * no checks.
 */
using Microsoft.AspNetCore.Mvc;
using Smiledealer.Core.Services.Vehicles;

namespace Hermes.Data.Model
{
    public class InputGetSameVehicles : AInput
    {
        /// <summary>
        /// Uid of the vehicle the results are compared against.
        /// </summary>
        public long sameVehicleUID { get; set; }
        public int max { get; set; }
        public string onlyMacroUsageCode { get; set; }
        public bool sameBodyCode { get; set; }
        public bool sameBodyNearPrice { get; set; }
        public bool sameBodyAndFuel { get; set; }
        public bool sameBodyAndTransmission { get; set; }
        public bool SameBody { get; set; }
        public bool onlyNearPrive { get; set; }
        public bool randomVehicle { get; set; }
        public bool onlyWithPhoto { get; set; }
        public bool onlyMotorCycles { get; set; }
        public bool applyScarcicty { get; set; }
        public bool filterStockWithDealerPolicies { get; set; }
        /// <summary>
        /// Eleven bool parameters follow one another, so a swapped pair compiles silently; the
        /// sameBody argument lands in the capitalised SameBody property.
        /// </summary>
        public InputGetSameVehicles(string DealerID, long sameVehicleUID, int max, string onlyMacroUsageCode, bool sameBodyCode, bool sameBodyNearPrice, bool sameBodyAndFuel, bool sameBodyAndTransmission, bool sameBody, bool onlyNearPrive, bool randomVehicle, bool onlyWithPhoto, bool onlyMotorCycles, bool applyScarcicty, bool filterStockWithDealerPolicies) : base(DealerID)
        {
            this.sameVehicleUID = sameVehicleUID;
            this.max = max;
            this.onlyMacroUsageCode = onlyMacroUsageCode;
            this.sameBodyCode = sameBodyCode;
            this.sameBodyNearPrice = sameBodyNearPrice;
            this.sameBodyAndFuel = sameBodyAndFuel;
            this.sameBodyAndTransmission = sameBodyAndTransmission;
            this.SameBody = sameBody;
            this.onlyNearPrive = onlyNearPrive;
            this.randomVehicle = randomVehicle;
            this.onlyWithPhoto = onlyWithPhoto;
            this.onlyMotorCycles = onlyMotorCycles;
            this.applyScarcicty = applyScarcicty;
            this.filterStockWithDealerPolicies = filterStockWithDealerPolicies;
        }
    }
}
