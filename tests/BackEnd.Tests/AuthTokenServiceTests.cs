/*
 * Tests AuthTokenService and TokenValidationService, each test on a fresh TestDb. Service fixes
 * the signing key, issuer and audience, and Create issues an access and refresh token pair for one
 * user, with the refresh lifetime and signing key chosen per call. The tests cover one-time use of
 * refresh tokens, the access token's claims and lifetime, refusal of expired, mismatched, unknown
 * and wrongly signed tokens, and what the two block lists keep.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Infrastructure.Services.Implementation;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.Dto.Auth;
using Xunit;

namespace BackEnd.Tests
{
    public class AuthTokenServiceTests
    {
        private const string Key = "0123456789abcdef0123456789abcdef";

        private static AuthTokenService Service(TestDb db)
        {
            var settings = new AppSettingsDto { Jwt = new() { Key = Key, Issuer = "api", Audience = "app" } };
            // UnitOfWork and Mapper are set after construction, tying the service to this test's
            // database.
            return new AuthTokenService(Options.Create(settings)) { UnitOfWork = db.UnitOfWork, Mapper = TestDb.Mapper };
        }

        private static readonly Guid Tenant = Guid.NewGuid();

        private static Task<AuthToken> Create(AuthTokenService service, string user, int days = 7, string key = Key)
        {
            // days sets the refresh token's lifetime and Expiry 2 sets the access token's lifetime
            // in hours, as the claims test checks.
            return service.CreateTokens(user, days, new JwTokenPayLoad
            {
                UserId = user, UserEmail = "a@x.io", UserName = "Ann", TenantId = Tenant, Timezone = "UTC", DateTimeFormat = "dd/MM/yyyy",
                Roles = ["Admin", "Agent"], Expiry = 2, JwtKey = key, Issuer = "api", Audience = "app"
            });
        }

        private static void Near(DateTime expected, DateTime actual)
        {
            // Allows a minute either way, since the expected times are taken after the tokens are
            // issued.
            Assert.InRange(actual, expected.AddMinutes(-1), expected.AddMinutes(1));
        }

        [Fact]
        public async Task Tokens_ValidateOnceAndRotate()
        {
            using var db = new TestDb();
            var service = Service(db);
            var first = await Create(service, "u1");

            // Validation returns the user id once and consumes the refresh token.
            Assert.Equal("u1", await service.ValidateAndRemoveRefreshToken(first));
            var second = await Create(service, "u1");

            Assert.NotEqual(first.RefreshToken, second.RefreshToken);
            // A consumed token is still refused even though the user now holds a newer pair.
            Assert.Null(await service.ValidateAndRemoveRefreshToken(first));
            Assert.Equal("u1", await service.ValidateAndRemoveRefreshToken(second));
        }

        [Fact]
        public async Task CreateTokens_SignsClaimsAndStoresRow()
        {
            using var db = new TestDb();
            var tokens = await Create(Service(db), "u1");

            var user = new JwtSecurityTokenHandler().ValidateToken(tokens.AccessToken, new TokenValidationParameters
            {
                ValidIssuer = "api", ValidAudience = "app", IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key))
            }, out var jwt);
            // Custom claims use urn: names; each claim type lines up with the expected value at
            // the same position.
            string[] types = [ClaimTypes.NameIdentifier, ClaimTypes.Email, ClaimTypes.Name, "urn:TenantId", "urn:Timezone", "urn:DateTimeFormat"];
            Assert.Equal(["u1", "a@x.io", "Ann", Tenant.ToString(), "UTC", "dd/MM/yyyy"], types.Select(x => user.FindFirst(x)?.Value));
            Assert.Equal(["Admin", "Agent"], user.FindAll(ClaimTypes.Role).Select(x => x.Value));
            Near(DateTime.UtcNow.AddHours(2), jwt.ValidTo);

            // A new context reads the saved row rather than entities the service tracks.
            var row = Assert.Single(db.NewContext().RefreshToken);
            Assert.Equal((tokens.RefreshToken, "u1"), (row.Token, row.UserId));
            Near(DateTime.UtcNow.AddDays(7), row.ExpiryDate);
        }

        [Fact]
        public async Task Validate_RefusesExpiredForeignUnknownAndForged()
        {
            using var db = new TestDb();
            var service = Service(db);
            // days -1 issues a refresh token that has already expired; validating it gives null
            // and its row is gone.
            Assert.Null(await service.ValidateAndRemoveRefreshToken(await Create(service, "u1", -1)));
            Assert.Empty(db.NewContext().RefreshToken);

            var mine = await Create(service, "u1");
            var other = await Create(service, "u2");
            // u2's access token paired with u1's refresh token is refused, and u1's row is kept.
            other.RefreshToken = mine.RefreshToken;
            Assert.Null(await service.ValidateAndRemoveRefreshToken(other));
            Assert.Contains(db.NewContext().RefreshToken, x => x.Token == mine.RefreshToken);
            mine.RefreshToken = "unknown";
            Assert.Null(await service.ValidateAndRemoveRefreshToken(mine));

            // Uppercasing turns a-f into A-F, giving a different key of the same length, so the
            // signature check throws instead of returning null.
            var forged = await Create(service, "u1", 7, Key.ToUpper());
            await Assert.ThrowsAsync<Exception>(() => service.ValidateAndRemoveRefreshToken(forged));
        }

        [Fact]
        public async Task BlockLists_KeepHeaderAndPayload()
        {
            using var db = new TestDb();
            var auth = Service(db);
            string[] jwts = [(await Create(auth, "u0")).AccessToken, (await Create(auth, "u1")).AccessToken, (await Create(auth, "u2")).AccessToken];
            // A JWT is header.payload.signature; cutting at the last dot drops the signature.
            var heads = jwts.Select(x => x[..x.LastIndexOf('.')]).ToList();
            await auth.AddBlockList(jwts[0]);
            var row = Assert.Single(db.NewContext().TokenBlockList);
            Assert.Equal(heads[0], row.Token);
            Near(DateTime.UtcNow, row.BlockListedAt);

            var cache = new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));
            var context = new DefaultHttpContext();
            // A session over an in-memory cache gives TokenValidationService an HTTP session to
            // work with.
            var session = new DistributedSessionStore(cache, NullLoggerFactory.Instance).Create("s1", TimeSpan.FromHours(1), TimeSpan.FromHours(1), () => true, true);
            context.Features.Set<ISessionFeature>(new SessionFeature { Session = session });
            var accessor = new HttpContextAccessor { HttpContext = context };
            var service = new TokenValidationService(accessor);
            jwts.Take(2).ToList().ForEach(service.BlocklistToken);

            // Only the first two tokens were blocked, so the third reads false.
            Assert.Equal([true, true, false], jwts.Select(x => service.IsTokenBlockListed(new JsonWebToken(x))));
            accessor.HttpContext = null;
            service.BlocklistToken(jwts[2]);
            // With no HTTP context, blocking does not throw and even the token blocked earlier
            // reads as not blocked.
            Assert.False(service.IsTokenBlockListed(new JsonWebToken(jwts[0])));
        }
    }
}
