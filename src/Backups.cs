/*
 * Holds one backup profile's settings, all as strings. LerArquivos.LerBackup fills each field from
 * the XML element of the same name, and fields with no element stay null.
 */
namespace EVMENO
{
    public class Backups
    {
        public string BACKUP_NAME, BACKUP_PATH_BACKUP, BACKUP_PATH_BACKUP_COPIA, BACKUP_IGNORE_CHECKSUM,
            BACKUP_IGNORE_TRANS_LIMBO, BACKUP_METADATA_ONLY, BACKUP_GARBAGE_COLLECTION, BACKUP_OLD_METADATA,
            BACKUP_CONVERT_TABLE, BACKUP_DEACTIVATE_INDEX, BACKUP_DONT_SHADOW, BACKUP_DONT_ENFORCE, BACKUP_COMMIT,
            BACKUP_REPLACE, BACKUP_FORMAT, BACKUP_IS_COMPACT, BACKUP_QTDE_HISTORICO, BACKUP_IS_TEST_RESTORE,
            BACKUP_USER, BACKUP_PASSWORD;
    }
}
