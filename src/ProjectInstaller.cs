/*
 * Installer found through the RunInstaller attribute. It registers the service under the Network
 * Service account with delayed automatic start, and makes it depend on the Firebird
 * default-instance service so that the database server starts first.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace EVMENO
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components = null;

        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller TQSGBARBACKUP;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.TQSGBARBACKUP = new ServiceInstaller();

            // 
            // serviceProcessInstaller1
            //
            this.serviceProcessInstaller1.Account = ServiceAccount.NetworkService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // TQSGBARBACKUP
            //            
            this.TQSGBARBACKUP.DelayedAutoStart = true;
            this.TQSGBARBACKUP.Description = "VALDEVIKPlanear - Gerenciamento de Backup do BD Firebird";
            this.TQSGBARBACKUP.DisplayName = "VALDEVIKPlanear - Gerenciamento de Backup do BD Firebird";
            this.TQSGBARBACKUP.ServiceName = "TQSGBARBACKUP";
            this.TQSGBARBACKUP.ServicesDependedOn = new string[] {
        "FirebirdServerDefaultInstance"};
            this.TQSGBARBACKUP.StartType = ServiceStartMode.Automatic;            
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] { this.serviceProcessInstaller1, this.TQSGBARBACKUP });

        }
        #endregion
    }
}
