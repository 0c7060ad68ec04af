/*
 * One recipient entry, filled by LerArquivos.LerEmails from EMAIL and TIPO.
 */
namespace EVMENO
{
    public class DestEmail
    {
        public string _email;
        public string _tipo;
    }
}
