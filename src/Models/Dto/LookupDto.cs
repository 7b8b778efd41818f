/*
 * A generic pair of id and optional name.
 */
namespace Models.Dto
{
    public class LookupDto
    {
        public long Id { get; set; }
        public string? Name { get; set; }
    }
}
