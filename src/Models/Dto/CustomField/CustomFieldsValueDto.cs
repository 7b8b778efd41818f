/*
 * Mirrors ContactCustomFields member for member; MappingProfile maps the entity here by name.
 */
namespace Models.Dto.CustomField
{
    public class CustomFieldsValueDto
    {
        public int Id { get; set; }
        public long ContactId { get; set; }
        public long CustomFieldsId { get; set; }
        public string? Value { get; set; }
    }
}
