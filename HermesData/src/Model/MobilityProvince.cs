/*
 * Holds one province as a plain pair of key and value strings.
 */
namespace Hermes.Data.Model
{
    public class MobilityProvince
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
