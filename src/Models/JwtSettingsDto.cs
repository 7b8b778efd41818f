/*
 * Holds the JWT signing key, issuer and audience as string settings.
 */
namespace Models
{
    public class JwtSettingsDto
    {
        public string Key { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
    }
}
