using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

// Every test shares the settings folder and the day's log, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVMENO.Tests
{
    /// <summary>
    /// Settings, databases, the day's log and outside programs for the tests.
    /// </summary>
    internal static class Ambiente
    {
        public static readonly string Pasta =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\";

        /// <summary>Where the tests and the built EVMENO.exe beside them are.</summary>
        public static readonly string Saida = Path.GetDirectoryName(typeof(Ambiente).Assembly.Location);

        /// <summary>The checkout: the folder that holds stubs/ and src/Settings/.</summary>
        public static readonly string Raiz = Raiz_();

        private static string Raiz_()
        {
            var pasta = new DirectoryInfo(Ambiente.Saida);
            while (!Directory.Exists(Path.Combine(pasta.FullName, "stubs"))) pasta = pasta.Parent;
            return pasta.FullName;
        }

        /// <summary>The day's log that EscreveArquivo writes beside the entry assembly.</summary>
        public static string Log(string pasta = null) =>
            (pasta ?? Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)) + @"\TQSBACKUP"
            + DateTime.Now.ToString("ddMMyyyy") + ".txt";

        public static string LeLog(string pasta = null) => File.Exists(Log(pasta)) ? File.ReadAllText(Log(pasta)) : "";

        /// <summary>
        /// Writes the shipped settings file nome into the settings folder, with one copy of its
        /// entry for each array of "FIELD=value" changes given.
        /// </summary>
        public static void Grava(string nome, params string[][] registros)
        {
            var xml = new XmlDocument();
            xml.Load(Path.Combine(Raiz, "src", "Settings", nome.StartsWith("Backups_") ? "Backups_EVMENO.xml" : nome));
            var modelo = xml.SelectSingleNode("//*[*[not(*)]]");
            foreach (var campos in registros)
            {
                var registro = modelo.CloneNode(true);
                foreach (var campo in campos)
                {
                    var partes = campo.Split(new[] { '=' }, 2);
                    registro[partes[0]].InnerText = partes[1];
                }
                modelo.ParentNode.AppendChild(registro);
            }
            modelo.ParentNode.RemoveChild(modelo);
            Directory.CreateDirectory(Pasta);
            xml.Save(Pasta + nome);
        }

        /// <summary>The fields of a database entry whose Gbak is the stand-in in stubs/.</summary>
        public static string[] Banco(string nome, string caminho) => new[]
        {
            "DATABASE_NAME=" + nome, "DATABASE_PATH_DATABASE=" + caminho,
            "DATABASE_PATH_LIBRARY=" + Path.Combine(Raiz, "stubs")
        };

        /// <summary>
        /// The fields of a backup task (TAREFA_ID 1) due now: every day, once a day from midnight,
        /// never run.
        /// </summary>
        public static string[] Tarefa(string banco, params string[] outros) =>
            new[] { "TAREFA_DATABASE_NAME=" + banco, "TAREFA_DT_HR_ULT_TAREFA=0" }.Concat(outros).ToArray();

        /// <summary>A field of the first task in Tarefas.xml.</summary>
        public static string Campo(string campo)
        {
            var xml = new XmlDocument();
            xml.Load(Pasta + "Tarefas.xml");
            return xml.SelectSingleNode("//" + campo).InnerText;
        }

        /// <summary>Makes a Firebird database with one table and one row, with isql-fb.</summary>
        public static void CriaBanco(string caminho)
        {
            var script = Path.GetTempFileName();
            File.WriteAllText(script, "CREATE DATABASE '" + caminho + "' USER 'SYSDBA' PASSWORD 'masterkey';\n"
                                      + "CREATE TABLE T (ID INTEGER);\nINSERT INTO T VALUES (1);\nCOMMIT;\n");
            Assert.Equal(0, Executa("isql-fb", "-q -i " + script).Item1);
        }

        public static Tuple<int, string> Executa(string programa, string argumentos, string pasta = null)
        {
            var inicio = new ProcessStartInfo(programa, argumentos)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = pasta ?? Environment.CurrentDirectory
            };
            using (var processo = Process.Start(inicio))
            {
                var saida = processo.StandardOutput.ReadToEnd() + processo.StandardError.ReadToEnd();
                processo.WaitForExit();
                return Tuple.Create(processo.ExitCode, saida);
            }
        }

        public static bool Espera(Func<bool> condicao, int segundos = 30)
        {
            for (var fim = DateTime.Now.AddSeconds(segundos); DateTime.Now < fim; Thread.Sleep(200))
                if (condicao()) return true;
            return condicao();
        }
    }

    /// <summary>
    /// Debian's aiosmtpd on 127.0.0.1, printing each message it receives.
    /// </summary>
    internal sealed class Receptor : IDisposable
    {
        private readonly Process processo;
        private readonly StringBuilder recebido = new StringBuilder();

        public Receptor(int porta)
        {
            processo = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-u -m aiosmtpd -n -l 127.0.0.1:" + porta + " -c aiosmtpd.handlers.Debugging")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            processo.OutputDataReceived += (o, e) => { lock (recebido) recebido.AppendLine(e.Data); };
            processo.BeginOutputReadLine();
            Assert.True(Ambiente.Espera(() =>
            {
                try { using (new TcpClient("127.0.0.1", porta)) return true; }
                catch (SocketException) { return false; }
            }, 10));
        }

        public string Recebido
        {
            get { lock (recebido) return recebido.ToString(); }
        }

        public void Dispose()
        {
            processo.Kill();
            processo.WaitForExit();
        }
    }
    /// <summary>
    /// A fresh folder with a real database EVMENO.fdb, a backup folder and a copy folder, with
    /// DataBases.xml and Backups_EVMENO.xml written for them.
    /// </summary>
    public abstract class TesteComBanco : IDisposable
    {
        protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "evmeno-" + Guid.NewGuid().ToString("N"));
        protected string Backup => Path.Combine(Pasta, "backup");
        protected string Copia => Path.Combine(Pasta, "copia");

        protected TesteComBanco()
        {
            Directory.CreateDirectory(Backup);
            Directory.CreateDirectory(Copia);
            Ambiente.CriaBanco(Path.Combine(Pasta, "EVMENO.fdb"));
            Ambiente.Grava("DataBases.xml", Ambiente.Banco("EVMENO", Path.Combine(Pasta, "EVMENO.fdb")));
            Ambiente.Grava("Backups_EVMENO.xml", new[] { "BACKUP_PATH_BACKUP=" + Backup, "BACKUP_PATH_BACKUP_COPIA=" + Copia });
        }

        public void Dispose()
        {
            Directory.Delete(Pasta, true);
        }
    }
}
