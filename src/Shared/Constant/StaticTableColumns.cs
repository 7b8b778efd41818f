using Models.Dto.CustomField;

namespace Shared.Constant
{
    public static class StaticTableColumns
    {
        /// <summary>
        /// The contact table's own columns. Their ids are negative, so no custom field id can take
        /// them.
        /// </summary>
        public static readonly List<TableDisplayFieldsColumnDto> ContactTableStaticColumns = new()
        {
            new TableDisplayFieldsColumnDto { Id = -1, Label = "Name", IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -2, Label = "Email", IsDefault = true },
            new TableDisplayFieldsColumnDto { Id = -3, Label = "Phone", IsDefault = true }
        };
    }
}
