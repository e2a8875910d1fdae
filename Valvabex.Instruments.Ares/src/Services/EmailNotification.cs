/*
 * Mails notifications over SMTP using the settings given at construction. Callers split recipient
 * text with GetEmailsFromText, check settings and addresses with AreEmailSettingsValid, then call
 * Send, or SendSilentlyAsync, which runs Send on a thread-pool task and logs any exception instead
 * of passing it on.
 */
namespace Valvabex.Instruments.Ares.Services
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using log4net;
    using Valvabex.Generics;

    /// <summary>
    /// Sends the run-end notification mails through the SMTP server of the email settings.
    /// </summary>
    public class EmailNotification
    {
        static readonly ILog Logger = Log.Initialize();
        readonly EmailSettings _settings;

        public EmailNotification(EmailSettings settings)
        {
            _settings = settings;
        }

        /// <summary>The addresses in a text separated by ';', ',' or white space.</summary>
        public static string[] GetEmailsFromText(string text)
        {
            // Null, empty or blank text gives an empty array, which AreEmailSettingsValid then
            // rejects.
            if (string.IsNullOrWhiteSpace(text))
                return new string[0];
            return text.Split(new[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A server, a sender and at least one address, all well formed.</summary>
        public static bool AreEmailSettingsValid(EmailSettings settings, string[] addresses)
        {
            return settings != null && !string.IsNullOrWhiteSpace(settings.SMTPServer) && settings.Port > 0
                && IsValidAddress(settings.MailSender)
                && addresses != null && addresses.Length > 0 && addresses.All(IsValidAddress);
        }

        static bool IsValidAddress(string address)
        {
            return !string.IsNullOrWhiteSpace(address) && Regex.IsMatch(address, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public void Send(string[] addresses, string subject, string body)
        {
            using (var message = new MailMessage { From = new MailAddress(_settings.MailSender), Subject = subject, Body = body })
            using (var client = new SmtpClient(_settings.SMTPServer, _settings.Port) { EnableSsl = _settings.IsSSLEncrypted })
            {
                foreach (var address in addresses)
                    message.To.Add(address);
                // Without a user name no credentials are set, and the stored password is decrypted
                // only when it is used.
                if (!string.IsNullOrEmpty(_settings.MailSenderUserName))
                    client.Credentials = new NetworkCredential(_settings.MailSenderUserName, AresEncryption.Decrypt(_settings.Password));
                client.Send(message);
            }
        }

        /// <summary>Sends in the background; a failure is only logged.</summary>
        public Task SendSilentlyAsync(string[] addresses, string subject, string body)
        {
            return Task.Run(() =>
            {
                // The exception is caught inside the task, so the returned task always completes
                // without a fault.
                try { Send(addresses, subject, body); }
                catch (Exception ex) { Logger.Error("Email notification failed", ex); }
            });
        }
    }
}
