/*
 * Per-user column choice for a target type: which column id shows, whether active, and its order.
 */
namespace Models.Db.CustomField
{
    public class CustomFieldTableDisplayFields
    {
        public int Id { get; set; }
        public string UserId { get; set; } = string.Empty;
        public int TargetType { get; set; }
        public long ColumnId { get; set; }
        public bool IsActive { get; set; }
        public int OrderNo { get; set; }
    }
}
