/*
 * Decides on each call which scheduled tasks are due and starts a backup for each one.
 * StartingTime loads the tasks into the shared TarefasExecutar array through
 * LerArquivos.LerTarefas. It then compares each active task's weekday flags, week of month, time
 * slot and last-run value with the clock, using GetWeekOfMonth for monthly tasks. Due tasks go to
 * ExecutaBackup.Backup, and a failure there is passed to the shared SendEmail object. Progress is
 * written to the daily log through EscreveArquivo.
 */
using System;
using System.Globalization;
using EVMENO.Functions;

namespace EVMENO
{
    internal class Execucao
    {
        public static Email SendEmail = new Email();
        /// <summary>
        /// Shared 200-slot arrays. Each StartingTime call refills TarefasExecutar from slot 0 and
        /// reads only up to the count LerTarefas returns, so slots left over from an earlier,
        /// longer list are never visited.
        /// </summary>
        public static Tarefas[] TarefasExecutar = new Tarefas[200];
        public static DataBases[] DataBasesDisp = new DataBases[200];
        public static Backups[] BackupsDisp = new Backups[200];
        public static DestEmail[] Emails = new DestEmail[200];
        public static ConfigEmail ConfigEmail = new ConfigEmail();
        /// <summary>
        /// Moves the date forward to the last day of its week, which is the day before the
        /// culture's FirstDayOfWeek, then counts whole 7-day spans from the 1st of the month.
        /// Example with Sunday as first day and a month starting on a Wednesday: the 1st advances
        /// to Saturday the 4th, 3 days, week 1. Sunday the 5th advances to Saturday the 11th, 10
        /// days, 10/7 truncates to 1, week 2.
        /// </summary>
        public static int GetWeekOfMonth(DateTime date)
        {
            var beginningOfMonth = new DateTime(date.Year, date.Month, 1);
            while (date.Date.AddDays(1).DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
                date = date.AddDays(1);

            return (int)Math.Truncate(date.Subtract(beginningOfMonth).TotalDays / 7d) + 1;
        }
        /// <summary>
        /// Returns true whenever it reaches the end. Only the backup call is guarded, so an
        /// exception from reading the task file or converting a task field leaves the method and
        /// skips the remaining tasks.
        /// </summary>
        public static bool StartingTime()
        {
            var Arquivo = new EscreveArquivo();

            Arquivo.Escreve("Inicia StartingTime", false);

            Arquivo.Escreve("Inicia Variaveis", false);

            // diaHoje is today's OADate day number and horaHoje is the fraction of the day elapsed.
            // Both are compared with the same parts of the stored task values.
            var diaHoje = (int)DateTime.Now.ToOADate();
            var horaHoje = DateTime.Now.ToOADate() - (int)DateTime.Now.ToOADate();
            var hoje = DateTime.Now;
            var executa = false;
            var diaSemana = (int)DateTime.Now.DayOfWeek;
            var semanaMes = GetWeekOfMonth(hoje);

            Arquivo.Escreve("Inicia a verificação de tarefas dia " + DateTime.Now.ToString("dd.MM.yyyy") + " "
                            + DateTime.Now.ToString("HH:mm:ss"), false);

            var ler = new LerArquivos();

            var qtdTarefas = ler.LerTarefas(TarefasExecutar);

            for (var cont1 = 0; cont1 < qtdTarefas; cont1++)
            {
                // Only tasks whose status text is exactly "1" are considered; any other value,
                // including a missing one, skips the task.
                if (TarefasExecutar[cont1].TAREFA_STATUS != "1") continue;

                executa = false;

                // Splits the stored last-run value the same way as today: for 45000.75 the day
                // number is 45000 and the time fraction 0.75, that is 18:00.
                var dia_ultima_execucao = (int)TarefasExecutar[cont1].TAREFA_DT_HR_ULT_TAREFA;
                var hora_ultima_execucao = (TarefasExecutar[cont1].TAREFA_DT_HR_ULT_TAREFA -
                                            (int)TarefasExecutar[cont1].TAREFA_DT_HR_ULT_TAREFA);

                var exba = new ExecutaBackup();

                // Convert.ToInt32 turns a missing periodicity into 0, so such a task is treated as
                // weekly. Values other than 0 and 1 leave executa false and the task does not run.
                switch (Convert.ToInt32(TarefasExecutar[cont1].TAREFA_PERIODICIDADE))
                {
                    case 0: //semanal

                        // DayOfWeek runs from 0 for Sunday to 6 for Saturday. Convert.ToBoolean
                        // accepts True or False text in any letter case and gives false for a
                        // missing flag; text such as 1 throws FormatException.
                        switch (diaSemana)
                        {
                            case 0:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_DOMINGO);
                                break;
                            case 1:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SEGUNDA);
                                break;
                            case 2:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_TERCA);
                                break;
                            case 3:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_QUARTA);
                                break;
                            case 4:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_QUINTA);
                                break;
                            case 5:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SEXTA);
                                break;
                            case 6:
                                executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SABADO);
                                break;
                        }

                        if (executa)
                        {
                            switch (Convert.ToInt32(TarefasExecutar[cont1].TAREFA_FREQUENCIA_DIA))
                            {
                                case 1:
                                    //intervalo
                                    break;
                                case 0:
                                    //apenas uma vez

                                    var horario = TarefasExecutar[cont1].TAREFA_HORARIO;

                                    // The first run of a new day needs the time slot to have
                                    // passed. Otherwise a same-day repeat needs fewer recorded
                                    // errors than allowed attempts and a last run at or before the
                                    // slot. Example with horario 0.5 (12:00) and now 0.6: a last
                                    // run yesterday runs; a last run today at 0.4 with 1 error of
                                    // 3 attempts runs; a last run today at 0.55 does not.
                                    if ((dia_ultima_execucao < diaHoje) && (horario <= horaHoje))
                                        executa = true;
                                    else
                                        executa = ((dia_ultima_execucao == diaHoje) &&
                                                   (Convert.ToInt32(TarefasExecutar[cont1].TAREFA_QTD_ERROS_TENTATIVAS) <
                                                    Convert.ToInt32(TarefasExecutar[cont1].TAREFA_QTD_TENTATIVAS)) &&
                                                   (horario <= horaHoje) && (hora_ultima_execucao <= horario));
                                    break;
                            }
                        }

                        break;
                    case 1: //mes
                        // Monthly tasks run only in the week whose number, as counted by
                        // GetWeekOfMonth, equals TAREFA_SEMANA_MES, and then only on a flagged
                        // weekday.
                        if (semanaMes == Convert.ToInt32(TarefasExecutar[cont1].TAREFA_SEMANA_MES))
                        {
                            switch (diaSemana)
                            {
                                case 0:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_DOMINGO);
                                    break;
                                case 1:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SEGUNDA);
                                    break;
                                case 2:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_TERCA);
                                    break;
                                case 3:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_QUARTA);
                                    break;
                                case 4:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_QUINTA);
                                    break;
                                case 5:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SEXTA);
                                    break;
                                case 6:
                                    executa = Convert.ToBoolean(TarefasExecutar[cont1].TAREFA_SABADO);
                                    break;
                            }

                            if (executa)
                            {
                                switch (Convert.ToInt32(TarefasExecutar[cont1].TAREFA_FREQUENCIA_DIA))
                                {
                                    // Unlike the weekly case there is no same-day repeat: the task
                                    // runs only if its last run was on an earlier day and the slot
                                    // has passed.
                                    case 0:
                                        //apenas uma vez
                                        executa = ((dia_ultima_execucao < diaHoje)
                                                   && (TarefasExecutar[cont1].TAREFA_HORARIO <= horaHoje));
                                        break;
                                }

                            }
                        }

                        break;
                }

                if (!executa)
                {
                    Arquivo.Escreve("Não Existe Tarefa a ser realizada", false);
                    continue;
                }
                Arquivo.Escreve("Existe Tarefa a ser realizada", false);
                // A missing task ID counts as "1", the backup task. Any other ID gets past the log
                // line and does nothing.
                var ID = TarefasExecutar[cont1].TAREFA_ID ?? "1";

                switch (Convert.ToInt32(ID))
                {
                    case 1: //BACKUP

                        try
                        {
                            // A backup failure is caught, so the loop goes on with the next task.
                            // Its message is passed to SendEmail.EnviaEmail, and a failure to send
                            // is only logged.
                            exba.Backup(TarefasExecutar[cont1].TAREFA_DATABASE_NAME, TarefasExecutar[cont1].TAREFA_ID, false);
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                var msg = "Erro ao executar o Backup! Erro :" + ex.Message;

                                SendEmail.EnviaEmail(msg, "TQSGBAR - Manager", null, "B");
                            }
                            catch
                            {
                                Arquivo.Escreve("Erro ao Enviar o Email!", false);
                            }
                        }
                        break;
                }
            }

            return true;
        }
    }
}
