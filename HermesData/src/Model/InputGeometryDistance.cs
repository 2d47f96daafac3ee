/*
 * Carries a dealer code, two latitude and longitude pairs and a one-character unit code for a
 * distance calculation; values are stored exactly as passed, with no range checks.
 */
namespace Hermes.Data.Model
{
    public class InputGeometryDistance : AInput
    {
        public double lat1 { get; set; }
        public double lon1 { get; set; }
        public double lat2 { get; set; }
        public double lon2 { get; set; }
        public char unit { get; set; }
        public InputGeometryDistance(string DealerID, double lat1, double lon1, double lat2, double lon2, char unit) : base(DealerID)
        {
            this.lat1 = lat1;
            this.lon1 = lon1;
            this.lat2 = lat2;
            this.lon2 = lon2;
            this.unit = unit;
        }
    }
}
