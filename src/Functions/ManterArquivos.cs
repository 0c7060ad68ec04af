/*
 * Deletes files older than a given number of days from one folder, comparing whole OADate day
 * numbers so the time of day is ignored. Both methods log how many files they removed. They return
 * false when listing or deleting throws, and files already deleted stay gone. Only the search
 * pattern and the logging of a zero count differ.
 */
using System;
using System.IO;
using System.Linq;

namespace EVMENO.Functions
{
    public class ManterArquivos
    {
        public bool ManterArquivosBackup(string caminho, int dias)
        {
            var sucesso = true;
            var Arquivo = new EscreveArquivo();
            try
            {
                // With dias 7 and today at day number N, a file last written at any time on day
                // N-7 or earlier is deleted; dias 0 also deletes files written today.
                var diaMenosDias = (int)DateTime.Now.AddDays(-dias).ToOADate();
                var arquivos = Directory.GetFiles(caminho, "*.7z");
                var contador = 0;
                foreach (var arquivo in arquivos.Select(f1 => new FileInfo(f1)).Where(f => (int)f.LastWriteTime.ToOADate() <= diaMenosDias))
                {
                    arquivo.Delete();
                    contador++;
                }
                if (contador > 0) Arquivo.Escreve("Exclui :" + Convert.ToString(contador) + " arquivos de backup", false);
            }
            catch (Exception ex)
            {
                sucesso = false;
                Arquivo.Escreve("Erro ao excluir backup: " + ex.Message, false);
            }
            return sucesso;
        }
        public bool ManterArquivosLog(string caminho, int dias, string extensao)
        {
            var sucesso = true;
            var Arquivo = new EscreveArquivo();
            try
            {
                var diaMenosDias = (int)DateTime.Now.AddDays(-dias).ToOADate();
                // extensao is used as the GetFiles search pattern, such as *.txt.
                var arquivos = Directory.GetFiles(caminho, extensao);
                var contador = 0;
                foreach (var arquivo in arquivos.Select(f1 => new FileInfo(f1)).Where(f => (int)f.LastWriteTime.ToOADate() <= diaMenosDias))
                {
                    arquivo.Delete();
                    contador++;
                }
                // Logs the count even when it is 0.
                Arquivo.Escreve("Exclui :" + Convert.ToString(contador) + " arquivos de backup", false);
            }
            catch (Exception ex)
            {
                sucesso = false;
                Arquivo.Escreve("Erro ao excluir backup: " + ex.Message, false);
            }
            return sucesso;
        }
    }
}
