/*
 * Refresh token row; each new instance gets 64 bytes from a cryptographic generator,
 * Base64-encoded, as its token.
 */
using System.Security.Cryptography;

namespace Models.Db.Token
{
    public class RefreshToken
    {
        public Guid Id { get; set; }
        public string Token { get; set; } = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
        public string UserId { get; set; } = string.Empty;
        public DateTime ExpiryDate { get; set; }
    }
}
