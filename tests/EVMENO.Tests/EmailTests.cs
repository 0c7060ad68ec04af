/*
 * Tests for the mail path after a failed backup, sent to a local aiosmtpd receiver (Receptor) and
 * checked in the text its Debugging handler prints. The tests check the error count saved in
 * Tarefas.xml, the recipient header, the base64 log attachment and the message body. The last test
 * calls Email.EnviaEmail directly with no recipients file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMENO.Functions;
using Xunit;

namespace EVMENO.Tests
{
    public class EmailTests : TesteComBanco
    {
        [Fact]
        public void BackupQueFalhaNaoGeraArquivoContaOErroEEnviaOLogAosDestinatarios()
        {
            // The database path names a file that was never created, so gbak fails and leaves a
            // log but no archive.
            Ambiente.Grava("DataBases.xml", Ambiente.Banco("EVMENO", Path.Combine(Pasta, "nada.fdb")));
            Ambiente.Grava("Config.xml", new[] { "PORTA=2526", "AUTENTICACAO=True" });
            // Two recipient entries are expected to go out as one message with both in a single To
            // header.
            Ambiente.Grava("Email_Dest.xml", new[] { "EMAIL=a@localhost" }, new[] { "EMAIL=b@localhost" });
            // The count starts at 1 and the test expects 2, so one failure adds exactly one.
            Ambiente.Grava("Tarefas.xml", Ambiente.Tarefa("EVMENO", "TAREFA_QTD_ERROS_TENTATIVAS=1"));
            string recebido;
            using (var receptor = new Receptor(2526))
            {
                new TesteService().Teste();
                // Polls the receiver for up to 30 seconds; on timeout the day's log is shown as
                // the failure message.
                Assert.True(Ambiente.Espera(() => receptor.Recebido.Contains("END MESSAGE")), Ambiente.LeLog());
                recebido = receptor.Recebido;
            }

            Assert.Empty(Directory.GetFiles(Backup, "*.7z", SearchOption.AllDirectories));
            Assert.Equal("2", Ambiente.Campo("TAREFA_QTD_ERROS_TENTATIVAS"));

            // Exactly one message for two recipients.
            Assert.Single(Regex.Matches(recebido, "MESSAGE FOLLOWS"));
            Assert.Contains("To: a@localhost, b@localhost", recebido);
            var log = Directory.GetFiles(Backup, "*.log", SearchOption.AllDirectories).Single();
            // The attachment's base64 text follows its filename header; decoded, it must equal the
            // gbak log byte for byte.
            var anexo = Regex.Match(recebido, "filename=" + Path.GetFileName(log) + @"\s+([A-Za-z0-9+/=\s]+)").Groups[1].Value;
            Assert.Equal(File.ReadAllText(log), Encoding.UTF8.GetString(Convert.FromBase64String(anexo)));
            // Sending released the log file.
            File.Open(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void BackupQueFalhaContaOErroMesmoQuandoOEmailLanca()
        {
            Ambiente.Grava("DataBases.xml", Ambiente.Banco("EVMENO", Path.Combine(Pasta, "nada.fdb")));
            // An empty port makes EnviaEmail throw.
            Ambiente.Grava("Config.xml", new[] { "PORTA=", "AUTENTICACAO=True" });
            Ambiente.Grava("Email_Dest.xml", new[] { "EMAIL=a@localhost" });
            Ambiente.Grava("Tarefas.xml", Ambiente.Tarefa("EVMENO"));

            new TesteService().Teste();

            // The error count still rises to 1 although sending the mail threw.
            Assert.Equal("1", Ambiente.Campo("TAREFA_QTD_ERROS_TENTATIVAS"));
        }

        // Without authentication the port is SmtpClient's default, 25.
        [Theory]
        [InlineData("False", 25)]
        [InlineData("True", 2526)]
        public void BackupQueLancaEnviaOErroSemAnexo(string autenticacao, int porta)
        {
            // Gbak can't be started from a folder that does not exist, so Backup throws into Execucao.
            Ambiente.Grava("DataBases.xml", new[] { "DATABASE_NAME=EVMENO", "DATABASE_PATH_LIBRARY=" + Path.Combine(Pasta, "semGbak") });
            // Port 2526 is written in both cases; only the authenticated case is expected to use
            // it.
            Ambiente.Grava("Config.xml", new[] { "PORTA=2526", "AUTENTICACAO=" + autenticacao });
            Ambiente.Grava("Email_Dest.xml", new[] { "EMAIL=a@localhost" });
            Ambiente.Grava("Tarefas.xml", Ambiente.Tarefa("EVMENO"));
            using (var receptor = new Receptor(porta))
            {
                new TesteService().Teste();
                Assert.True(Ambiente.Espera(() => receptor.Recebido.Contains("END MESSAGE")), Ambiente.LeLog());
                // The authenticated branch sends the body in UTF-8, base64-encoded.
                var corpo = autenticacao == "True"
                    ? Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(receptor.Recebido, @"\n\n([A-Za-z0-9+/=\s]+)-+ END MESSAGE").Groups[1].Value))
                    : receptor.Recebido;
                Assert.Contains("Erro ao executar o Backup! Erro :", corpo);
                // When Backup throws, the mail carries the error text and no attachment.
                Assert.DoesNotContain("attachment", receptor.Recebido);
            }
        }

        [Fact]
        public void SemDestinatariosNadaEEnviado()
        {
            Ambiente.Grava("Config.xml", new[] { "PORTA=2526" });
            // With the recipients file gone there is nobody to send to.
            File.Delete(Ambiente.Pasta + "Email_Dest.xml");
            using (var receptor = new Receptor(2526))
            {
                var antes = Ambiente.LeLog().Length;
                new Email().EnviaEmail("Erro ao executar o Backup!", "TQSGBAR - Manager", null, "B");
                // The empty recipient list is reported in the log, and the receiver gets no
                // message.
                Assert.Contains("Nenhum email cadastrado", Ambiente.LeLog().Substring(antes));
                Assert.DoesNotContain("MESSAGE FOLLOWS", receptor.Recebido);
            }
        }
    }
}
