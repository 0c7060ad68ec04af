/*
 * Windows service that logs its start and stop through EscreveArquivo. On start it launches a
 * background thread that calls Execucao.StartingTime once a minute until the process exits.
 */
using System.ServiceProcess;
using System.ComponentModel;
using System.Threading;

namespace EVMENO
{
    public class Service1 : ServiceBase
    {
        private IContainer components = null;

        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            EscreveArquivo escreveArquivo = new EscreveArquivo();
            escreveArquivo.Escreve("Serviço iniciado", false);

            // The loop runs on its own thread so OnStart can return promptly, since the control
            // manager treats a slow start as a failure.
            Thread oThread = new Thread(new ThreadStart(ThreadTask));

            try
            {
                // As a background thread, the endless loop does not keep the process alive after
                // the service stops.
                oThread.IsBackground = true;
                oThread.Start();
            }
            catch
            {
                oThread.Start();
            }
        }

        protected override void OnStop()
        {
            EscreveArquivo escreveArquivo = new EscreveArquivo();
            escreveArquivo.Escreve("Serviço encerrado", false);
            escreveArquivo.Escreve("", false);
        }

        void ThreadTask()
        {
            // There is no exit condition, and OnStop does not signal this thread.
            while (true)
            {
                Execucao.StartingTime();
                // The wait comes after each pass, so the real period is sixty seconds plus however
                // long StartingTime runs.
                Thread.Sleep(60000); // 1 minuto
            }            
        }

        /// <summary>
        /// Runs a single pass synchronously, outside the service host.
        /// </summary>
        public void Debugging()
        {
            Execucao.StartingTime();
        }        

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
