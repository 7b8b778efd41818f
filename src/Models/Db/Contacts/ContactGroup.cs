/*
 * A contact group identified by its id within one tenant.
 */
namespace Models.Db.Contacts
{
    public class ContactGroup
    {
        public long Id { get; set; }
        public Guid TenantId { get; set; }
    }
}
