using System;
using System.IO;
using System.Linq;

namespace EVMENO.Functions
{
    /// <summary>
    /// Copies a finished .7z archive to the network share, after connecting with the given
    /// credentials.
    /// </summary>
    public class Copy
    {
        public void CopyArquivos(string caminhoOrigem, string caminhoDestino, string arquivo, string user, string password)
        {
            var files = Directory.GetFiles(caminhoOrigem, "*.7z");

            // Copies only the file whose full path equals the full path of arquivo, so the other
            // archives in the folder are never copied. If the names differ only in case, nothing
            // is copied.
            foreach (var file in files.Select(dir => new FileInfo(dir)).Where(f => f.FullName == Path.GetFullPath(arquivo)))
            {
                try
                {
                    // To copy a file to another location and
                    // overwrite the destination file if it already exists.
                    var arquivoDestino = caminhoDestino + "\\" + file.Name;

                    NetworkShare.ConnectToShare(caminhoDestino, user, password);
                    File.Copy(arquivo, arquivoDestino, true);
                }
                catch (Exception erro)
                {
                    var escrevearquivo = new EscreveArquivo();
                    escrevearquivo.Escreve(erro.Message, false);
                }
            }
        }
    }
}
