/*
 * Carries the inputs of a financing quote for a dealer: car price, registration year and month,
 * usage type, optional advance, months, province and insurance months, insurance options, current
 * service and brand. GetDict turns them into string pairs keyed by property name.
 */
using System.Collections.Generic;


namespace Hermes.Data.Model
{
    public class InputMobilityFinancing : AInput
    {
        public int CarPrice { get; set; }
        public int RegistrationYear { get; set; }
        public int RegistrationMonth { get; set; }
        public int UsageType { get; set; }
        public bool NoWarning { get; set; }
        public int? Advance { get; set; }
        public int? Months { get; set; }
        public string Province { get; set; }
        public int? InsuranceMonths { get; set; }
        public bool HasUnipolGold { get; set; }
        public bool HasUnipolPlatinum { get; set; }
        public bool HasCollisioneLight { get; set; }
        public string CurrentService { get; set; }
        public string Brand { get; set; }
        /// <summary>
        /// Builds a new dictionary on each call with fourteen keys that are always present. Ints
        /// use ToString, bools are lowered to "true" or "false", and a null nullable int or string
        /// gives a null value rather than a missing key. For example, CarPrice 15000, NoWarning
        /// false and Advance null give "15000", "false" and null.
        /// </summary>
        public Dictionary<string, string> GetDict()
        {
            Dictionary<string, string> d = new Dictionary<string, string>()
            {
                { "CarPrice", CarPrice.ToString() },
                { "RegistrationYear", RegistrationYear.ToString() },
                { "RegistrationMonth", RegistrationMonth.ToString() },
                { "UsageType", UsageType.ToString() },
                { "NoWarning", NoWarning.ToString().ToLower() },
                { "Advance", Advance?.ToString() },
                { "Months", Months?.ToString() },
                { "Province", Province },
                { "InsuranceMonths", InsuranceMonths?.ToString() },
                { "HasUnipolGold", HasUnipolGold.ToString().ToLower() },
                { "HasUnipolPlatinum", HasUnipolPlatinum.ToString().ToLower() },
                { "HasCollisioneLight", HasCollisioneLight.ToString().ToLower() },
                { "CurrentService", CurrentService },
                { "Brand", Brand },
            };

            return d;
        }
        /// <summary>
        /// Leaves every property at its default, so ints are 0, bools false, and strings and
        /// nullable ints null until a derived class or setter fills them.
        /// </summary>
        protected InputMobilityFinancing(string dealerID) : base(dealerID) { }
        /// <summary>
        /// Only the first five arguments are required; the rest default to false or null, matching
        /// the unset state left by the protected constructor.
        /// </summary>
        public InputMobilityFinancing(string dealerID, int carPrice, int registrationYear, int registrationMonth, int usageType, bool noWarning = false, int? advance = null, int? months = null, string province = null, int? insuranceMonths = null, bool hasUnipolGold = false, bool hasUnipolPlatinum = false, bool hasCollisioneLight = false, string currentService = null, string brand = null) : base(dealerID)
        {
            CarPrice = carPrice;
            RegistrationYear = registrationYear;
            RegistrationMonth = registrationMonth;
            UsageType = usageType;
            NoWarning = noWarning;
            Advance = advance;
            Months = months;
            Province = province;
            InsuranceMonths = insuranceMonths;
            HasUnipolGold = hasUnipolGold;
            HasUnipolPlatinum = hasUnipolPlatinum;
            HasCollisioneLight = hasCollisioneLight;
            CurrentService = currentService;
            Brand = brand;
        }
    }

}
