/*
 * Holds the SMTP server and port, the sender's name and address, and the login used with that
 * server.
 */
namespace Models
{
    public class EmailSettingsDto
    {
        public string SmtpServer { get; set; } = string.Empty;
        public int SmtpPort { get; set; }
        public string SenderName { get; set; } = string.Empty;
        public string SenderEmail { get; set; } = string.Empty;
        public string SmtpUsername { get; set; } = string.Empty;
        public string SmtpPassword { get; set; } = string.Empty;
    }
}
