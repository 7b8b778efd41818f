/*
 * Sender configuration for output: id, name, type, email or SMS value, active flag and creation
 * time as text.
 */
namespace Models.Dto.Configuration
{
    public class ConfigurationDto
    {
        public long Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Type { get; set; }
        public string? Email { get; set; }
        public string? SMS { get; set; }
        public bool Active { get; set; }
        public string? CreatedAt { get; set; }
    }
}
