/*
 * Pairs an image identifier with its raw bytes as a byte array.
 */
namespace Hermes.Data.EntityFramework.ZalradorServices
{
    public class VehiclesImagesBlobs
    {
        public long Idimage { get; set; }
        public byte[] Image { get; set; }
    }
}
