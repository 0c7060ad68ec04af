/*
 * Starts the built EVMENO.exe as a daemon under mono-service and, separately, installs and removes
 * it with installutil, judging each by the day's log or by installer output.
 */
using System;
using System.IO;
using Xunit;

namespace EVMENO.Tests
{
    public class ServicoTests
    {
        /// <summary>
        /// The service writes its log beside EVMENO.exe, so every log read passes this folder.
        /// </summary>
        private static readonly string Saida = Ambiente.Saida;

        [Fact]
        public void ServicoIniciaVerificaAsTarefasEEncerra()
        {
            // An inactive task lets the verification run to its end without starting a backup.
            Ambiente.Grava("Tarefas.xml", Ambiente.Tarefa("EVMENO", "TAREFA_STATUS=0"));
            // mono-service writes the daemon's process id into this lock file, and the kill in the
            // finally block reads it.
            var trava = Path.Combine(Path.GetTempPath(), "evmeno-" + Guid.NewGuid().ToString("N") + ".lock");
            var antes = Ambiente.LeLog(Saida).Length;

            Assert.Equal(0, Ambiente.Executa("mono-service", "-l:" + trava + " EVMENO.exe", Saida).Item1);
            try
            {
                // Kill the daemon only after it has logged the end of reading the tasks file.
                Assert.True(Ambiente.Espera(() => Ambiente.LeLog(Saida).Substring(antes).Contains("Fim leitura arquivo de Tarefas")));
            }
            finally
            {
                Ambiente.Executa("kill", File.ReadAllText(trava).Trim());
            }
            // The default signal from kill must make the service log that it stopped.
            Assert.True(Ambiente.Espera(() => Ambiente.LeLog(Saida).Substring(antes).Contains("Serviço encerrado")));

            var log = Ambiente.LeLog(Saida).Substring(antes);
            // The start must be logged before the first task check.
            Assert.True(log.IndexOf("Serviço iniciado") < log.IndexOf("Inicia a verificação de tarefas"), log);
        }

        [Fact]
        public void InstaladorExecutaOsPassosDoProjectInstaller()
        {
            // Output from the install and uninstall runs must show that the installer's commit and
            // after-uninstall steps ran.
            var instala = Ambiente.Executa("mono", "/usr/lib/mono/4.5/installutil.exe EVMENO.exe", Saida);
            Assert.True(instala.Item1 == 0, instala.Item2);
            Assert.Contains("OnCommitted", instala.Item2);

            var remove = Ambiente.Executa("mono", "/usr/lib/mono/4.5/installutil.exe /u EVMENO.exe", Saida);
            Assert.True(remove.Item1 == 0, remove.Item2);
            Assert.Contains("OnAfterUninstall", remove.Item2);
        }
    }
}
