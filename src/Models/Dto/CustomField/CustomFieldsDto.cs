/*
 * Custom field for output, mapped by name from CustomFields; the owning UserId is not carried.
 */
namespace Models.Dto.CustomField
{
    public class CustomFieldsDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public bool Active { get; set; }
        public int TargetType { get; set; }
        public int OrderNo { get; set; }
    }
}
