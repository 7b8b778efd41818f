/*
 * A named sender configuration; Type follows ConfigurationType and Config holds the sender.
 */
namespace Models.VM
{
    public class ConfigurationVM
    {
        public string FullName { get; set; } = string.Empty;
        public int Type { get; set; }
        public string? Config { get; set; }
    }
}
