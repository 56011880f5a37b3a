/*
 * Holds SQL Server connection settings and turns them into a connection string with
 * SqlConnectionStringBuilder, caching the result in m_ConnectionString. The setters for server,
 * database, user, password and integrated security empty that cache, and the ConnectionString
 * getter rebuilds it when it finds it empty. ApplicationName, AdminCode and AdminDescription leave
 * the cache alone, and RefreshConnectionString rebuilds it on demand. An open SqlConnection and
 * SqlTransaction can travel with the settings and are passed on by Copy.
 */
using Microsoft.Data.SqlClient;
using DORNEFEN.Core;

namespace DORNEFEN.Core
{
    public class SqlAdmin
    {
        private string m_Servername = "";
        private string m_Database = "";
        private string m_Username = "";
        private string m_Password = "";
        private bool m_IntegratedSecurity = true;
        private string m_AdminCode = "";
        private string m_AdminDescription = "";

        /// <summary>
        /// An empty string marks the cache as not built yet.
        /// </summary>
        private string m_ConnectionString = "";
        public string ApplicationName { get; set; } = "";

        public SqlAdmin()
        {

        }

        public SqlAdmin(string Servername, string Database)
        {
            m_Servername = Servername;
            m_Database = Database;
        }

        public SqlAdmin(string Servername, string Database, string Username, string Password, bool IntegratedSecurity,string AdminCode, string AdminDescription)
        {
            m_Servername = Servername;
            m_Database = Database;
            m_Username = Username;
            m_Password = Password;
            m_IntegratedSecurity = IntegratedSecurity;
            m_AdminCode = AdminCode;
            m_AdminDescription = AdminDescription;
        }

        /// <summary>
        /// Takes server, database, security mode, credentials and application name from an existing
        /// builder; AdminCode and AdminDescription stay empty.
        /// </summary>
        public SqlAdmin(SqlConnectionStringBuilder sqlConnectionStringBuilder)
        {
            m_Servername = sqlConnectionStringBuilder.DataSource;
            m_Database = sqlConnectionStringBuilder.InitialCatalog;
            m_IntegratedSecurity = sqlConnectionStringBuilder.IntegratedSecurity;
            m_Username = sqlConnectionStringBuilder.UserID;
            m_Password = sqlConnectionStringBuilder.Password;
            ApplicationName = sqlConnectionStringBuilder.ApplicationName;
        }

        /// <summary>
        /// On top of the stored settings, every string gets a 10-second connect timeout, multiple
        /// active result sets, optional encryption, multi-subnet failover and read-write intent. An
        /// empty ApplicationName falls back to sGlobals.gm_AppTitle.
        /// </summary>
        public string BuildConnectionString()
        {
            SqlConnectionStringBuilder connstr = new SqlConnectionStringBuilder();
            connstr.DataSource = m_Servername;
            connstr.InitialCatalog = m_Database;
            connstr.IntegratedSecurity = m_IntegratedSecurity;
            connstr.UserID = m_Username;
            connstr.Password = m_Password;
            connstr.ConnectTimeout = 10;
            connstr.MultipleActiveResultSets = true;
            connstr.ApplicationName = string.IsNullOrEmpty(ApplicationName) ? sGlobals.gm_AppTitle : ApplicationName;
            connstr.Encrypt = SqlConnectionEncryptOption.Optional;
            connstr.MultiSubnetFailover = true;
            connstr.ApplicationIntent = ApplicationIntent.ReadWrite;
            return connstr.ToString();
        }

        /// <summary>
        /// Empties the six text settings; IntegratedSecurity, ApplicationName and the cached
        /// connection string keep their values.
        /// </summary>
        public void Clear()
        {
            m_Servername = "";
            m_Database = "";
            m_Username = "";
            m_Password = "";
            m_AdminCode = "";
            m_AdminDescription = "";
        }

        /// <summary>
        /// Settings are copied through the public setters. SqlConnection and SqlTransaction are
        /// reference types, so the copy shares the same connection and transaction objects as the
        /// original.
        /// </summary>
        public SqlAdmin Copy()
        {
            SqlAdmin newSqlAdmin = new SqlAdmin();
            newSqlAdmin.Servername = m_Servername;
            newSqlAdmin.Database = m_Database;
            newSqlAdmin.Username  = m_Username;
            newSqlAdmin.Password = m_Password;
            newSqlAdmin.IntegratedSecurity = m_IntegratedSecurity;
            newSqlAdmin.AdminCode = m_AdminCode;
            newSqlAdmin.AdminDescription = m_AdminDescription;
            newSqlAdmin.ApplicationName = ApplicationName;
            newSqlAdmin.ReturnLastDBInNewDB = this.ReturnLastDBInNewDB;
            newSqlAdmin.SqlConnection = SqlConnection;
            newSqlAdmin.SqlTransaction = SqlTransaction;
            return newSqlAdmin;
        }

        /// <summary>
        /// Rebuilds the cached string whatever its state, which also picks up an ApplicationName
        /// set after the last build.
        /// </summary>
        public void RefreshConnectionString()
        {
            m_ConnectionString = BuildConnectionString();
        }

        public string Servername
        {
            get { return m_Servername; }
            set { m_Servername = value; m_ConnectionString = ""; }
        }

        public string Database
        {
            get { return m_Database; }
            set { m_Database = value; m_ConnectionString = ""; }
        }

        public string Username
        {
            get { return m_Username; }
            set { m_Username = value; m_ConnectionString = ""; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; m_ConnectionString = ""; }
        }

        public bool IntegratedSecurity
        {
            get { return m_IntegratedSecurity; }
            set { m_IntegratedSecurity = value; m_ConnectionString = ""; }
        }

        /// <summary>
        /// Admin code and description are not part of the connection string, so their setters leave
        /// the cache alone.
        /// </summary>
        public string AdminCode
        {
            get { return m_AdminCode; }
            set { m_AdminCode = value; }
        }
        public string AdminDescription
        {
            get { return m_AdminDescription; }
            set { m_AdminDescription = value; }
        }

        public string ConnectionString
        {
            // Builds lazily: the first read after construction, or after one of the cache-clearing
            // setters, rebuilds the string, and later reads return the cached text.
            get { 
                if (m_ConnectionString == "") 
                    m_ConnectionString = BuildConnectionString();
                return m_ConnectionString; 
            }
        }

        public bool ReturnLastDBInNewDB { get; set; }

        public SqlConnection? SqlConnection { get; set; }
        public SqlTransaction? SqlTransaction { get; set; }
    }
}
