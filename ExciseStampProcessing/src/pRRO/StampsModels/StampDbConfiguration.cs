using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace pRRO.StampsModels
{
    /// <summary>
    /// Registers the SQLite provider, which Entity Framework otherwise finds only in an
    /// application's config file; EF picks this class up from StampContext's assembly.
    /// </summary>
    public class StampDbConfiguration : DbConfiguration
    {
        public StampDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}
