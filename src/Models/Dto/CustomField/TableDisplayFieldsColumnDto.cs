/*
 * A selectable column: id, label and whether it is a default column.
 */
namespace Models.Dto.CustomField
{
    public class TableDisplayFieldsColumnDto
    {
        public long Id { get; set; }
        public string Label { get; set; } = string.Empty;
        public bool IsDefault { get; set; }
    }
}
