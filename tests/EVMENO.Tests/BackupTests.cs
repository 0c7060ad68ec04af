/*
 * Each test writes the settings files through Ambiente, runs a single scheduling check with
 * TesteService.Teste, and reads back only the part of the day's log that the check appended.
 * TesteComBanco gives every test its own folder with a real Firebird database and backup and copy
 * folders. Ambiente.Tarefa builds each task with overrides. One test follows a due backup end to
 * end: archive contents, copy, pruning and the saved task fields. The others judge the schedule
 * only by which "Executando Backup: name" lines appear, and the last calls ExecutaBackup.Backup
 * directly for a second database.
 */
using System;
using System.IO;
using System.Reflection;
using EVMENO.Functions;
using Xunit;

namespace EVMENO.Tests
{
    public class BackupTests : TesteComBanco
    {
        /// <summary>
        /// Indexed with (int)DayOfWeek, which counts from Sunday as 0, so the order must stay
        /// Sunday to Saturday.
        /// </summary>
        private static readonly string[] Dias =
            { "TAREFA_DOMINGO", "TAREFA_SEGUNDA", "TAREFA_TERCA", "TAREFA_QUARTA", "TAREFA_QUINTA", "TAREFA_SEXTA", "TAREFA_SABADO" };

        /// <summary>Writes the tasks, runs one check and returns the log it wrote.</summary>
        private static string Verifica(params string[][] tarefas)
        {
            Ambiente.Grava("Tarefas.xml", tarefas);
            // The day's log is shared by every test, so its length is taken first and
            // Substring(antes) then keeps only what this check wrote.
            var antes = Ambiente.LeLog().Length;
            new TesteService().Teste();
            return Ambiente.LeLog().Substring(antes);
        }

        [Fact]
        public void TarefaDevidaGeraOArquivoCopiaPodaERegistraAExecucao()
        {
            // Pruning is checked with three dated files: an archive 8 days old, one 6 days old,
            // and a log named for a past day whose write time is only 3 days old.
            var antigo = Path.Combine(Backup, "antigo.7z");
            var recente = Path.Combine(Backup, "recente.7z");
            // Same TQSBACKUP plus ddMMyyyy name and folder as Ambiente.Log, so the log pruning
            // treats it as an old day's log.
            var logAntigo = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "TQSBACKUP01012000.txt");
            foreach (var arquivo in new[] { antigo, recente, logAntigo }) File.WriteAllText(arquivo, "");
            File.SetLastWriteTime(antigo, DateTime.Now.AddDays(-8));
            File.SetLastWriteTime(recente, DateTime.Now.AddDays(-6));
            File.SetLastWriteTime(logAntigo, DateTime.Now.AddDays(-3));

            // The error count starts at 1 so that the later assertion can show a successful run
            // resets it to 0.
            Verifica(Ambiente.Tarefa("EVMENO", "TAREFA_QTD_ERROS_TENTATIVAS=1"));

            // Exactly one archive, named after the database, must appear; it holds the .fbk and
            // .log that share its base name.
            var arquivo7z = Assert.Single(Directory.GetFiles(Backup, "EVMENO*.7z"));
            var conteudo = Ambiente.Executa("7z", "l \"" + arquivo7z + "\"").Item2;
            var nome = Path.GetFileNameWithoutExtension(arquivo7z);
            Assert.Contains(nome + ".fbk", conteudo);
            Assert.Contains(nome + ".log", conteudo);
            // No working subfolder may remain in the backup folder after packing.
            Assert.Empty(Directory.GetDirectories(Backup));
            Assert.Equal(File.ReadAllBytes(arquivo7z), File.ReadAllBytes(Path.Combine(Copia, nome + ".7z")));

            // The run time is saved as an OLE Automation date and must fall within the last 5
            // minutes.
            var ultima = DateTime.FromOADate(Convert.ToDouble(Ambiente.Campo("TAREFA_DT_HR_ULT_TAREFA")));
            Assert.InRange(ultima, DateTime.Now.AddMinutes(-5), DateTime.Now);
            Assert.Equal("0", Ambiente.Campo("TAREFA_QTD_ERROS_TENTATIVAS"));

            // The 8-day archive and the old-named log are gone while the 6-day archive stays, so
            // the archive cutoff lies between 6 and 8 days.
            Assert.False(File.Exists(antigo));
            Assert.True(File.Exists(recente));
            Assert.False(File.Exists(logAntigo));

            // A second check right after must not start the task again, because it already ran
            // today.
            var segunda = Ambiente.LeLog().Length;
            new TesteService().Teste();
            Assert.DoesNotContain("Executando Backup", Ambiente.LeLog().Substring(segunda));
        }

        // Each task names a database that DataBases.xml lacks, so a due task only logs its start.
        [Fact]
        public void SemanalPeloDiaEUmaVezPorDiaNoHorario()
        {
            // In an OLE Automation date the integer part is the day and the fraction is the time.
            // At 18:00 on day 45000, agora is 45000.75.
            var agora = DateTime.Now.ToOADate();
            // Traced with agora 45000.75: ontemDepoisDoHorario last ran at 44999.5, yesterday
            // noon, so it is due; antesDoHorario gets TAREFA_HORARIO 0.76, which is 14.4 minutes
            // from now, so it is not yet due. The intervalo task with TAREFA_FREQUENCIA_DIA=1 is
            // expected to run although it last ran now.
            var log = Verifica(
                Ambiente.Tarefa("devida"),
                Ambiente.Tarefa("foraDoDia", Dias[(int)DateTime.Now.DayOfWeek] + "=False"),
                Ambiente.Tarefa("jaExecutada", "TAREFA_DT_HR_ULT_TAREFA=" + agora),
                Ambiente.Tarefa("ontemDepoisDoHorario", "TAREFA_DT_HR_ULT_TAREFA=" + ((int)agora - 0.5)),
                Ambiente.Tarefa("antesDoHorario", "TAREFA_HORARIO=" + (agora - (int)agora + 0.01)),
                Ambiente.Tarefa("intervalo", "TAREFA_DT_HR_ULT_TAREFA=" + agora, "TAREFA_FREQUENCIA_DIA=1"));

            Assert.Contains("Executando Backup: devida", log);
            Assert.DoesNotContain("Executando Backup: foraDoDia", log);
            Assert.DoesNotContain("Executando Backup: jaExecutada", log);
            Assert.Contains("Executando Backup: ontemDepoisDoHorario", log);
            Assert.DoesNotContain("Executando Backup: antesDoHorario", log);
            Assert.Contains("Executando Backup: intervalo", log);
        }

        [Fact]
        public void NoMesmoDiaRepeteEnquantoErrosMenorQueTentativas()
        {
            // Midnight today as an OLE Automation date, so both tasks count as already run today.
            var hoje = (int)DateTime.Now.ToOADate();
            // With 2 errors against 3 tries the task is retried; with 3 against 3 it is not.
            var log = Verifica(
                Ambiente.Tarefa("comTentativas", "TAREFA_DT_HR_ULT_TAREFA=" + hoje, "TAREFA_QTD_ERROS_TENTATIVAS=2", "TAREFA_QTD_TENTATIVAS=3"),
                Ambiente.Tarefa("semTentativas", "TAREFA_DT_HR_ULT_TAREFA=" + hoje, "TAREFA_QTD_ERROS_TENTATIVAS=3", "TAREFA_QTD_TENTATIVAS=3"));

            Assert.Contains("Executando Backup: comTentativas", log);
            Assert.DoesNotContain("Executando Backup: semTentativas", log);
        }

        [Fact]
        public void MensalPelaSemanaDoMesEApenasAtivas()
        {
            // The monthly tasks take their week from the same Execucao.GetWeekOfMonth the check
            // uses, so mensal matches today and outraSemana, one week later, does not.
            var semana = Execucao.GetWeekOfMonth(DateTime.Now);
            var log = Verifica(
                Ambiente.Tarefa("mensal", "TAREFA_PERIODICIDADE=1", "TAREFA_SEMANA_MES=" + semana),
                Ambiente.Tarefa("mensalJaExecutada", "TAREFA_PERIODICIDADE=1", "TAREFA_SEMANA_MES=" + semana,
                    "TAREFA_DT_HR_ULT_TAREFA=" + DateTime.Now.ToOADate()),
                Ambiente.Tarefa("outraSemana", "TAREFA_PERIODICIDADE=1", "TAREFA_SEMANA_MES=" + (semana + 1)),
                Ambiente.Tarefa("inativa", "TAREFA_STATUS=0"));

            Assert.Contains("Executando Backup: mensal", log);
            Assert.DoesNotContain("Executando Backup: mensalJaExecutada", log);
            Assert.DoesNotContain("Executando Backup: outraSemana", log);
            Assert.DoesNotContain("Executando Backup: inativa", log);
        }

        [Fact]
        public void SegundoBancoRestauraComAsSuasConfiguracoes()
        {
            var outro = Path.Combine(Pasta, "OUTRO.fdb");
            Ambiente.CriaBanco(outro);
            // The first database's Gbak folder does not exist: a restore that used it would throw.
            Ambiente.Grava("DataBases.xml",
                new[] { "DATABASE_NAME=PRIMEIRO", "DATABASE_PATH_LIBRARY=" + Path.Combine(Pasta, "semGbak") },
                Ambiente.Banco("OUTRO", outro));
            // OUTRO's own backup settings, with its own backup path and an empty copy path.
            Ambiente.Grava("Backups_OUTRO.xml", new[] { "BACKUP_NAME=OUTRO", "BACKUP_PATH_BACKUP=" + Backup, "BACKUP_PATH_BACKUP_COPIA=" });
            Ambiente.Grava("Tarefas.xml", Ambiente.Tarefa("OUTRO"));

            // Called directly with the database name and task id "1", the id that Ambiente.Tarefa
            // documents.
            new ExecutaBackup().Backup("OUTRO", "1", false);

            // The archive exists only if the restore used OUTRO's Gbak folder.
            Assert.Single(Directory.GetFiles(Backup, "OUTRO*.7z"));
        }
    }
}
