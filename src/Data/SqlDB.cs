/*
 * Keeps one SQL Server connection, built from settings copied out of a SqlAdmin, and runs SQL
 * through SqlCmd objects that CreateCommand makes on it. CreateCommand opens the connection on
 * first use through OpenConnectie. When SqlAdmin.ReturnLastDBInNewDB is set, it gives each command
 * the admin's SqlTransaction so that all work joins that shared transaction. OpenConnectie and
 * CloseConnectie count calls in ConnCount, and the connection is closed only when that count
 * returns to zero. Many typed helpers swallow SqlException and return a default value. UpdateDB
 * upgrades the schema by running numbered script files up to the version named in db.ini, then
 * syncs an archive database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using DORNEFEN.Core;
using DORNEFEN.Core.Helpers;
using System.IO;

namespace DORNEFEN.Data
{
    /// <summary>
    /// Owns at most one connection at a time. It is either passed in by the caller or opened
    /// lazily. It is released by CloseConnectie once the count reaches zero, or by Dispose outside
    /// the shared-transaction mode.
    /// </summary>
    public class SqlDB : IDisposable
    {
        /// <summary>
        /// Receives a progress text. UpdateDB calls it once per schema version, before that
        /// version's script runs.
        /// </summary>
        public delegate void callbackStatusUpdate(string sStatus);
        /// <summary>
        /// Every command from CreateCommand is built on this connection. It is null until the first
        /// open, and it is reset to null when CloseConnectie brings ConnCount to zero or when
        /// Dispose releases it.
        /// </summary>
        private SqlConnection m_Conn = null;
        /// <summary>
        /// Counts OpenConnectie calls not yet matched by CloseConnectie. Example: open, open, close
        /// leaves 1 and the connection stays open. A second close reaches 0 and closes it.
        /// </summary>
        public int ConnCount = 0;
        private bool disposed = false;
        private string m_Servername;
        private string m_Database;
        private string m_Username;
        private string m_Password;
        private string m_ApplicationName;
        private bool m_IntegratedSecurity;
        /// <summary>
        /// Defaults to 5 unless the second constructor supplies a value.
        /// </summary>
        private int m_timeOut = 5;
        private SqlAdmin m_SqlAdmin;
        /// <summary>
        /// When true, ExecuteNonQueryP, the async non-query helpers and the two- to four-column
        /// list helpers rethrow SqlException. Otherwise they return their default value.
        /// </summary>
        private bool _throwErrors = false;

        /// <summary>
        /// Copies the connection settings from SqlAdmin right away, so ConnectionString uses the
        /// values as they were at construction.
        /// </summary>
        public SqlDB(SqlAdmin SqlAdmin, SqlConnection con = null, bool throwErrors = false)
        {
            m_SqlAdmin = SqlAdmin;
            LaadAdmin();
            // A connection passed in here is adopted as m_Conn and falls under the same counting
            // and closing as one this class opened. With null, the first CreateCommand or
            // OpenConnectie builds a new one.
            m_Conn = con;
            _throwErrors = throwErrors;
        }

        /// <summary>
        /// Leaves m_Conn null, so the connection is opened on the first OpenConnectie or
        /// CreateCommand call.
        /// </summary>
        public SqlDB(SqlAdmin SqlAdmin, int TimeOut, bool throwErrors = false)
        {
            m_timeOut = TimeOut;
            m_SqlAdmin = SqlAdmin;
            LaadAdmin();
            _throwErrors = throwErrors;
        }

        /// <summary>
        /// Takes a snapshot of server, database, security mode, credentials and application name.
        /// ConnectionString reads these fields and OpenConnectie may clear them.
        /// </summary>
        void LaadAdmin()
        {
            m_Servername = m_SqlAdmin.Servername;
            m_Database = m_SqlAdmin.Database;
            m_IntegratedSecurity = m_SqlAdmin.IntegratedSecurity;
            m_Username = m_SqlAdmin.Username;
            m_Password = m_SqlAdmin.Password;
            m_ApplicationName = m_SqlAdmin.ApplicationName;
        }


        #region IDisposable Members

        /// <summary>
        /// Only an explicit call or a using block releases the connection. ConnCount is not reset
        /// here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Sets the disposed flag the first time, so a second Dispose does nothing. In the shared
        /// mode the connection stays open and m_Conn keeps its reference.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    //als 2 db's in 1 klasse zijn, dan worden alle commands in admin opgeslagen
                    if (!m_SqlAdmin.ReturnLastDBInNewDB)
                    {
                        if (m_Conn != null)
                        {
                            m_Conn.Dispose();
                            m_Conn = null;
                        }
                    }
                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Opens or reopens the connection and reports failure through the return value plus
        /// Errorcode and ErrorMessage, instead of throwing. On success Errorcode and ErrorMessage
        /// are left as they were.
        /// </summary>
        public bool OpenConnectie(bool ShowMessage = true)
        {
            bool retval = true;

            try
            {
                // Incremented before the open attempt, so a call whose open fails is counted as
                // well.
                ConnCount++;
                    //Verbinding maken als connectieobject nog niet bekend
                if (m_Conn == null)
                    m_Conn = new SqlConnection(ConnectionString);

                // A Broken connection cannot be opened again directly. Closing it moves it to
                // Closed, so the next check reopens it.
                if (m_Conn.State == ConnectionState.Broken)
                    m_Conn.Close();

                //Opnieuw verbinding maken
                if (m_Conn.State == ConnectionState.Closed)
                    m_Conn.Open();
            }
            catch (SqlException oe)
            {
                // An SSPI failure comes from integrated Windows authentication. This branch clears
                // the stored server, user, password and database both in this instance and in the
                // globals, so any connection string built afterwards has these values empty.
                if (oe.Message.Contains("SSPI"))
                {
                    Errorcode = oe.Number;
                    ErrorMessage = sGlobals.GetRes("S04563", ""); // Er kan geen verbinding met SQL Server worden gemaakt. Aanmelden als admin/admin. Neem contact op met de helpdesk.

                    // Each chained assignment writes the empty string to the global and to the
                    // matching field.
                    sGlobals.gm_DBServer = m_Servername = "";
                    sGlobals.gm_DBUsername = m_Username = "";
                    sGlobals.gm_DBPassword = m_Password = "";
                    sGlobals.gm_CurrentAdmin = m_Database = "";
                }
                else
                {
                    Errorcode = oe.Number;
                    // Numbers 4060 and 18452 share one localized login message. Any other number
                    // is reported as the number, a dash, and the server's message text.
                    switch (oe.Number)
                    {
                        case 4060: //Cannot open database "s3web" requested by the login
                        case 18452: //Login failed for user ''.
                            ErrorMessage = sGlobals.GetRes("S00876", ""); // Login mislukt. Controleer de gebruikersnaam en het wachtwoord.
                            break;
                        default:
                            ErrorMessage = oe.Number + " - " + oe.Message;
                            break;
                    }
                }
                retval = false;
            }
            catch (Exception err)
            {
                // -1 marks an exception that is not a SqlException. ErrorMessage then holds the
                // full exception text, including its stack trace.
                Errorcode = -1;//Intern exception
                ErrorMessage = err.ToString();
                retval = false;
            }

            return retval;

        }

        /// <summary>
        /// Closes without clearing the connection pool.
        /// </summary>
        public void CloseConnectie()
        {
            CloseConnectie(false);
        }

        /// <summary>
        /// Matches one OpenConnectie call. The counter is decremented only while the connection is
        /// Open, and every exception is swallowed, so the caller never sees a failure here.
        /// </summary>
        public void CloseConnectie(bool bRemoveFromPool)
        {
            try
            {
                if (m_Conn == null) //kan gebeuren bij timeout laatstDB
                {
                    // With no connection, the counter is reset so the next OpenConnectie starts
                    // counting from zero again.
                    ConnCount = 0;
                    return;
                }

                if (m_Conn.State == ConnectionState.Open)
                {
                    // Example: after two OpenConnectie calls the count is 2. The first close makes
                    // it 1 and leaves the connection open. The second makes it 0, closes and
                    // disposes the connection, and nulls it so the next CreateCommand opens a
                    // fresh one.
                    if (--ConnCount == 0)
                    {
                        m_Conn.Close();
                        if (bRemoveFromPool == true)
                        {
                            // ClearPool discards pooled physical connections for this connection
                            // string, so the next open creates a new physical connection.
                            SqlConnection.ClearPool(m_Conn);
                        }
                        m_Conn.Dispose();
                        // Nulling the field makes CreateCommand open a fresh connection on its
                        // next call.
                        m_Conn = null;
                    }
                }
            }
            catch (SqlException)
            {
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Reads sql\db.ini under the application path and returns the number on the line after the
        /// header "[Key]", when that line starts with "versie" in any case. Example: "[db]"
        /// followed by "versie=125" gives 125. The method returns 1 if the file is missing, the
        /// header is absent, or the value does not parse.
        /// </summary>
        public int LeesDBIni(string Key)
        {
            int retval = 1;
            string sHeader = string.Format("[{0}]", Key);
            try
            {
                using StreamReader sr = File.OpenText(sGlobals.gm_AppPath + "\\sql\\db.ini");
                string Line = "";
                // Consumes lines up to and including the header. If the header is absent, the
                // reader reaches the end and the next ReadLine returns null.
                while ((Line = sr.ReadLine()) != null && Line != sHeader)
                { }
                Line = sr.ReadLine();
                // Substring(7) skips the six letters plus one separator character. A line shorter
                // than six characters makes Substring throw, which the catch turns into the
                // default 1.
                if (Line != null && Line.Substring(0, 6).ToLower() == "versie")
                    retval = Convert.ToInt32(Line.Substring(7));
            }
            catch (Exception)
            { }

            return retval;
        }

        /// <summary>
        /// Brings the database schema up to the db.ini version by running one script per missing
        /// version, in ascending order. Failing statements do not stop the run. The method returns
        /// true if any statement raised a SqlException and false otherwise. The final version is
        /// written to sGlobals.gm_DBVersie.
        /// </summary>
        public bool UpdateDB(callbackStatusUpdate stUpdate)
        {
            int DbVersie = -1;

            bool Retval = false;
            bool Update = false;
            try
            {
                // The current build is the Waarde of the 'Build' setting. A missing row or a
                // non-numeric value leaves DbVersie at -1, so the first script run is version 0.
                if (!int.TryParse(ExecuteScalar<string>("SELECT Waarde FROM Instellingen WHERE Instelling = 'Build'"), out DbVersie))
                    DbVersie = -1;
            }
            catch (SqlException e)
            {
                // Any SqlException, for example when the Instellingen table does not exist yet, is
                // swallowed here and leaves DbVersie at -1.
                if (!e.Message.Contains("Instellingen"))
                { }
            }

            // If db.ini cannot be read, LeesDBIni returns 1, so a database at -1 then runs the
            // scripts for versions 0 and 1.
            int LaatsteDBVersie = LeesDBIni("db");

            // DbVersie is incremented before its script runs, so the loop runs LaatsteDBVersie
            // minus DbVersie scripts. Example: a database at 1203 with 1205 in db.ini runs d1204
            // and then d1205.
            while (LaatsteDBVersie > DbVersie)
            {
                DbVersie++;
                stUpdate("Update database naar V" + DbVersie.ToString());
                // Blocks the calling thread for about 10 ms for each version.
                Task.Delay(10).Wait();

                // The folder is the version divided by 100, padded to two digits. Example: version
                // 1204 uses folder "12" and file d1204.sql, and version 7 uses "00" and d0007.sql.
                // PadLeft never truncates, so version 12345 uses "123" and d12345.sql.
                var path = (DbVersie / 100).ToString().PadLeft(2, '0');

                // A missing script file throws outside any catch in this method, so UpdateDB ends
                // with that exception and gm_DBVersie is not updated.
                using (StreamReader sr = File.OpenText(string.Format("{0}\\sql\\Update\\{1}\\d{2}.sql", sGlobals.gm_AppPath, path, DbVersie.ToString().PadLeft(4, '0'))))
                {
                    // The script is cut at every ';'. A semicolon that must stay inside one
                    // statement is written as <semicolon> in the file and restored before
                    // execution.
                    var sParts = sr.ReadToEnd().Split(';');

                    using (var cmd = CreateCommand())
                    {
                        // CommandTimeout is in seconds, so long-running upgrade statements get
                        // 600000 seconds.
                        cmd.CommandTimeout = 600000;
                        foreach (string sPart in sParts)
                        {
                            Task.Delay(10).Wait();
                            // Pieces of 10 characters or fewer are skipped. This covers whitespace
                            // and line breaks between statements and the tail after the last ';'.
                            if (sPart.Length > 10)
                            {
                                try
                                {
                                    cmd.CommandText = sPart.Replace("<semicolon>", ";");
                                    // The placeholders <db> and <server> take the current admin
                                    // database and server from the globals. Scripts can use them
                                    // to refer to this database by name.
                                    cmd.CommandText = cmd.CommandText.Replace("<db>", sGlobals.gm_CurrentAdmin);
                                    cmd.CommandText = cmd.CommandText.Replace("<server>", sGlobals.gm_DBServer);
                                    cmd.ExecuteNonQuery(true, false);
                                }
                                catch (SqlException)
                                {
                                    // The result flag records the failure. The remaining
                                    // statements and versions still run.
                                    Retval = true;
                                }
                            }
                        }
                    }
                }

                // Set once at least one version script has run, so the archive sync only follows
                // an actual upgrade.
                Update = true;
            }
            if (Update)
                UpdateAchive();

            // Written even without an upgrade. Example: a database at 1210 with 1205 in db.ini
            // runs nothing and stores 1210.
            sGlobals.gm_DBVersie = DbVersie;

            return Retval;
        }

        /// <summary>
        /// Vul eerst de juiste achivedb (en server) in sGlobals in
        /// </summary>
        private void UpdateAchive()
        {
            // The archive database name is the global prefix followed by the current admin
            // database. The sync is skipped when the DB_ID lookup yields 0.
            string sArchiveDB = sGlobals.gm_ArchdbPrefix + sGlobals.gm_CurrentAdmin;
            if (ExecuteScalar<int>("SELECT DB_ID(?)", sArchiveDB) == 0)
                return;
            // The whole sync script runs as one command, without splitting on ';'. Every [ArchDB]
            // in it is replaced by the archive database name first.
            string srSyncArchiveSchema = File.ReadAllText(sGlobals.gm_AppPath + "\\sql\\SyncArchiveSchema.sql");
            using (var cmd = CreateCommand())
            {
                srSyncArchiveSchema = srSyncArchiveSchema.Replace("[ArchDB]", sArchiveDB);
                try
                {
                    cmd.CommandText = srSyncArchiveSchema;
                    cmd.ExecuteNonQuery(true, false);
                }
                catch (SqlException)
                {
                }
            }
        }

        /// <summary>
        /// Returns the count SqlCmd reports, or 0 when a SqlException is swallowed. With
        /// throwException set, the exception is rethrown to the caller.
        /// </summary>
        public int ExecuteNonQuery(string sSQL, bool NoMessage = false, SqlTransaction trans = null, bool throwException = false)
        {
            int Retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                // A passed transaction always wins. Without one, the shared mode keeps the
                // transaction CreateCommand attached, and otherwise the transaction stays null.
                // The same rule appears in the other methods with a transaction parameter.
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    Retval = cmd.ExecuteNonQuery(false, throwException);
                }
                catch (SqlException e )
                {
                    if (throwException) throw;
                    if (!SqlCmd.IsApplockTimeout(e))
                    { }
                }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public DateTime ExecuteQuery_datetime(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_datetime(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first column of the first row. sGlobals.DateTime_MinValue is returned for no
        /// rows, a NULL value, or a swallowed SqlException. The command comes from CreateCommand,
        /// so it runs on this instance's connection.
        /// </summary>
        public DateTime ExecuteQuery_datetime(string sSQL, SqlConnection conn, SqlTransaction trans = null)
        {
            DateTime Retval = sGlobals.DateTime_MinValue;
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    // ToTable loads the whole result set, even though only row 0, column 0 is
                    // read. Disposing it in the using block releases that table.
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetDateTime(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public Guid ExecuteQuery_guid(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_guid(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first cell as a Guid. Guid.Empty is returned for no rows, NULL, or a
        /// swallowed SqlException, so callers cannot tell these apart from a stored empty Guid.
        /// </summary>
        public Guid ExecuteQuery_guid(string sSQL, SqlConnection conn, SqlTransaction trans = null)
        {
            Guid retval = Guid.Empty;
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            retval = Table.Rows[0].GetGuid(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return retval;
        }

        /// <summary>
        /// Returns the first cell as a string. An empty string is returned for no rows, NULL, or a
        /// swallowed SqlException, which looks the same as a stored empty string.
        /// </summary>
        public string ExecuteQuery_string(string sSQL, SqlTransaction trans = null)
        {
            string Retval = "";
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetString(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public int ExecuteQuery_int32(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_int32(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first cell as an Int32, or 0 for no rows, NULL, or a swallowed SqlException.
        /// </summary>
        public int ExecuteQuery_int32(string sSQL, SqlConnection conn, SqlTransaction Transaction = null)
        {
            int Retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetInt32(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Replaces the command's transaction only when one is passed. Otherwise it keeps whatever
        /// CreateCommand attached. The callback runs outside the try block, so it can add
        /// parameters before execution, and any exception it throws reaches the caller. A null
        /// callback is allowed.
        /// </summary>
        public int ExecuteQuery_int32(string sSQL, Action<SqlCmd> setupParameters, SqlTransaction transaction = null)
        {
            int Retval = 0;
            using (var cmd = CreateCommand())
            {
                if (transaction != null) cmd.Transaction = transaction;
                cmd.CommandText = sSQL;
                setupParameters?.Invoke(cmd);
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                            Retval = Table.Rows[0].GetInt32(0);
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public int ExecuteQuery_int16(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_int16(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Reads the first cell as Int16 and returns it widened to int, or 0 for no rows, NULL, or
        /// a swallowed SqlException.
        /// </summary>
        public int ExecuteQuery_int16(string sSQL, SqlConnection conn, SqlTransaction Transaction = null)
        {
            int Retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetInt16(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public Int64 ExecuteQuery_int64(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_int64(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first cell as Int64, or 0 for no rows, NULL, or a swallowed SqlException.
        /// </summary>
        public Int64 ExecuteQuery_int64(string sSQL, SqlConnection conn, SqlTransaction Transaction = null)
        {
            Int64 Retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetInt64(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }


        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public decimal ExecuteQuery_decimal(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_decimal(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first cell as decimal, or 0 for no rows, NULL, or a swallowed SqlException.
        /// </summary>
        public decimal ExecuteQuery_decimal(string sSQL, SqlConnection conn, SqlTransaction trans = null)
        {
            decimal retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            retval = Table.Rows[0].GetDecimal(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public bool ExecuteQuery_bool(string sSQL, SqlTransaction trans = null)
        {
            return ExecuteQuery_bool(sSQL, m_Conn, trans);
        }

        /// <summary>
        /// Returns the first cell as bool, or false for no rows, NULL, or a swallowed SqlException.
        /// </summary>
        public bool ExecuteQuery_bool(string sSQL, SqlConnection conn, SqlTransaction Transaction = null)
        {
            bool Retval = false;
            using (var cmd = CreateCommand())
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetBoolean(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Has no catch, so SQL errors and a failed connection in CreateCommand reach the caller.
        /// Callers in this class pass args as values for '?' placeholders, in order.
        /// </summary>
        public T ExecuteScalar<T>(string sSQL, params object[] args)
        {
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                return cmd.ExecuteScalar<T>(args);
            }
        }

        /// <summary>
        ///  Use the SqlTable.Table property to read from DatatTable or DataRow[] collection
        /// </summary>
        /// <param name="sSQL"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public SqlTable ExecuteTable(string sSQL, params object[] args)
        {
            // The command is disposed after ToTable returns, while the returned SqlTable stays
            // with the caller, who should dispose it.
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                return cmd.ToTable(args);
            }
        }

        /// <summary>
        /// Maps every row of the result to a new T through Mapper&lt;T&gt;. It returns null, not an
        /// empty sequence, when the query yields no rows.
        /// </summary>
        public IEnumerable<T> ExecuteTable<T>(string sSQL, params object[] args) where T : class, new()
        {
            var mapper = new Mapper<T>();
            
            SqlTable sqlTable = ExecuteTable(sSQL, args);
            if (sqlTable == null || sqlTable.IsEmpty)
                return null;

            return mapper.Map(sqlTable.Table);
        }

        /// <summary>
        /// Collects column 0 of every row. Exceptions from ExecuteTable happen before the try block
        /// and reach the caller, so only a SqlException during row conversion is swallowed.
        /// </summary>
        public List<T> ExecuteQuery_List<T>(string sSQL, params object[] args)
        {
            List<T> Retval = new List<T>();

            using (SqlTable myTable = ExecuteTable(sSQL, args))
            {
                try
                {

                    Retval = myTable.Rows.Select(r => r.GetValue<T>(0)).ToList();
                }
                catch (SqlException)
                { }
            }


            return Retval;
        }

        /// <summary>
        /// Builds one tuple per row from columns 0 and 1. A SqlException during conversion is
        /// rethrown only when _throwErrors is set.
        /// </summary>
        public List<Tuple<T1, T2>> ExecuteQuery_List<T1, T2>(string sSQL, params object[] args)
        {
            List<Tuple<T1, T2>> Retval = new List<Tuple<T1, T2>>();

            using (SqlTable myTable = ExecuteTable(sSQL, args))
            {
                try
                {
                    Retval = myTable.Rows.Select(r => new Tuple<T1, T2>(r.GetValue<T1>(0), 
                        r.GetValue<T2>(1))).ToList();
                }
                catch (SqlException)
                {
                    if (_throwErrors)
                    {
                        throw;
                    }
                }
            }


            return Retval;
        }

        /// <summary>
        /// Builds one tuple per row from columns 0 to 2, with the same error handling as the
        /// two-column overload.
        /// </summary>
        public List<Tuple<T1, T2, T3>> ExecuteQuery_List<T1, T2, T3>(string sSQL, params object[] args)
        {
            List<Tuple<T1, T2, T3>> Retval = new List<Tuple<T1, T2, T3>>();

            using (SqlTable myTable = ExecuteTable(sSQL, args))
            {
                try
                {
                    Retval = myTable.Rows.Select(r => new Tuple<T1, T2, T3>(r.GetValue<T1>(0), 
                        r.GetValue<T2>(1), r.GetValue<T3>(2))).ToList();
                }
                catch (SqlException)
                {
                    if (_throwErrors)
                    {
                        throw;
                    }
                }
            }


            return Retval;
        }


        /// <summary>
        /// Builds one tuple per row from columns 0 to 3, with the same error handling as the
        /// two-column overload.
        /// </summary>
        public List<Tuple<T1, T2, T3, T4>> ExecuteQuery_List<T1, T2, T3, T4>(string sSQL, params object[] args)
        {
            List<Tuple<T1, T2, T3, T4>> Retval = new List<Tuple<T1, T2, T3, T4>>();

            using (SqlTable myTable = ExecuteTable(sSQL, args))
            {
                try
                {
                    Retval = myTable.Rows.Select(r => new Tuple<T1, T2, T3, T4>(r.GetValue<T1>(0),
                        r.GetValue<T2>(1), r.GetValue<T3>(2), r.GetValue<T4>(3))).ToList();
                }
                catch (SqlException)
                {
                    if (_throwErrors)
                    {
                        throw;
                    }
                }
            }


            return Retval;
        }

        /// <summary>
        /// Loads every matching row and keeps the first. It returns null when there are no rows.
        /// </summary>
        public Tuple<T1, T2> ExecuteScalar<T1, T2>(string sSQL, params object[] args)
        {
            return ExecuteQuery_List<T1, T2>(sSQL, args).FirstOrDefault();
        }

        /// <summary>
        /// Loads every matching row and returns the first as a three-value tuple, or null when
        /// there are no rows.
        /// </summary>
        public Tuple<T1, T2, T3> ExecuteScalar<T1, T2, T3>(string sSQL, params object[] args)
        {
            return ExecuteQuery_List<T1, T2, T3>(sSQL, args).FirstOrDefault();
        }

        /// <summary>
        /// Loads every matching row and returns the first as a four-value tuple, or null when there
        /// are no rows.
        /// </summary>
        public Tuple<T1, T2, T3, T4> ExecuteScalar<T1, T2, T3, T4>(string sSQL, params object[] args)
        {
            return ExecuteQuery_List<T1, T2, T3, T4>(sSQL, args).FirstOrDefault();
        }

        /// <summary>
        /// Runs a statement with args as positional values and returns SqlCmd's count. On a
        /// SqlException it returns 0 unless _throwErrors is set.
        /// </summary>
        public int ExecuteNonQueryP(string sSQL, params object[] args)
        {
            int Retval = 0;
            using (var cmd = CreateCommand())
            {
                cmd.CommandText = sSQL;
                
                try
                {
                    Retval = cmd.ExecuteNonQueryP(args);
                }
                catch (SqlException e)
                {
                    if (!SqlCmd.IsApplockTimeout(e))//Negeer Fout S04452,S04452,S00675
                    { }
                    if (_throwErrors)
                    {
                        throw;//laat de calling function weten wat er fout is gegaan
                    }
                }
            }

            return Retval;
        }

        /// <summary>
        /// When no source is given, a fresh one is created, and the caller holds no reference to
        /// it. No catch is present, so errors reach the awaiting caller.
        /// </summary>
        public async System.Threading.Tasks.Task<SqlTable> ExecuteTableAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, params object[] args)
        {
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                
                // Awaiting inside the using block keeps the command alive until the table has been
                // read.
                return await cmd.ToTableAsync(args);
            }
        }

        /// <summary>
        /// Async form of ExecuteNonQueryP. It returns 0 on a swallowed SqlException, or rethrows
        /// when _throwErrors is set.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteNonQueryPAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null,  params object[] args)
        {
            int Retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                
                try
                {
                    Retval = await cmd.ExecuteNonQueryPAsync(args);
                }
                catch (SqlException e)
                {
                    if (!SqlCmd.IsApplockTimeout(e))//Negeer Fout S04452,S04452,S00675
                    { }
                    if (_throwErrors)
                    {
                        throw;//laat de calling function weten wat er fout is gegaan
                    }
                }
            }

            return Retval;
        }

        /// <summary>
        /// Async form of ExecuteScalar&lt;T&gt;, without a catch, so errors reach the awaiting
        /// caller.
        /// </summary>
        public async System.Threading.Tasks.Task<T> ExecuteScalarAsync<T>(string sSQL, CancellationTokenSource cancellationTokenSource = null,   params object[] args)
        {
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                
                return await cmd.ExecuteScalarAsync<T>(args);
            }
        }

        /// <summary>
        /// Async form of the single-column list. Errors from ExecuteTableAsync propagate, and only
        /// a SqlException while converting rows is swallowed.
        /// </summary>
        public async System.Threading.Tasks.Task<List<T>> ExecuteQuery_ListAsync<T>(string sSQL, CancellationTokenSource cancellationTokenSource = null,  params object[] args)
        {
            List<T> Retval = new List<T>();
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var myTable = await ExecuteTableAsync(sSQL, cancellationTokenSource, args))
            {
                try
                {
                    Retval = myTable.Rows.Select(r => r.GetValue<T>(0)).ToList();
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Async form of ExecuteNonQuery with the same transaction rule. A SqlException is rethrown
        /// only when _throwErrors is set.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteNonQueryAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, bool NoMessage = false, SqlTransaction trans = null)
        {
            int Retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    Retval = await cmd.ExecuteNonQueryAsync(false);
                }
                catch (SqlException e)
                {
                    if (!SqlCmd.IsApplockTimeout(e))//Negeer Fout S04452,S04452,S00675
                    { }
                    if (_throwErrors)
                    {
                        throw;//laat de calling function weten wat er fout is gegaan
                    }
                }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<DateTime> ExecuteQuery_datetimeAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_datetimeAsync(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_datetime, with the same DateTime_MinValue default for no
        /// rows, NULL, or a swallowed SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<DateTime> ExecuteQuery_datetimeAsync(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction trans = null)
        {
            DateTime Retval = sGlobals.DateTime_MinValue;

            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetDateTime(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<Guid> ExecuteQuery_guidAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_guidAsync(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_guid, returning Guid.Empty for no rows, NULL, or a swallowed
        /// SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<Guid> ExecuteQuery_guidAsync(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction trans = null)
        {
            Guid retval = Guid.Empty;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            retval = myTable.Rows[0].GetGuid(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return retval;
        }

        /// <summary>
        /// Async form of ExecuteQuery_string, returning an empty string for no rows, NULL, or a
        /// swallowed SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<string> ExecuteQuery_stringAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, SqlTransaction trans = null)
        {
            string Retval = "";
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetString(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteQuery_int32Async(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_int32Async(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_int32, returning 0 for no rows, NULL, or a swallowed
        /// SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteQuery_int32Async(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction Transaction = null)
        {
            int Retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetInt32(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteQuery_int16Async(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_int16Async(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_int16. It reads Int16 and returns it widened to int, or 0 on
        /// no rows, NULL, or a swallowed SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<int> ExecuteQuery_int16Async(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction Transaction = null)
        {
            int Retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetInt16(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<Int64> ExecuteQuery_int64Async(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_int64Async(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_int64, returning 0 for no rows, NULL, or a swallowed
        /// SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<Int64> ExecuteQuery_int64Async(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction Transaction = null)
        {
            Int64 Retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetInt64(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }


        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<decimal> ExecuteQuery_decimalAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_decimalAsync(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_decimal, returning 0 for no rows, NULL, or a swallowed
        /// SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<decimal> ExecuteQuery_decimalAsync(string sSQL, SqlConnection conn,
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction trans = null)
        {
            decimal retval = 0;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.CommandText = sSQL;
                cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            retval = myTable.Rows[0].GetDecimal(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return retval;
        }

        /// <summary>
        /// Delegates with m_Conn as the connection argument.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ExecuteQuery_boolAsync(string sSQL, CancellationTokenSource cancellationTokenSource = null, 
            SqlTransaction trans = null)
        {
            return await ExecuteQuery_boolAsync(sSQL, m_Conn, cancellationTokenSource, trans);
        }

        /// <summary>
        /// Async form of ExecuteQuery_bool, returning false for no rows, NULL, or a swallowed
        /// SqlException.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ExecuteQuery_boolAsync(string sSQL, SqlConnection conn, 
            CancellationTokenSource cancellationTokenSource = null, SqlTransaction Transaction = null)
        {
            bool Retval = false;
            if (cancellationTokenSource == null) cancellationTokenSource = new CancellationTokenSource();
            using (var cmd = CreateCommand(cancellationTokenSource))
            {
                cmd.Transaction = Transaction ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : Transaction);
                cmd.CommandText = sSQL;
                try
                {
                    using (var myTable = await cmd.ToTableAsync())
                    {
                        if (!myTable.IsEmpty && !myTable.Rows[0].IsDBNull(0))
                        {
                            Retval = myTable.Rows[0].GetBoolean(0);
                        }
                    }
                }
                catch (SqlException)
                { }
            }

            return Retval;
        }

        /// <summary>
        /// Reads a company-wide setting. Without an explicit company code it uses
        /// sGlobals.HoofdBedrijfscode.
        /// </summary>
        public string LeesParameter(string Instelling, string bedrijfscode = sGlobals.HoofdBedrijfscode)
        {
            return LeesParameter(Instelling, null, bedrijfscode);
        }

        /// <summary>
        /// Looks up Waarde by setting name and company code, passed in that order to the two '?'
        /// placeholders. It returns null when a SqlException occurs. NOLOCK lets the read proceed
        /// past rows locked by other transactions.
        /// </summary>
        public string LeesParameter(string Instelling, SqlTransaction trans, string bedrijfscode)
        {
            string Retval = null;
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                    cmd.CommandText = "SELECT Waarde FROM Instellingen WITH(NOLOCK) WHERE Instelling = ? AND Bedrijfscode = ?";
                    
                    return cmd.ExecuteScalar<string>(Instelling, bedrijfscode);
                }
            }
            catch (SqlException)
            {}

            return Retval;

        }

        /// <summary>
        /// Writes a company-wide setting for the default company code.
        /// </summary>
        public void SchrijfParameter(string Instelling, string sWaarde, string bedrijfscode = sGlobals.HoofdBedrijfscode)
        {
            SchrijfParameter(Instelling, sWaarde, null, bedrijfscode);
        }

        /// <summary>
        /// Passing a non-null value inserts or updates the row for this setting and company, and
        /// passing null deletes it. Every SqlException is swallowed.
        /// </summary>
        public void SchrijfParameter(string Instelling, string sWaarde, SqlTransaction trans, string bedrijfscode)
        {
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                    if (sWaarde != null)
                    {
                        cmd.CommandText = "SELECT COUNT(Instelling) FROM Instellingen WHERE Instelling=@Instelling AND Bedrijfscode=@Bedrijfscode";
                        cmd.Parameters.AddWithValue("@Instelling", Instelling);
                        cmd.Parameters.AddWithValue("@Bedrijfscode", bedrijfscode);
                        var aantal = cmd.ExecuteScalar();
                        // Only an exact count of 1 leads to an update. Any other count, including
                        // 0, leads to an insert. COUNT yields an int in SQL Server, which is what
                        // the cast expects.
                        if ((int)aantal == 1)
                            cmd.CommandText = "UPDATE Instellingen SET Waarde=@Waarde WHERE Instelling=@Instelling AND Bedrijfscode=@Bedrijfscode";
                        else
                            cmd.CommandText = "INSERT INTO Instellingen(Instelling,Waarde, Bedrijfscode) VALUES (@Instelling,@Waarde, @Bedrijfscode)";
                        // The same command keeps @Instelling and @Bedrijfscode from the count
                        // query, so only @Waarde has to be added for the update or insert.
                        cmd.Parameters.AddWithValue("@Waarde", sWaarde);
                        cmd.ExecuteNonQuery(false, false);
                    }
                    else
                    {
                        cmd.CommandText = "DELETE FROM Instellingen WHERE Instelling=@Instelling AND Bedrijfscode=@Bedrijfscode";
                        cmd.Parameters.AddWithValue("@Instelling", Instelling);
                        cmd.Parameters.AddWithValue("@Bedrijfscode", bedrijfscode);
                        cmd.ExecuteNonQuery(false, false);
                    }
                }
            }
            catch (SqlException)
            {}
        }

        /// <summary>
        /// Reads a setting for the current user, falling back to the company-wide value.
        /// </summary>
        public string LeesGebruikersParameter(string Instelling)
        {
            return LeesGebruikersParameter(Instelling, null);
        }

        /// <summary>
        /// Looks up the value stored for sGlobals.gm_Username first. If there is no row or the
        /// value is NULL, it takes the value from Instellingen for company '001'. It returns null
        /// when neither has a value or a SqlException occurs.
        /// </summary>
        public string LeesGebruikersParameter(string Instelling,  SqlTransaction trans)
        {
            string Retval = null;
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                    cmd.CommandText = "SELECT Waarde FROM GebruikersInstellingen WITH(NOLOCK) WHERE Instelling=@Instelling AND Gebruikersnaam=@Gebruiker";
                    cmd.Parameters.AddWithValue("@Instelling", Instelling);
                    cmd.Parameters.AddWithValue("@Gebruiker", sGlobals.gm_Username);
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetString(0);
                        }
                    }
                    if (Retval == null)
                    {
                        // The fallback query binds only @Instelling, so the user parameters are
                        // removed before it is added again.
                        cmd.Parameters.Clear();
                        cmd.CommandText = "SELECT Waarde FROM Instellingen WITH(NOLOCK) WHERE Instelling=@Instelling AND Bedrijfscode='001'";
                        cmd.Parameters.AddWithValue("@Instelling", Instelling);
                        using (var Table = cmd.ToTable())
                        {
                            if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                            {
                                Retval = Table.Rows[0].GetString(0);
                            }
                        }
                    }
                }
            }
            catch (SqlException)
            {}

            return Retval;
        }

        public void SchrijfGebruikersParameter(string Instelling, string sWaarde)
        {
            SchrijfGebruikersParameter(Instelling, sWaarde, null);
        }

        /// <summary>
        /// A non-null value inserts or updates the current user's row. Null deletes by setting name
        /// only.
        /// </summary>
        public void SchrijfGebruikersParameter(string Instelling, string sWaarde, SqlTransaction trans)
        {
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                    if (sWaarde != null)
                    {
                        cmd.CommandText = "SELECT COUNT(Instelling) FROM GebruikersInstellingen WITH(NOLOCK) WHERE Instelling=@Instelling AND Gebruikersnaam=@Gebruiker";
                        cmd.Parameters.AddWithValue("@Instelling", Instelling);
                        cmd.Parameters.AddWithValue("@Gebruiker", sGlobals.gm_Username);
                        int aantal = (int)cmd.ExecuteScalar();
                        // An update happens only when exactly one row matches for this user. Any
                        // other count inserts a new row.
                        if (aantal == 1)
                            cmd.CommandText = "UPDATE GebruikersInstellingen SET Waarde=@Waarde WHERE Instelling=@Instelling AND Gebruikersnaam=@Gebruiker";
                        else
                            cmd.CommandText = "INSERT INTO GebruikersInstellingen(Gebruikersnaam,Instelling,Waarde) VALUES (@Gebruiker,@Instelling,@Waarde)";
                        cmd.Parameters.AddWithValue("@Waarde", sWaarde);
                        cmd.ExecuteNonQuery(false, false);
                    }
                    else
                    {
                        // This delete has no Gebruikersnaam condition, so it removes the setting
                        // for every user. VerwijderGebruikersInstelling, by contrast, removes only
                        // the current user's row.
                        cmd.CommandText = "DELETE FROM GebruikersInstellingen WHERE Instelling=@Instelling";
                        cmd.Parameters.AddWithValue("@Instelling", Instelling);
                        cmd.ExecuteNonQuery(false, false);
                    }
                }
            }
            catch (SqlException)
            {}
        }

        /// <summary>
        /// Removes the current user's row for this setting.
        /// </summary>
        public void VerwijderGebruikersInstelling(string Instelling)
        {
            VerwijderGebruikersInstelling(Instelling, null);
        }

        /// <summary>
        /// Deletes only the row of sGlobals.gm_Username for this setting, and swallows every
        /// SqlException.
        /// </summary>
        public void VerwijderGebruikersInstelling(string Instelling, SqlTransaction trans)
        {
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.Transaction = trans ?? (m_SqlAdmin.ReturnLastDBInNewDB ? cmd.Transaction : trans);
                    cmd.CommandText = "DELETE FROM GebruikersInstellingen WHERE Gebruikersnaam=@Gebruiker AND Instelling=@Instelling";
                    cmd.Parameters.AddWithValue("@Gebruiker", sGlobals.gm_Username);
                    cmd.Parameters.AddWithValue("@Instelling", Instelling);
                    cmd.ExecuteNonQuery(false, false);
                }
            }
            catch (SqlException)
            {}
        }

        /// <summary>
        /// Reads a per-terminal setting from HTSettings. It returns null when the row is absent,
        /// the value is NULL, or a SqlException occurs.
        /// </summary>
        public string LeesHTInstelling(Guid TerminalID, string Instelling)
        {
            string Retval = null;
            try
            {
                using (var cmd = CreateCommand())
                {
                    cmd.CommandText = "SELECT Value FROM HTSettings WHERE Setting=@Instelling AND TerminalID=@TerminalID";
                    cmd.Parameters.AddWithValue("@Instelling", Instelling);
                    cmd.Parameters.AddWithValue("@TerminalID", TerminalID);
                    using (var Table = cmd.ToTable())
                    {
                        if (!Table.IsEmpty && !Table.Rows[0].IsDBNull(0))
                        {
                            Retval = Table.Rows[0].GetString(0);
                        }
                    }
                }
            }
            catch (SqlException)
            {}

            return Retval;
        }

        /// <summary>
        /// Inserts the per-terminal setting when no row exists, otherwise updates Value and stamps
        /// Aangepast with the server time.
        /// </summary>
        public void SchrijfHTInstelling(Guid TerminalID, string Instelling, string Waarde)
        {
            try
            {
                using (var cmd = CreateCommand())
                {
                    // The existence check runs through ExecuteScalar on a separate command. The
                    // Guid is placed in the SQL text as its hyphenated hex form, and the setting
                    // name is bound to '?'.
                    if (ExecuteScalar<int>($"SELECT COUNT(TerminalID) FROM HTSettings WHERE TerminalID = '{TerminalID}' AND Setting = ?", Instelling) == 0)
                        cmd.CommandText = "INSERT INTO HTSettings(Setting,Value,TerminalID) VALUES (@Instelling,@Waarde,@TerminalID)";
                    else
                        cmd.CommandText = "UPDATE HTSettings SET Value=@Waarde, Aangepast=GETDATE() WHERE Setting=@Instelling AND TerminalID=@TerminalID";
                    cmd.Parameters.AddWithValue("@Waarde", Waarde);
                    cmd.Parameters.AddWithValue("@Instelling", Instelling);
                    cmd.Parameters.AddWithValue("@TerminalID", TerminalID);
                    cmd.ExecuteNonQuery(false, false);
                }
            }
            catch (SqlException)
            {}
        }

        /// <summary>
        /// Opens the connection first if needed. That open counts once in ConnCount. If it fails,
        /// the method throws, and the details stay in Errorcode and ErrorMessage. In the shared
        /// mode every command receives SqlAdmin.SqlTransaction.
        /// </summary>
        public SqlCmd CreateCommand()
        {
            if (m_Conn == null)
            {
                bool Connected = false;

                try
                {
                    //SqlDB kan gedraaid worden in een ander thread. Aanmelden in dit scenario is mislukt
                    Connected = OpenConnectie();
                }
                catch (Exception)
                { }

                if (Connected)
                {
                    if (m_SqlAdmin.ReturnLastDBInNewDB)
                    {
                        // Reached only right after a successful open, so m_Conn is set.
                        return new SqlCmd(m_Conn.CreateCommand(), this) { Transaction = m_SqlAdmin.SqlTransaction };
                    }

                    return new SqlCmd(m_Conn.CreateCommand(), this);
                }

                // Thrown for any failed open, whatever the cause. The cause can be read from
                // Errorcode and ErrorMessage.
                throw new Exception($@"Er kan geen verbinding worden gemaakt.");
            }

            if (m_SqlAdmin.ReturnLastDBInNewDB)
            {
                return new SqlCmd(m_Conn.CreateCommand(), this) { Transaction = m_SqlAdmin.SqlTransaction };
            }

            return new SqlCmd(m_Conn.CreateCommand(), this);
        }

        /// <summary>
        /// Like the overload above, this attaches SqlAdmin.SqlTransaction in the shared-transaction
        /// mode, so the async methods join that transaction.
        /// </summary>
        public SqlCmd CreateCommand(CancellationTokenSource cancellationTokenSource)
        {
            if (m_Conn == null)
            {
                bool Connected = false;

                try
                {
                    //SqlDB kan gedraaid worden in een ander thread. Aanmelden in dit scenario is mislukt
                    Connected = OpenConnectie();
                }
                catch (Exception)
                { }

                if (Connected)
                {
                    // The cancellation source is handed to SqlCmd, and outside the shared mode the
                    // transaction is set to null explicitly.
                    return new SqlCmd(m_Conn.CreateCommand(), this, cancellationTokenSource) { Transaction = m_SqlAdmin.ReturnLastDBInNewDB ? m_SqlAdmin.SqlTransaction : null };
                }

                throw new Exception($@"Er kan geen verbinding worden gemaakt.");
            }

            return new SqlCmd(m_Conn.CreateCommand(), this, cancellationTokenSource) { Transaction = m_SqlAdmin.ReturnLastDBInNewDB ? m_SqlAdmin.SqlTransaction : null };
        }

        /// <summary>
        /// Builds an instance without a connection and opens it at once, so ConnCount starts at 1
        /// and one CloseConnectie closes it. The open result is ignored, so a failure shows only in
        /// Errorcode and ErrorMessage, and the next CreateCommand tries to open again.
        /// </summary>
        public static SqlDB NewDB(SqlAdmin SqlAdmin)
        {
            var sqlDb = new SqlDB(SqlAdmin);
            sqlDb.OpenConnectie();
            return sqlDb;
        }

        /// <summary>
        /// Null before the first open, after the count reaches zero, and after Dispose outside the
        /// shared mode.
        /// </summary>
        public SqlConnection Conn
        {
            get
            {
                return m_Conn;
            }
        }

        /// <summary>
        /// Rebuilt on every read from the snapshot fields. Empty or null credentials become "".
        /// </summary>
        public string ConnectionString
        {
            get
            {
                SqlConnectionStringBuilder csBuilder = new SqlConnectionStringBuilder();
                    csBuilder.DataSource = m_Servername;
                    csBuilder.InitialCatalog = m_Database;
                    csBuilder.IntegratedSecurity = m_IntegratedSecurity;
                    csBuilder.UserID = string.IsNullOrEmpty(m_Username) ? "" : m_Username;
                    csBuilder.Password = string.IsNullOrEmpty(m_Password) ? "" : m_Password; 
                    // The 10-second connect timeout applies to opening the connection only, not to
                    // command execution.
                    csBuilder.ConnectTimeout = 10;
                    // Multiple Active Result Sets let several readers stay open at once on the one
                    // shared connection.
                    csBuilder.MultipleActiveResultSets = true;
                    // Falls back to sGlobals.gm_AppTitle when SqlAdmin supplies no application
                    // name.
                    csBuilder.ApplicationName = string.IsNullOrEmpty(m_ApplicationName) ?  sGlobals.gm_AppTitle : m_ApplicationName;
                    csBuilder.Encrypt = false;    
                    csBuilder.MultiSubnetFailover = true;
                    // Together with MultiSubnetFailover this targets availability-group listeners.
                    // ReadWrite intent keeps the connection on the primary, which takes the writes.
                    csBuilder.ApplicationIntent = ApplicationIntent.ReadWrite;


                return csBuilder.ToString();

            }
        }

        /// <summary>
        /// Set by OpenConnectie on failure to the SQL error number, or to -1 for other exceptions.
        /// </summary>
        public int Errorcode { get; set; }
        /// <summary>
        /// Set together with Errorcode by OpenConnectie. Neither property is cleared on a later
        /// successful open.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Exposes the SqlAdmin given to the constructor. The connection fields were copied from it
        /// at construction.
        /// </summary>
        public SqlAdmin sqlAdmin { get { return m_SqlAdmin; } }
    }

}
