/*
 * Test hook that runs one synchronous Execucao.StartingTime pass without the service.
 */
using System.Windows.Forms;

namespace EVMENO
{
    public class TesteService
    {
        public void Teste()        
        {   
            Execucao.StartingTime();            
        }       
    }
}
