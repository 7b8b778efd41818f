/*
 * Holds the Google Cloud Storage auth file setting and two bucket names, the second marked public.
 */
namespace Models
{
    public class GCPBucketConfigDto
    {
        public string GCPStorageAuthFile { get; set; } = string.Empty;
        public string GoogleCloudStorageBucketName { get; set; } = string.Empty;
        public string GoogleCloudStoragePublicBucketName { get; set; } = string.Empty;
    }
}
