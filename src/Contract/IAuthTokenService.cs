/*
 * Contract for issuing an AuthToken from a user id, expiry time and payload, consuming refresh
 * tokens, and block-listing tokens.
 */
using Models.Db.Users;
using Models.Dto.Auth;
using System.Security.Claims;

namespace Infrastructure.Services.Contract
{
    public interface IAuthTokenService
    {
        Task<AuthToken> CreateTokens(string userId, int expiryTime, JwTokenPayLoad payload);
        Task<string> ValidateAndRemoveRefreshToken(AuthToken token);
        Task AddBlockList(string token);
    }
}
