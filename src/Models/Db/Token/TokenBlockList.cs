/*
 * Records a token string and the time it was block-listed.
 */
namespace Models.Db.Token
{
    public class TokenBlockList
    {
        public long Id { get; set; }
        public string Token { get; set; } = string.Empty;
        public DateTime BlockListedAt { get; set; }
    }
}
