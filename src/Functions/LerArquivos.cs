/*
 * Turns the scheduler's XML files into objects by matching element names to fields of the same
 * name, with no schema check. LerTarefas expects tasks two levels below the root, while LerBackup,
 * LerDataBase and LerEmails take one record per child of the root. LerConfig merges the root's
 * grandchildren into one settings object. The array readers return how many slots they filled, and
 * Execucao.StartingTime uses that count as its loop bound. No reader catches exceptions, so a
 * malformed file raises an XmlException in the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;

namespace EVMENO.Functions
{
    /// <summary>
    /// Reads the XML files kept under the common documents folder VALDEVIKPlanear into caller-owned
    /// arrays. Each reader returns early when its file is absent.
    /// </summary>
    public class LerArquivos
    {
        /// <summary>
        /// Writes task number n into slot n and returns the total. The array needs a slot for every
        /// task node; otherwise IndexOutOfRangeException is raised partway through, after earlier
        /// slots have already been replaced.
        /// </summary>
        public int LerTarefas(Tarefas[] TarefasExecutar)
        {
            var XML = new XmlDocument();
            var Arquivo = new EscreveArquivo();
            var cont1 = 0;
            // The path is joined with a backslash, so it follows Windows path rules.
            var Local = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\Tarefas.xml";

            // The path is logged before the existence check, so the log shows where a missing file
            // was looked for.
            Arquivo.Escreve(Local, false);

            // With no file the count is 0 and no slot of the array is touched.
            if (File.Exists(Local) == false) return cont1;

            XML.Load(Local);

            Arquivo.Escreve("Leu arquivo de Tarefas", false);

            // Every child of every child of the root is one task: a root holding two groups of 3
            // and 2 tasks fills slots 0 to 4 and returns 5. Any node at that depth counts, an XML
            // comment included.
            foreach (XmlNode no1 in XML.DocumentElement.ChildNodes)
            {
                foreach (XmlNode no2 in no1.ChildNodes)
                {
                    // A new object for each slot, so no value from an earlier call survives in a
                    // reused slot.
                    TarefasExecutar[cont1] = new Tarefas();

                    foreach (XmlNode no in no2.ChildNodes)
                    {
                        // Name matching is exact and case-sensitive. Unknown elements are ignored,
                        // a repeated element keeps its last value, and an absent one leaves the
                        // field at its default.
                        if (no.Name == "TAREFA_ID_TAREFA")
                            TarefasExecutar[cont1].TAREFA_ID_TAREFA = no.InnerText;

                        if (no.Name == "TAREFA_ID")
                            TarefasExecutar[cont1].TAREFA_ID = no.InnerText;
                        if (no.Name == "TAREFA_DATABASE_NAME")
                            TarefasExecutar[cont1].TAREFA_DATABASE_NAME = no.InnerText;
                        if (no.Name == "TAREFA_TAREFA")
                            TarefasExecutar[cont1].TAREFA_TAREFA = no.InnerText;
                        if (no.Name == "TAREFA_PERIODICIDADE")
                            TarefasExecutar[cont1].TAREFA_PERIODICIDADE = no.InnerText;
                        if (no.Name == "TAREFA_SEMANA_MES")
                            TarefasExecutar[cont1].TAREFA_SEMANA_MES = no.InnerText;
                        if (no.Name == "TAREFA_SEGUNDA")
                            TarefasExecutar[cont1].TAREFA_SEGUNDA = no.InnerText;
                        if (no.Name == "TAREFA_TERCA")
                            TarefasExecutar[cont1].TAREFA_TERCA = no.InnerText;
                        if (no.Name == "TAREFA_QUARTA")
                            TarefasExecutar[cont1].TAREFA_QUARTA = no.InnerText;
                        if (no.Name == "TAREFA_QUINTA")
                            TarefasExecutar[cont1].TAREFA_QUINTA = no.InnerText;
                        if (no.Name == "TAREFA_SEXTA")
                            TarefasExecutar[cont1].TAREFA_SEXTA = no.InnerText;
                        if (no.Name == "TAREFA_SABADO")
                            TarefasExecutar[cont1].TAREFA_SABADO = no.InnerText;
                        if (no.Name == "TAREFA_DOMINGO")
                            TarefasExecutar[cont1].TAREFA_DOMINGO = no.InnerText;
                        if (no.Name == "TAREFA_DIA_MES")
                            TarefasExecutar[cont1].TAREFA_DIA_MES = no.InnerText;
                        if (no.Name == "TAREFA_FREQUENCIA_DIA")
                            TarefasExecutar[cont1].TAREFA_FREQUENCIA_DIA = no.InnerText;
                        // Parsed as a double with the current culture's number format. It is a
                        // fraction of the day, so 0.5 means 12:00. Empty text throws
                        // FormatException and stops the whole read.
                        if (no.Name == "TAREFA_HORARIO")
                            TarefasExecutar[cont1].TAREFA_HORARIO = Convert.ToDouble(no.InnerText);
                        if (no.Name == "TAREFA_INTERVALO_HORA")
                            TarefasExecutar[cont1].TAREFA_INTERVALO_HORA = no.InnerText;
                        if (no.Name == "TAREFA_HORA_INI")
                            TarefasExecutar[cont1].TAREFA_HORA_INI = no.InnerText;
                        if (no.Name == "TAREFA_HORA_FIN")
                            TarefasExecutar[cont1].TAREFA_HORA_FIN = no.InnerText;
                        // The integer part is the OADate day number and the fraction is the time
                        // of day, which is the form StartingTime splits into day and hour.
                        if (no.Name == "TAREFA_DT_HR_ULT_TAREFA")
                            TarefasExecutar[cont1].TAREFA_DT_HR_ULT_TAREFA = Convert.ToDouble(no.InnerText);
                        if (no.Name == "TAREFA_STATUS")
                            TarefasExecutar[cont1].TAREFA_STATUS = no.InnerText;
                        if (no.Name == "TAREFA_QTD_ERROS_TENTATIVAS")
                            TarefasExecutar[cont1].TAREFA_QTD_ERROS_TENTATIVAS = no.InnerText;
                        if (no.Name == "TAREFA_QTD_TENTATIVAS")
                            TarefasExecutar[cont1].TAREFA_QTD_TENTATIVAS = no.InnerText;
                    }
                    // Counted for every task node, even one with no known child, so such a node
                    // leaves a slot with only defaults.
                    cont1 += 1;
                }
            }
            Arquivo.Escreve("Fim leitura arquivo de Tarefas", false);
            return cont1;
        }
        /// <summary>
        /// Reads the file named after nome, so nome Vendas reads Backups_Vendas.xml. It fills one
        /// Backups per child of the root from slot 0 and returns the count, or 0 with no file.
        /// Unlike LerTarefas and LerDataBase, it writes nothing to the log.
        /// </summary>
        public int LerBackup(string nome, Backups[] BackupsDisp)
        {
            int cont1 = 0;
            var XML = new XmlDocument();
            var Arquivo = new EscreveArquivo();
            var Local = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\Backups_" + nome + ".xml";

            if (File.Exists(Local) == false) return 0;

            XML.Load(Local);

            foreach (XmlNode no1 in XML.DocumentElement.ChildNodes)
            {
                // Each root child takes a slot whatever its content, so the array needs one slot
                // per child.
                BackupsDisp[cont1] = new Backups();

                foreach (XmlNode no in no1.ChildNodes)
                {
                    if (no.Name == "BACKUP_NAME")
                        BackupsDisp[cont1].BACKUP_NAME = no.InnerText;
                    if (no.Name == "BACKUP_PATH_BACKUP")
                        BackupsDisp[cont1].BACKUP_PATH_BACKUP = no.InnerText;
                    if (no.Name == "BACKUP_PATH_BACKUP_COPIA")
                        BackupsDisp[cont1].BACKUP_PATH_BACKUP_COPIA = no.InnerText;
                    if (no.Name == "BACKUP_IGNORE_CHECKSUM")
                        BackupsDisp[cont1].BACKUP_IGNORE_CHECKSUM = no.InnerText;
                    if (no.Name == "BACKUP_IGNORE_TRANS_LIMBO")
                        BackupsDisp[cont1].BACKUP_IGNORE_TRANS_LIMBO = no.InnerText;
                    if (no.Name == "BACKUP_METADATA_ONLY")
                        BackupsDisp[cont1].BACKUP_METADATA_ONLY = no.InnerText;
                    if (no.Name == "BACKUP_GARBAGE_COLLECTION")
                        BackupsDisp[cont1].BACKUP_GARBAGE_COLLECTION = no.InnerText;
                    if (no.Name == "BACKUP_OLD_METADATA")
                        BackupsDisp[cont1].BACKUP_OLD_METADATA = no.InnerText;
                    if (no.Name == "BACKUP_CONVERT_TABLE")
                        BackupsDisp[cont1].BACKUP_CONVERT_TABLE = no.InnerText;
                    if (no.Name == "BACKUP_DEACTIVATE_INDEX")
                        BackupsDisp[cont1].BACKUP_DEACTIVATE_INDEX = no.InnerText;
                    if (no.Name == "BACKUP_DONT_SHADOW")
                        BackupsDisp[cont1].BACKUP_DONT_SHADOW = no.InnerText;
                    if (no.Name == "BACKUP_DONT_ENFORCE")
                        BackupsDisp[cont1].BACKUP_DONT_ENFORCE = no.InnerText;
                    if (no.Name == "BACKUP_COMMIT")
                        BackupsDisp[cont1].BACKUP_COMMIT = no.InnerText;
                    if (no.Name == "BACKUP_REPLACE")
                        BackupsDisp[cont1].BACKUP_REPLACE = no.InnerText;
                    if (no.Name == "BACKUP_FORMAT")
                        BackupsDisp[cont1].BACKUP_FORMAT = no.InnerText;
                    if (no.Name == "BACKUP_IS_COMPACT")
                        BackupsDisp[cont1].BACKUP_IS_COMPACT = no.InnerText;
                    if (no.Name == "BACKUP_QTDE_HISTORICO")
                        BackupsDisp[cont1].BACKUP_QTDE_HISTORICO = no.InnerText;
                    if (no.Name == "BACKUP_IS_TEST_RESTORE")
                        BackupsDisp[cont1].BACKUP_IS_TEST_RESTORE = no.InnerText;
                    if (no.Name == "BACKUP_USER")
                        BackupsDisp[cont1].BACKUP_USER = no.InnerText;
                    if (no.Name == "BACKUP_PASSWORD")
                        BackupsDisp[cont1].BACKUP_PASSWORD = no.InnerText;
                }
                cont1 += 1;
            }
            return cont1;
        }
        /// <summary>
        /// Returns the EMAIL values joined as "a,b". It returns an empty string when the file is
        /// missing or has no entries.
        /// </summary>
        public string LerEmails()
        {
            var XML = new XmlDocument();
            // A local 200-slot array: a file with more than 200 entries under the root throws
            // IndexOutOfRangeException.
            var Emails = new DestEmail[200];
            var cont1 = 0;
            var local = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\Email_Dest.xml";

            if (File.Exists(local) == false) return string.Empty;

            XML.Load(local);

            foreach (XmlNode no1 in XML.DocumentElement.ChildNodes)
            {
                Emails[cont1] = new DestEmail();
                foreach (XmlNode no in no1.ChildNodes)
                {
                    if (no.Name == "EMAIL")
                        Emails[cont1]._email = no.InnerText;
                    if (no.Name == "TIPO")
                        Emails[cont1]._tipo = no.InnerText;
                }
                cont1 += 1;
            }
            // For two recipients x and y the result is "x,y". TIPO is read but does not affect
            // the result.
            var email = string.Empty;
            for (var i = 0; i < cont1; i++)
            {
                // An entry without EMAIL adds an empty item, as in "x,".
                email = email + (i > 0 ? "," : "") + Emails[i]._email;
            }

            return email;
        }
        /// <summary>
        /// Copies settings into the caller's object. Fields whose elements are absent keep what the
        /// object already held, and a missing file leaves the object unchanged.
        /// </summary>
        public void LerConfig(ConfigEmail configEmail)
        {
            var XML = new XmlDocument();
            var local = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\Config.xml";

            if (File.Exists(local) == false) return;

            XML.Load(local);

            // SelectMany walks the root's grandchildren in document order and ignores the middle
            // level, so if two groups both hold EMAIL the later one wins.
            foreach (XmlNode no in XML.DocumentElement.ChildNodes.Cast<XmlNode>().SelectMany(no1 => no1.ChildNodes.Cast<XmlNode>()))
            {
                if (no.Name == "EMPRESA")
                    configEmail.EMPRESA = no.InnerText;
                if (no.Name == "EMAIL")
                    configEmail.EMAIL = no.InnerText;
                // The element is SENHA_EMAIL, not SENHA.
                if (no.Name == "SENHA_EMAIL")
                    configEmail.SENHA = no.InnerText;
                if (no.Name == "SMTP")
                    configEmail.SMTP = no.InnerText;
                if (no.Name == "PORTA")
                    configEmail.PORTA = no.InnerText;
                if (no.Name == "SSL")
                    configEmail.SSL = no.InnerText;
                if (no.Name == "AUTENTICACAO")
                    configEmail.AUTENTICACAO = no.InnerText;
            }
        }
        /// <summary>
        /// Uses the same one-record-per-root-child layout as LerBackup, but with a fixed file name.
        /// It logs the path before checking that the file exists, and logs again after loading.
        /// </summary>
        public int LerDataBase(DataBases[] DataBasesDisp)
        {
            var XML = new XmlDocument();
            var cont1 = 0;
            var Arquivo = new EscreveArquivo();
            var Local = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\VALDEVIKPlanear\DataBases.xml";

            Arquivo.Escreve(Local, false);

            if (File.Exists(Local) == false) return 0;

            XML.Load(Local);

            Arquivo.Escreve("Leu arquivo de DataBases", false);

            foreach (XmlNode no1 in XML.DocumentElement.ChildNodes)
            {
                // A new object for each slot; fields without an element stay null.
                DataBasesDisp[cont1] = new DataBases();
                foreach (XmlNode no in no1.ChildNodes)
                {
                    if (no.Name == "DATABASE_NAME")
                        DataBasesDisp[cont1].DATABASE_NAME = no.InnerText;
                    if (no.Name == "DATABASE_VERSION")
                        DataBasesDisp[cont1].DATABASE_VERSION = no.InnerText;
                    if (no.Name == "DATABASE_SERVIDOR")
                        DataBasesDisp[cont1].DATABASE_SERVIDOR = no.InnerText;
                    if (no.Name == "DATABASE_PATH_DATABASE")
                        DataBasesDisp[cont1].DATABASE_PATH_DATABASE = no.InnerText;
                    if (no.Name == "DATABASE_PATH_LIBRARY")
                        DataBasesDisp[cont1].DATABASE_PATH_LIBRARY = no.InnerText;
                    if (no.Name == "DATABASE_USER_NAME")
                        DataBasesDisp[cont1].DATABASE_USER_NAME = no.InnerText;
                    if (no.Name == "DATABASE_PASS_WORD")
                        DataBasesDisp[cont1].DATABASE_PASS_WORD = no.InnerText;
                    if (no.Name == "DATABASE_PAGE_SIZE")
                        DataBasesDisp[cont1].DATABASE_PAGE_SIZE = no.InnerText;
                    if (no.Name == "DATABASE_PROTOCOLO")
                        DataBasesDisp[cont1].DATABASE_PROTOCOLO = no.InnerText;
                    if (no.Name == "DATABASE_ROLE")
                        DataBasesDisp[cont1].DATABASE_ROLE = no.InnerText;
                    if (no.Name == "DATABASE_CHARACTER_SET")
                        DataBasesDisp[cont1].DATABASE_CHARACTER_SET = no.InnerText;
                    if (no.Name == "DATABASE_SWEEP_INTERVAL")
                        DataBasesDisp[cont1].DATABASE_SWEEP_INTERVAL = no.InnerText;
                }
                // Counted for every record, even when no child matched a known name, so such a
                // record leaves an all-null entry.
                cont1 += 1;
            }
            return cont1;
        }
    }
}
