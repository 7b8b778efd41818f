/*
 * Issues and rotates login tokens. CreateTokens stores a refresh-token row through the inherited
 * UnitOfWork and builds an HMAC-SHA256 JWT from the caller's payload.
 * ValidateAndRemoveRefreshToken checks a stored refresh token against the user claim of a signed
 * access token and deletes it, so repeating the call with the same refresh token returns null.
 * AddBlockList records an access token without its signature. Each change is committed by an
 * explicit SaveChangesAsync. Validation takes issuer, audience and key from the injected Jwt
 * settings, while creation takes them from the payload.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Infrastructure.Services.Contract;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.Db.Token;
using Models.Dto.Auth;

namespace Infrastructure.Services.Implementation
{
    public class AuthTokenService : BaseService, IAuthTokenService
    {
        private readonly IOptions<AppSettingsDto> options;
        public AuthTokenService(IOptions<AppSettingsDto> options)
        {
            this.options = options;
        }

        /// <summary>
        /// The refresh token is saved before the JWT is built, so if building the JWT throws, the
        /// refresh-token row is already stored.
        /// </summary>
        public async Task<AuthToken> CreateTokens(string userId, int expiryTime, JwTokenPayLoad payload)
        {
            var refreshToken = await CreateRefreshToken(userId, expiryTime);
            var accessToken = CreateJWT(payload);
            return new AuthToken { RefreshToken = refreshToken, AccessToken = accessToken };
        }

        /// <summary>
        /// Returns the stored UserId only when the refresh token exists, the access token passes
        /// the signature, issuer and audience checks, its NameIdentifier claim matches, and the
        /// refresh token has not expired; otherwise it returns null. Any exception, including a
        /// failed ValidateToken, is rethrown as a plain Exception that carries only the message.
        /// </summary>
        public async Task<string?> ValidateAndRemoveRefreshToken(AuthToken token)
        {
            try
            {
                var oldRefreshToken = token.RefreshToken;
                // The lookup matches the exact token string, and an unknown token returns null
                // before the access token is parsed.
                var existingRefreshToken = await UnitOfWork.RefreshToken.GetAsync(x => x.Token.Equals(oldRefreshToken));
                if (existingRefreshToken == null)
                {
                    return null;
                }

                var tokenHandler = new JwtSecurityTokenHandler();
                var key = options.Value.Jwt?.Key ?? string.Empty;
                var issuer = options.Value.Jwt?.Issuer ?? string.Empty;
                var audience = options.Value.Jwt?.Audience ?? string.Empty;
                // Lifetime is not checked, so an expired access token is still accepted as long as
                // it is correctly signed for this issuer and audience.
                var validationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = false,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = issuer,
                    ValidAudience = audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(key))
                };

                var accessTokenValidationResult = tokenHandler.ValidateToken(token.AccessToken, validationParameters, out SecurityToken securityToken);
                var userIdClaim = accessTokenValidationResult.FindFirst(ClaimTypes.NameIdentifier);
                if (userIdClaim == null)
                {
                    return null;
                }

                // A refresh token presented with another user's access token yields null.
                if (!existingRefreshToken.UserId.Equals(userIdClaim.Value))
                {
                    return null;
                }

                // An expired refresh token is also deleted, but the caller gets null. The test is
                // strictly less-than, so an ExpiryDate one minute in the past takes this branch
                // and one equal to the current instant does not.
                if (existingRefreshToken != null && existingRefreshToken.ExpiryDate < DateTime.UtcNow)
                {
                    UnitOfWork.RefreshToken.Remove(existingRefreshToken);
                    await UnitOfWork.SaveChangesAsync();
                    return null;
                }

                UnitOfWork.RefreshToken.Remove(existingRefreshToken);
                await UnitOfWork.SaveChangesAsync();
                return existingRefreshToken.UserId;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private async Task<string> CreateRefreshToken(string userId, int expiryTime)
        {
            RefreshToken refreshToken = new RefreshToken();
            // For example, an expiryTime of 30 expires the token 30 days from now in UTC. Token is
            // never assigned here and is read from the entity after the save.
            refreshToken.ExpiryDate = DateTime.UtcNow.AddDays(expiryTime);
            refreshToken.UserId = userId;
            UnitOfWork.RefreshToken.Add(refreshToken);
            await UnitOfWork.SaveChangesAsync();
            return refreshToken.Token;
        }

        private string CreateJWT(JwTokenPayLoad payload)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var claimsIdentity = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, payload.UserId),
                new Claim(ClaimTypes.Email, payload.UserEmail),
                new Claim(ClaimTypes.Name, payload.UserName),
                new Claim("urn:TenantId", payload.TenantId.ToString()),
                new Claim("urn:Timezone", payload.Timezone),
                new Claim("urn:DateTimeFormat",payload.DateTimeFormat)
            });
            // One Role claim is added per entry, so an empty Roles list gives a token with no role
            // claims.
            foreach (var item in payload.Roles)
            {
                claimsIdentity.AddClaim(new Claim(ClaimTypes.Role, item));
            }

            // An Expiry of 2 gives a token valid for two hours from now, signed with the UTF-8
            // bytes of payload.JwtKey.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Subject = claimsIdentity,
                Expires = DateTime.UtcNow.AddHours(payload.Expiry),
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(payload.JwtKey)), SecurityAlgorithms.HmacSha256Signature),
                Issuer = payload.Issuer,
                Audience = payload.Audience
            };
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }

        public async Task AddBlockList(string token)
        {
            // Only the header and payload are kept, so "aaa.bbb.ccc" is stored as "aaa.bbb"; a
            // string with no dot makes tokenArray[1] throw IndexOutOfRangeException.
            var tokenArray = token.Split('.');
            var signatureRemovedToken = tokenArray[0] + "." + tokenArray[1];
            var blockedToken = new TokenBlockList()
            {
                BlockListedAt = DateTime.UtcNow,
                Token = signatureRemovedToken
            };
            UnitOfWork.TokenBlockList.Add(blockedToken);
            await UnitOfWork.SaveChangesAsync();
        }
    }
}
