/*
 * Keeps a per-session list of blocklisted JWTs as one semicolon-joined string under the session
 * key "BlocklistedTokens". BlocklistToken appends to it, and IsTokenBlockListed splits it and
 * looks for an exact match. With no current HTTP context or session, nothing is stored and every
 * token counts as not blocked.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Infrastructure.Services.Implementation
{
    public class TokenValidationService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public TokenValidationService(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public bool IsTokenBlockListed(Microsoft.IdentityModel.Tokens.SecurityToken jwtToken)
        {
            var session = _httpContextAccessor.HttpContext?.Session;
            if (session == null)
            {
                return false;
            }

            var blockedTokens = session.GetString("BlocklistedTokens");

            if (string.IsNullOrEmpty(blockedTokens))
            {
                return false;
            }
            else
            {
                // Compares the text from UnsafeToString() with each whole entry, so a partial
                // match is not enough.
                return blockedTokens.Split(';').Contains(jwtToken.UnsafeToString());
            }
        }

        public void BlocklistToken(string jwtToken)
        {
            var session = _httpContextAccessor.HttpContext?.Session;
            if (session == null)
            {
                return;
            }

            var blockedTokens = session.GetString("BlocklistedTokens");

            if (string.IsNullOrEmpty(blockedTokens))
            {
                blockedTokens = jwtToken;
            }
            else
            {
                // For example, stored "a" plus "b" becomes "a;b". A token already present is
                // appended again, not skipped.
                blockedTokens += $";{jwtToken}";
            }

            session.SetString("BlocklistedTokens", blockedTokens);
        }
    }

}
