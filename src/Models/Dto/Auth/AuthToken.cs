/*
 * Pairs an access token string with a refresh token string.
 */
namespace Models.Dto.Auth
{
    public class AuthToken
    {
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
    }
}
