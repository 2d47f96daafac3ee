/*
 * Describes one stored vehicle image: dealer and vehicle keys, hash with its algorithm name, MIME
 * type, size version, order, pixel dimensions and size in kilobytes.
 */
using System;

namespace Hermes.Data.EntityFramework.ZalradorServices
{
    public class VehiclesImages
    {
        /// <summary>
        /// Same name and type as VehiclesImagesBlobs.Idimage, which holds the image bytes.
        /// </summary>
        public long Idimage { get; set; }
        public long Idvehicle { get; set; }
        public int Iddealer { get; set; }
        public string ImageHash { get; set; }
        public string ImageHashAlg { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// Together with Idvehicle, this is the grouping key used by VistaMelletro counts.
        /// </summary>
        public short ImageSizeVersion { get; set; }
        public int ImageOrder { get; set; }
        public DateTime LastUpdate { get; set; }
        public string ImageName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int SizeKb { get; set; }
    }
}
