/*
 * Defines a custom field: its name, its value type as text, whether it is required, and its target
 * type.
 */
namespace Models.VM
{
    public class CustomFieldVM
    {
        public string Name { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public int TargetType { get; set; }
    }
}
