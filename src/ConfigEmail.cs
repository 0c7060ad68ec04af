/*
 * Mail settings filled by LerArquivos.LerConfig; SENHA is read from the SENHA_EMAIL element.
 */
namespace EVMENO
{
    public class ConfigEmail
    {
        public string EMPRESA;
        public string EMAIL;
        public string SENHA;
        public string SMTP;
        public string PORTA;
        public string SSL;
        public string AUTENTICACAO;
    }
}
