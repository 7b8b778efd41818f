/*
 * Settings object: Jwt and EmailSettings start null, GCPBucketConfig as a new instance, ApiBaseUrl
 * empty.
 */
namespace Models
{
    public class AppSettingsDto
    {
        public JwtSettingsDto? Jwt { get; set; }
        public EmailSettingsDto? EmailSettings { get; set; }
        public GCPBucketConfigDto GCPBucketConfig { get; set; } = new();
        public string ApiBaseUrl { get; set; } = string.Empty;
    }
}
