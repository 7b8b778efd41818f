/*
 * Each test gets its own instance, so each starts an SmtpServer on a free loopback port with
 * implicit TLS. The server uses a self-signed localhost certificate added to the current user's
 * root store so that EmailService's TLS check accepts it, and it requires the login mailer/s3cret.
 * Received messages are parsed into Inbox, and assertions read them back. Service points
 * EmailService at that port with a chosen password. Dispose stops the server, waits for it,
 * removes the certificate and deletes the template file.
 */
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Infrastructure.Services.Implementation;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using MimeKit;
using Models;
using Models.Dto;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Net;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>A real SMTP server on 127.0.0.1 per test: implicit TLS, a login it checks, an inbox.</summary>
    public class EmailServiceTests : IDisposable
    {
        private readonly Inbox inbox = new();
        /// <summary>
        /// Cancels the server after 60 seconds at the latest, even if Dispose never runs.
        /// </summary>
        private readonly CancellationTokenSource stop = new(TimeSpan.FromSeconds(60));
        private readonly X509Certificate2 certificate;
        private readonly Task server;
        private readonly int port;
        /// <summary>
        /// A unique path per instance. Only one test writes the file, and File.Delete does not
        /// throw when it is absent.
        /// </summary>
        private readonly string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");

        public EmailServiceTests()
        {
            // "localhost" by SAN only: a system root named CN=localhost would shadow it in the chain.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=EmailServiceTests", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            // Validity starts five minutes in the past so small clock differences do not reject
            // it, and ends after an hour.
            certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddHours(1));
            // Only a copy loaded from RawData, which has no private key, goes into the trusted
            // root store.
            Root(store => store.Add(X509CertificateLoader.LoadCertificate(certificate.RawData)));

            // Port 0 makes the system pick a free port. The listener is stopped at once so the
            // SMTP server can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            // IsSecure(true) starts TLS from the first byte instead of STARTTLS.
            // AuthenticationRequired rejects mail sent without logging in.
            var options = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).IsSecure(true)
                    .Certificate(certificate).AuthenticationRequired())
                .Build();
            var listeners = new EndpointListenerFactory();
            var started = new TaskCompletionSource();
            listeners.EndpointStarted += (_, _) => started.TrySetResult();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(listeners);
            services.Add(inbox);
            services.Add(new DelegatingUserAuthenticator((user, password) => user == "mailer" && password == "s3cret"));
            server = new SmtpServer.SmtpServer(options, services).StartAsync(stop.Token);
            // Blocks until the endpoint is listening, or until the server task ends, for example
            // on a failure to bind, so a failed start cannot hang the constructor.
            Task.WaitAny(started.Task, server);
        }

        [Fact]
        public async Task SendEmailWithTemplate_DeliversTheTemplateWithItsParameters()
        {
            File.WriteAllText(template, "Hello {{Name}}, your code is {{Code}}");

            // ServerPath and EmailTemplateName together locate the template file, whose {{Name}}
            // placeholders are filled from Parameters.
            await Service().SendEmailWithTemplate(new EmailTemplateDataDto
            {
                ReceiverEmail = "ann@example.com", Subject = "Your code", ServerPath = Path.GetDirectoryName(template)!,
                EmailTemplateName = Path.GetFileName(template),
                Parameters = new() { ["Name"] = "Ann", ["Code"] = "4711" }
            });

            var message = Assert.Single(inbox.Messages);
            // From is built from SenderName and SenderEmail in the settings.
            Assert.Equal(("\"Shop\" <shop@example.com>", "ann@example.com"), (message.From.ToString(), message.To.ToString()));
            Assert.Equal(("Your code", "Hello Ann, your code is 4711"), (message.Subject, message.HtmlBody));
        }

        [Fact]
        public async Task PlanHtmlAndCampaign_AreSentAsGiven()
        {
            var service = Service();
            string[] to = { "a@example.com", "b@example.com", "c@example.com" };
            // With no template name, PlanHtml is sent as the HTML body as it is.
            await service.SendEmailWithTemplate(new EmailTemplateDataDto { ReceiverEmail = "ann@example.com", Subject = "Plain", PlanHtml = "<p>Plan</p>" });
            // The campaign call is synchronous and puts every recipient into the To field of a
            // single message.
            service.SendCampaignEmail(new CampaignEmailDto { ReceiverEmails = to.ToList(), Subject = "Sale", PlanHtml = "<b>50%</b>" });

            Assert.Equal(2, inbox.Messages.Count);
            Assert.Equal(("Plain", "<p>Plan</p>"), (inbox.Messages[0].Subject, inbox.Messages[0].HtmlBody));
            var campaign = inbox.Messages[1];
            Assert.Equal(to, campaign.To.Mailboxes.Select(m => m.Address));
            Assert.Equal(("Sale", "<b>50%</b>"), (campaign.Subject, campaign.HtmlBody));
        }

        [Fact]
        public async Task WrongPassword_DeliversNothingAndThrows()
        {
            // With a bad password, both the synchronous and the asynchronous send throw a plain
            // Exception, and the inbox stays empty.
            Assert.Throws<Exception>(() => Service("wrong").SendCampaignEmail(new CampaignEmailDto { ReceiverEmails = new() { "a@example.com" }, Subject = "Sale", PlanHtml = "x" }));
            await Assert.ThrowsAsync<Exception>(() => Service("wrong").SendEmailWithTemplate(new EmailTemplateDataDto { ReceiverEmail = "a@example.com", Subject = "Plain", PlanHtml = "x" }));

            Assert.Empty(inbox.Messages);
        }

        private EmailService Service(string password = "s3cret") => new(Options.Create(new AppSettingsDto
        {
            EmailSettings = new EmailSettingsDto
            {
                SmtpServer = "localhost", SmtpPort = port, SenderName = "Shop", SenderEmail = "shop@example.com",
                SmtpUsername = "mailer", SmtpPassword = password
            }
        }), NullLogger<EmailService>.Instance);

        public void Dispose()
        {
            stop.Cancel();
            // Waiting on a cancelled task throws AggregateException, which is expected here and
            // swallowed.
            try { server.Wait(TimeSpan.FromSeconds(10)); } catch (AggregateException) { }
            Root(store => store.Remove(certificate));
            File.Delete(template);
        }

        /// <summary>
        /// Opens the current user's root store read/write for one change and closes it on return.
        /// </summary>
        private static void Root(Action<X509Store> change)
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            change(store);
        }

        private class Inbox : MessageStore
        {
            public List<MimeMessage> Messages { get; } = new();

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
                ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                // The raw SMTP data is copied out of the pooled sequence and parsed by MimeKit. Ok
                // tells the client the message was accepted.
                Messages.Add(await MimeMessage.LoadAsync(new MemoryStream(buffer.ToArray()), cancellationToken));
                return SmtpResponse.Ok;
            }
        }
    }
}
