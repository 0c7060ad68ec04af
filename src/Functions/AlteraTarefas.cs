/*
 * Updates per-task bookkeeping in the shared tasks XML under the common documents folder. One
 * method adds one to a task's error-attempt counter; the other stamps the last-run time and resets
 * that counter to zero. Both load the whole file, walk three levels of elements below the root to
 * find the task whose TAREFA_ID matches the given id, edit field text in place and save the file
 * back. Load, parse and save errors reach the caller.
 */
using System;
using System.Xml;

namespace EVMENO.Functions
{
    public static class AlteraTarefas
    {
        public static void AlteraQtd_Erros(string id_tarefa_oficial)
        {
            // Abre o xml com as tarefas
            var document = new XmlDocument();

            document.Load(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\VALDEVIKPlanear\\Tarefas.xml");

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // This is reset for each task element, so a field matches only when its
                    // element's TAREFA_ID appears earlier among its children; a counter listed
                    // before the id is compared against 0.
                    var intec_id = 0;
                    //Pega Informações do node especifico
                    foreach (XmlNode nodeChild in childNode.ChildNodes)
                    {
                        if (nodeChild.Name == "TAREFA_ID")
                        {
                            intec_id = Convert.ToInt32(nodeChild.InnerText);
                        }

                        // The id string is parsed only when the field name matches, so a
                        // non-numeric id throws FormatException at the first counter field met.
                        // Every element carrying the id is incremented; for example, a counter of
                        // "2" is saved as "3".
                        if (nodeChild.Name == "TAREFA_QTD_ERROS_TENTATIVAS" && intec_id == Convert.ToInt32(id_tarefa_oficial))
                        {
                            nodeChild.InnerText = Convert.ToString(Convert.ToInt32(nodeChild.InnerText) + 1);
                        }
                    }
                }
            }

            document.Save(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\VALDEVIKPlanear\\Tarefas.xml");
        }


        public static void AlteraTarefa(string idTarefaOficial)
        {
            // Abre o xml com as tarefas
            var document = new XmlDocument();

            document.Load(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\VALDEVIKPlanear\\Tarefas.xml");

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    var intec_id = 0;
                    //Pega Informações do node especifico
                    foreach (XmlNode nodeChild in childNode.ChildNodes)
                    {
                        if (nodeChild.Name == "TAREFA_ID")
                        {
                            intec_id = Convert.ToInt32(nodeChild.InnerText);
                        }

                        if (nodeChild.Name == "TAREFA_DT_HR_ULT_TAREFA" && intec_id == Convert.ToInt32(idTarefaOficial))
                        {
                            // This is stored as an OLE Automation date, a count of days with the
                            // time of day as the fraction (noon ends in .5). ToString uses the
                            // current culture, so the decimal separator follows the machine's
                            // settings.
                            nodeChild.InnerText = DateTime.Now.ToOADate().ToString();
                        }

                        if (nodeChild.Name == "TAREFA_QTD_ERROS_TENTATIVAS" && intec_id == Convert.ToInt32(idTarefaOficial))
                        {
                            nodeChild.InnerText = "0";
                        }
                    }
                }
            }

            document.Save(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\VALDEVIKPlanear\\Tarefas.xml");
        }
    }
}
