/*
 * Appends timestamped lines to a daily log file beside the entry assembly, named with today's date
 * as ddMMyyyy plus .txt. Both paths are rebuilt from the clock on every call, so writes after
 * midnight go to the next day's file. If opening or writing fails, the exception message goes to
 * an error file with the same date. An exception while writing that error file reaches the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace EVMENO
{
    internal class EscreveArquivo
    {
        public string _arquivo_log;
        public string _arquivo_erro;
        public void Escreve(string Texto, bool Fecha)
        {
            try
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                _arquivo_log = Path.GetDirectoryName(assembly.Location) + @"\TQSBACKUP"
                               + DateTime.Now.ToString("ddMMyyyy") + ".txt";

                _arquivo_erro = Path.GetDirectoryName(assembly.Location) + @"\TQSBACKUP_ERROS"
                                + DateTime.Now.ToString("ddMMyyyy") + ".txt";
                // The file is opened in append mode before the Fecha check. With Fecha true it
                // closes the file and returns without writing.
                var batch = new StreamWriter(_arquivo_log, true);

                if (Fecha)
                {
                    batch.Close();
                    return;
                }
                batch.WriteLine(DateTime.Now + " " + Texto);
                batch.Close();
            }
            catch (Exception erro)
            {
                var batch = new StreamWriter(_arquivo_erro, true);
                batch.WriteLine(erro.Message);
                batch.Close();
            }
        }
    }
}
