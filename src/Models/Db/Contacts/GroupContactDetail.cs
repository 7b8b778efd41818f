/*
 * Join row placing one contact in one group by their ids.
 */
namespace Models.Db.Contacts
{
    public class GroupContactDetail
    {
        public long Id { get; set; }
        public long ContactGroupId { get; set; }
        public long ContactId { get; set; }
    }
}
