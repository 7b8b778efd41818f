/*
 * A display column for output: id, name, whether active and its position.
 */
namespace Models.Dto.CustomField
{
    public class CustomFieldTableDisplayFieldsDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public int OrderNo { get; set; }
    }
}
