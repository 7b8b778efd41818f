/*
 * Sends HTML email over SMTP with MailKit, using the sender and server settings from the bound
 * AppSettingsDto. SendEmailWithTemplate either uses supplied HTML or reads a template file and
 * fills its {{Key}} placeholders. SendCampaignEmail sends given HTML to a list of recipients. Both
 * go through the private sender, which returns false on any failure, and both throw when it does.
 * The private sender runs synchronously, and each call opens, authenticates and closes its own
 * connection.
 */
using Infrastructure.Services.Contract;
using MailKit.Net.Smtp;
using MimeKit;
using Shared.Constant;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Models;
using Microsoft.Extensions.Options;
using Models.Dto;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Services.Implementation;

public class EmailService : IEmailService
{
    private readonly AppSettingsDto options;
    private ILogger<EmailService> _logger;

    public EmailService(IOptions<AppSettingsDto> options, ILogger<EmailService> logger)
    {
        this.options = options.Value;
        _logger = logger;
        
    }
    
    public async Task SendEmailWithTemplate(EmailTemplateDataDto data)
    {
        // A template name, when given, takes precedence over PlanHtml.
        var planHtml = data.PlanHtml ?? string.Empty;
        if (!string.IsNullOrEmpty(data.EmailTemplateName))
        {
            planHtml = await GetTemplate(data.ServerPath, data.EmailTemplateName, data.Parameters);
        }
        // Send runs synchronously. A failure is logged there, then thrown here to the caller.
        if (!SendEmailAsync(new List<string>(1) { data.ReceiverEmail }, data.Subject, planHtml))
        {
            throw new Exception("Email not sent");
        }
    }

    public void SendCampaignEmail(CampaignEmailDto data)
    {
        var planHtml = data.PlanHtml ?? string.Empty;
        
        if (!SendEmailAsync(data.ReceiverEmails, data.Subject, planHtml))
        {
            throw new Exception("Email not sent");
        }
    }

    /// <summary>
    /// Reads the file under serverPath and replaces each {{Key}} with its value; for example,
    /// {{Code}} with Code=42 becomes 42. Placeholders that have no matching parameter stay in the
    /// text.
    /// </summary>
    private async Task<string> GetTemplate(string serverPath, string templatePath, Dictionary<string, string> parameters = null)
    {
        var filePath = Path.Combine(serverPath, templatePath);
        string result = await File.ReadAllTextAsync(filePath);

        if (parameters != null)
        {
            foreach (var parameter in parameters)
            {
                result = result.Replace("{{" + parameter.Key + "}}", parameter.Value);
            }
        }

        return result;
    }

    private bool SendEmailAsync(List<string> email, string subject, string message)
    {
        try
        {
            //Mail From
            string smtpServer = options?.EmailSettings?.SmtpServer ?? string.Empty;
            // Missing settings fall back to port 465 and to empty strings for the rest.
            int smtpPort = options?.EmailSettings?.SmtpPort ?? 465;
            string senderName = options?.EmailSettings?.SenderName ?? string.Empty;
            string senderEmail = options?.EmailSettings?.SenderEmail ?? string.Empty;
			string smtpUsername = options?.EmailSettings?.SmtpUsername ?? string.Empty;
			string smtpPassword = options?.EmailSettings?.SmtpPassword ?? string.Empty;

            _logger.LogInformation("*************** ########: calling MimeMessage Setup: ");
            var mimeMessage = new MimeMessage();

            // adding senders address
            mimeMessage.From.Add(new MailboxAddress(senderName, senderEmail));

            // One recipient or many, all become To addresses with empty display names, so every
            // recipient sees the others.
            if (email.Count == 1)
            {
                mimeMessage.To.Add(new MailboxAddress("", email[0]));
            }
            else
            {
                mimeMessage.To.AddRange(email.Select(e => new MailboxAddress("", e)));
            }

            mimeMessage.Subject = subject;
            mimeMessage.Body = new TextPart("html")
            {
                Text = message
            };

            using (var smtpClient = new MailKit.Net.Smtp.SmtpClient())
            {
                _logger.LogInformation("*************** ########: calling ConnectAsync(): ");
                // The third argument requests SSL from the start of the connection, which matches
                // the 465 default.
                smtpClient.Connect(smtpServer, smtpPort, true);

                _logger.LogInformation("*************** ########: calling AuthenticateAsync(): ");
                smtpClient.Authenticate(smtpUsername, smtpPassword);
                try
                {
                    _logger.LogInformation("*************** ########: calling SendAsync(): ");
                    smtpClient.Send(mimeMessage);
                    _logger.LogInformation("*************** ########: EMAIL SENT!!!!!!!");
                }
                catch (Exception ex)
                {
                    _logger.LogInformation("******** ERROR ******* ########: ERROR WHILE SENDING EMAIL: ");
                    _logger.LogInformation("Error While trying to sending");
                    _logger.LogError(ex.Message);
                    // Rethrown after logging so the outer catch also logs it and returns false;
                    // the finally block still disconnects.
                    throw;
                }
                finally
                {
                    smtpClient.Disconnect(true);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogInformation("Error inside EmailService:  ");
            _logger.LogError(e.Message);
            _logger.LogError(e?.InnerException?.Message);
            // A failure in connect, authenticate or send ends here as false rather than as an
            // exception.
            return false;
        }
    }
}
