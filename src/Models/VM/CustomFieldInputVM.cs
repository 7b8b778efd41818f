/*
 * A value entered for one custom field, named by its id.
 */
namespace Models.VM
{
    public class CustomFieldInputVM
    {
        public long CustomFieldsId { get; set; }
        public string? Value { get; set; }
    }
}
