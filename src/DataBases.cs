/*
 * One database entry's settings, all strings, each filled by LerArquivos.LerDataBase from the XML
 * element of the same name.
 */
namespace EVMENO
{
    public class DataBases
    {
        public string DATABASE_NAME, DATABASE_VERSION, DATABASE_SERVIDOR, DATABASE_PATH_DATABASE, DATABASE_PATH_LIBRARY,
            DATABASE_USER_NAME, DATABASE_PASS_WORD, DATABASE_PAGE_SIZE, DATABASE_PROTOCOLO, DATABASE_ROLE,
            DATABASE_CHARACTER_SET, DATABASE_SWEEP_INTERVAL;
    }
}
