namespace Models.Db.Contacts
{
    public class ContactGroup
    {
        public long Id { get; set; }
    }
}
