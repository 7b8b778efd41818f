/*
 * Carries a user's id, email, name, tenant, time zone, date format and roles, plus expiry, key,
 * issuer and audience values. String members default to empty and Roles to an empty list.
 */
namespace Models.Dto.Auth
{
    public class JwTokenPayLoad
    {
        public string UserId { get; set; } = string.Empty;
        public string UserEmail { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public Guid TenantId { get; set; }
        public string Timezone { get; set; } = string.Empty;
        public string DateTimeFormat { get; set; } = string.Empty;
        public List<string> Roles { get; set; } = new();
        public double Expiry { get; set; }
        public string JwtKey { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
    }
}
