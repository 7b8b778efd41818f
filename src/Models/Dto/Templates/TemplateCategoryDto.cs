/*
 * Template category for output, with CreatedAt as text and Usage as an integer.
 */
namespace Models.Dto.Templates
{
    public class TemplateCategoryDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public long WorkspaceId { get; set; }
        public bool Active { get; set; }
        public string? CreatedAt { get; set; }
        public int Usage { get; set; }
    }
}
