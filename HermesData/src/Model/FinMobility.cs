/*
 * Describes a financing response read or written with System.Text.Json: the root holds choices for
 * advance, months, province, insurance months and insurance services, a summary of the computed
 * figures, a disclaimer and a list of errors. Each attribute names the JSON key exactly as the
 * property is called, so renaming a C# property keeps the wire name, while changing the attribute
 * text changes it. Most choice objects pair a list of offered values with the current Value.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Hermes.Data.Model
{
    public class FinMobility
    {
        [JsonPropertyName("Advances")]
        public ObjAdvances Advances { get; set; }

        [JsonPropertyName("Months")]
        public ObjMonths Months { get; set; }

        [JsonPropertyName("Provinces")]
        public ObjProvinces Provinces { get; set; }

        [JsonPropertyName("InsuranceMonths")]
        public ObjInsuranceMonths InsuranceMonths { get; set; }

        [JsonPropertyName("InsuranceServices")]
        public ObjInsuranceServices InsuranceServices { get; set; }

        [JsonPropertyName("Summary")]
        public ObjSummary Summary { get; set; }

        [JsonPropertyName("Disclaimer")]
        public string Disclaimer { get; set; }

        [JsonPropertyName("Errors")]
        public List<Errori> Errors { get; set; }
    }

    /// <summary>
    /// Advance bounds plus the offered amounts; Value is the chosen advance.
    /// </summary>
    public class ObjAdvances
    {
        [JsonPropertyName("Minimum")]
        public int Minimum { get; set; }

        [JsonPropertyName("Maximum")]
        public int Maximum { get; set; }

        [JsonPropertyName("PreValues")]
        public List<Advance> PreValues { get; set; }

        [JsonPropertyName("Value")]
        public int Value { get; set; }
    }

    /// <summary>
    /// Each error holds its severity and its message as plain strings.
    /// </summary>
    public class Errori
    {
        [JsonPropertyName("Severity")]
        public string Severity { get; set; }

        [JsonPropertyName("Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Computed result: the chosen advance, the monthly and final amounts, and the TAN and TAEG
    /// rates as doubles.
    /// </summary>
    public class ObjSummary
    {
        [JsonPropertyName("Advance")]
        public int Advance { get; set; }

        [JsonPropertyName("MonthlyValue")]
        public double MonthlyValue { get; set; }

        [JsonPropertyName("FinalValue")]
        public double FinalValue { get; set; }

        [JsonPropertyName("TAN")]
        public double TAN { get; set; }

        [JsonPropertyName("TAEG")]
        public double TAEG { get; set; }
    }

    /// <summary>
    /// One insurance option; DeltaPrice is nullable, so a JSON null or a missing key leaves it null
    /// instead of 0.
    /// </summary>
    public class InsService
    {
        [JsonPropertyName("Code")]
        public string Code { get; set; }

        [JsonPropertyName("Title")]
        public string Title { get; set; }

        [JsonPropertyName("Description")]
        public string Description { get; set; }

        [JsonPropertyName("DeltaPrice")]
        public double? DeltaPrice { get; set; }

        [JsonPropertyName("Enabled")]
        public bool Enabled { get; set; }

        [JsonPropertyName("Selected")]
        public bool Selected { get; set; }
    }

    /// <summary>
    /// No attributes here, so System.Text.Json uses the property names Value and Selected as keys.
    /// </summary>
    public class Advance
    {
        public int Value { get; set; }

        public bool Selected { get; set; }
    }

    /// <summary>
    /// The offered month counts and the chosen one.
    /// </summary>
    public class ObjMonths
    {
        [JsonPropertyName("PreValues")]
        public List<int> PreValues { get; set; }

        [JsonPropertyName("Value")]
        public int Value { get; set; }
    }

    public class ObjProvinces
    {
        [JsonPropertyName("Value")]
        public string Value { get; set; }
    }

    public class ObjInsuranceMonths
    {
        [JsonPropertyName("PreValues")]
        public List<int> PreValues { get; set; }

        [JsonPropertyName("Value")]
        public int Value { get; set; }
    }

    public class ObjInsuranceServices
    {
        [JsonPropertyName("PreValues")]
        public List<InsService> PreValues { get; set; }
    }
}
