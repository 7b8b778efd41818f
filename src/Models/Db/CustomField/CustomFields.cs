/*
 * A custom field defined per user id: name, type as text, whether required and active, target type
 * and order.
 */
namespace Models.Db.CustomField
{
    public class CustomFields
    {
        public int Id { get; set; }
        public string UserId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public bool Active { get; set; }
        public int TargetType { get; set; }
        public int OrderNo { get; set; }
    }
}
