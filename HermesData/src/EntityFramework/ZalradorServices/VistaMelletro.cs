/*
 * Row keyed by vehicle and image size version, with a nullable total.
 */
namespace Hermes.Data.EntityFramework.ZalradorServices
{
    public class VistaMelletro
    {
        public long Idvehicle { get; set; }
        public short ImageSizeVersion { get; set; }
        public int? Tot { get; set; }
    }
}
