/*
 * Sends a notification email to the recipients read from the stored list, using server settings
 * loaded into the shared static ConfigEmail on every call. With an empty list it only logs.
 * Otherwise it either authenticates with the configured account and port and attaches the given
 * file, or sends a plain message through the client's default port with no attachment. Send
 * failures are logged and not rethrown.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace EVMENO.Functions
{
    public class Email
    {
        public static ConfigEmail ConfigEmail = new ConfigEmail();

        public void EnviaEmail(string messagem, string assunto, string caminhoArquivo, string tipo)
        {
            var escrevearquivo = new EscreveArquivo();
            var lerArquivos = new LerArquivos();
            var listaEmails = lerArquivos.LerEmails();
            // This refills the static ConfigEmail that both branches read, so the values reflect
            // the configuration at the time of this call.
            lerArquivos.LerConfig(ConfigEmail);
            escrevearquivo.Escreve("Leu Configurações Email", false);

            if (listaEmails == string.Empty)
            {
                escrevearquivo.Escreve("Nenhum email cadastrado", false);
            }
            else
            {
                // If the setting can't be converted to a boolean, the exception is thrown here,
                // outside both try blocks, and reaches the caller.
                if (Convert.ToBoolean(ConfigEmail.AUTENTICACAO))
                {
                    escrevearquivo.Escreve("Envia Email Autenticado", false);

                    // Timeout is in milliseconds, so Send gives up after 10 seconds. A PORTA value
                    // that isn't numeric throws inside this initializer, before the try.
                    var smtp = new SmtpClient
                    {
                        Host = ConfigEmail.SMTP,
                        Port = Convert.ToInt32(ConfigEmail.PORTA),
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(ConfigEmail.EMAIL, ConfigEmail.SENHA),
                        Timeout = 10000
                    };

                    try
                    {
                        // listaEmails is passed as a single recipient string, so several addresses
                        // must be comma-separated.
                        // Mono's MailMessage.Dispose leaves the attachments open, so they are
                        // disposed too.
                        using (var message = new MailMessage(ConfigEmail.EMAIL, listaEmails, assunto, messagem))
                        using (message.Attachments)
                        {
                            message.BodyEncoding = Encoding.UTF8;
                            // This asks the server for a delivery status notice only when delivery
                            // fails.
                            message.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;
                            // The attachment holds the log file open until it is disposed. With no
                            // path the email goes without one; a path to a missing file throws and
                            // is caught below, so no email is sent.
                            if (caminhoArquivo != null) message.Attachments.Add(new Attachment(caminhoArquivo));

                            smtp.Send(message);
                        }

                        // This is reached only when Send returned without throwing. By then the
                        // using blocks have released the attachment, which frees the log file.
                        escrevearquivo.Escreve("Enviado com sucesso", false);
                    }
                    catch (Exception erro)
                    {
                        escrevearquivo.Escreve("Email não enviado: " + erro.Message, false);
                    }
                    finally
                    {
                        smtp.Dispose();
                    }
                }
                else
                {
                    try
                    {
                        escrevearquivo.Escreve("Envia Email Sem Autenticação", false);

                        using (var message = new MailMessage(ConfigEmail.EMAIL, listaEmails, assunto, messagem))
                        {
                            // Only the host is set, so the port, timeout and body encoding stay at
                            // the client's defaults.
                            var smtp = new SmtpClient(ConfigEmail.SMTP)
                            {
                                UseDefaultCredentials = false
                            };

                            smtp.Send(message);

                            escrevearquivo.Escreve("Enviado com Sucesso!", false);
                        }
                    }
                    catch (Exception erro)
                    {
                        escrevearquivo.Escreve("Email não enviado: " + erro.Message, false);
                    }
                }
            }
        }
    }
}
