/*
 * Plain data holder for one task record. Almost every field is a string, and only the time of day
 * and the last-run stamp are doubles.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Security.Principal;
using System.Windows.Forms;

namespace EVMENO
{
    public class Tarefas
    {
        public string TAREFA_ID_TAREFA;
        public string TAREFA_ID;
        public string TAREFA_DATABASE_NAME;
        public string TAREFA_TAREFA;
        public string TAREFA_PERIODICIDADE;
        /// <summary>
        /// Each weekday has its own string field, and the code that reads them decides which values
        /// mean selected.
        /// </summary>
        public string TAREFA_SEMANA_MES;
        public string TAREFA_SEGUNDA;
        public string TAREFA_TERCA;
        public string TAREFA_QUARTA;
        public string TAREFA_QUINTA;
        public string TAREFA_SEXTA;
        public string TAREFA_SABADO;
        public string TAREFA_DOMINGO;
        public string TAREFA_DIA_MES;
        public string TAREFA_FREQUENCIA_DIA;
        /// <summary>
        /// Only this field and TAREFA_DT_HR_ULT_TAREFA are numeric, so any parsing of the other
        /// fields is left to their readers.
        /// </summary>
        public double TAREFA_HORARIO;
        public string TAREFA_INTERVALO_HORA;
        public string TAREFA_HORA_INI;
        public string TAREFA_HORA_FIN;
        public double TAREFA_DT_HR_ULT_TAREFA;
        public string TAREFA_STATUS;
        public string TAREFA_QTD_ERROS_TENTATIVAS;
        public string TAREFA_QTD_TENTATIVAS;
    }
}
