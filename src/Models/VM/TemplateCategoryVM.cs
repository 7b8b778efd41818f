/*
 * Carries a template category's name and the workspace it belongs to.
 */
namespace Models.VM
{
    public class TemplateCategoryVM
    {
        public string Name { get; set; } = string.Empty;
        public long WorkspaceId { get; set; }
    }
}
