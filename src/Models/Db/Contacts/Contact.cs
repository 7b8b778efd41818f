/*
 * A tenant's contact with an optional email address and phone number.
 */
namespace Models.Db.Contacts
{
    public class Contact
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
        public string? Email { get; set; }
        public string? PhoneNumber { get; set; }
    }
}
