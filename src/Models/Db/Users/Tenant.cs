/*
 * A tenant keyed by Guid, with optional name, address parts, phone, postal code and last update
 * time.
 */
namespace Models.Db.Users
{
    public class Tenant
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? Country { get; set; }
        public string? Phone { get; set; }
        public string? ZipCode { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
