/*
 * Builds the shared objects: the database from the GARRERIA connection string, an exception
 * manager, and the SYS_VAR and SYS_TABLE caches.
 */
using System.Configuration;
using System.Data.Common;

namespace GARRERIA.Base.Systems
{
    public class GARRERIAMain
    {
        public GARRERIADatabase DbMain { get; private set; }
        public SystemVars SystemVars { get; private set; }
        public TableManager TableManager { get; private set; }
        public ExceptionManager ExceptionManager { get; private set; }

        public GARRERIAMain()
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["GARRERIA"];
            // DbMain has to come first, because SystemVars and TableManager load their tables
            // through it while they are being constructed.
            DbMain = new GARRERIADatabase(cs.ConnectionString, DbProviderFactories.GetFactory(cs.ProviderName));
            ExceptionManager = new ExceptionManager();
            SystemVars = new SystemVars(this);
            TableManager = new TableManager(this);
        }
    }
}
