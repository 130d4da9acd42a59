/*
 * Empty class that holds no data and has only a parameterless constructor.
 */
using SerializeModels.CommonBackup.Model;

namespace SerializeModels.CommonBackup.dbo
{
    public class BackupEntry
    {
        public BackupEntry()
        {
        }
    }
}
