/*
 * Pairs a custom field target type with an array of custom fields.
 */
using Models.Dto.CustomField;

namespace Models.VM
{
    public class CustomFieldActiveVM
    {
        public int TargetType { get; set; }
        public CustomFieldsDto[]? CustomFields { get; set; }
    }
}
