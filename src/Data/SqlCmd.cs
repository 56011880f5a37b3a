using Microsoft.Data.SqlClient;
using DORNEFEN.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace DORNEFEN.Data
{
    /// <summary>
    /// SqlCmd zorgt voor het afhandelen van verbinding met de database en het uitvoeren van queries
    /// </summary>
    public class SqlCmd : IDisposable
    {
        /// <summary>
        /// Standaard waarde voor de CommandTimeout van SQL Commando's<br />
        /// 0 betekent dat er geen timeout wordt toegepast.
        /// </summary>
        public static int DefaultCommandTimeout = 0;    // 0 is geen timeout
        private SqlCommand m_Cmd;
        private System.Threading.CancellationTokenSource _cancellationTokenSource; // CancellationTokenSource voor het annuleren van de query
        private SqlDB m_db = null;
        private object[] _args = null;

        // SQL Server transient error-nummers die een retry rechtvaardigen (overgang, netwerk, AG-failover)
        private static readonly HashSet<int> TransientSqlErrorNumbers = new HashSet<int>
        {
            -2,
            20,
            64,
            233,
            988,
            1205,
            4060,
            4221,
            10053,
            10054,
            10060,
            10928,
            10929,
            40197,
            40501,
            40613,
            40143,
            40540,
            42108,
            42109,
        };

        // Herkent de melding dat een applock niet verkregen kon worden; deze fout wordt niet gelogd
        internal static bool IsApplockTimeout(SqlException ex)
        {
            // Matches on the start and content of the message text only. A differently worded or
            // translated message will not be recognised, and it will be logged.
            return ex.Message.StartsWith("Kon applock ") &&
                   ex.Message.Contains("niet verkrijgen");
        }

        // Bepaalt of een SqlException van tijdelijke aard is en daarmee een retry rechtvaardigt
        private static bool IsTransient(SqlException ex)
        {
            // Checks every error in the collection, not only the first, because one exception can
            // carry several SQL errors.
            foreach (SqlError err in ex.Errors)
            {
                if (TransientSqlErrorNumbers.Contains(err.Number))
                    return true;
            }
            
            // Falls back to message text for failures that have no listed number. The comparison
            // is in lower case, so the casing of the server message does not matter.
            var msg = ex.Message.ToLowerInvariant();
            return msg.Contains("deadlock") ||
                   msg.Contains("kill state") ||                   // Always On-sessie niet meer beschikbaar
                   msg.Contains("severe error") ||
                   msg.Contains("lacks a quorum") ||
                   msg.Contains("not currently available") ||
                   msg.Contains("semaphore timeout") ||
                   msg.Contains("error: 19");
        }

        #region constructors
        /// <summary>
        /// Contructor van de SQl command
        /// </summary>
        /// <param name="Cmd">Het uit te voeren SQL Command</param>
        /// <param name="db">SqlDB-object waarvan de connectie zo nodig geopend wordt voor het uitvoeren</param>
        /// <param name="args">objecten met de parameters - Gebruik ? teken op plaats van de parameter waar een waarde in moet</param>
        public SqlCmd(SqlCommand Cmd, SqlDB db, params object[] args)
        {
            m_Cmd = Cmd;
            m_db = db;
            // Applied before the parameters are filled. The CommandTimeout property can override
            // it for each command.
            m_Cmd.CommandTimeout = DefaultCommandTimeout;
            _args = args;
            VulParameters();
        }

        /// <summary>
        /// Contructor van de SQl command
        /// </summary>
        /// <param name="Cmd">Het uit te voeren SQL Command</param>
        /// <param name="args">objecten met de parameters - Gebruik ? teken op plaats van de parameter waar een waarde in moet</param>
        public SqlCmd(SqlCommand Cmd, params object[] args)
        {
            m_Cmd = Cmd;
            m_Cmd.CommandTimeout = DefaultCommandTimeout;
            _args = args;
            VulParameters();
        }

        /// <summary>
        /// Contructor van de SQl command
        /// </summary>
        /// <param name="Cmd">Het uit te voeren SQL Command</param>
        /// <param name="db">SqlDB-object waarvan de connectie zo nodig geopend wordt voor het uitvoeren</param>
        /// <param name="cancellationTokenSource">CancellationTokenSource voor de command</param>
        /// <param name="args">objecten met de parameters - Gebruik ? teken op plaats van de parameter waar een waarde in moet</param>
        public SqlCmd(SqlCommand Cmd, SqlDB db, System.Threading.CancellationTokenSource cancellationTokenSource, params object[] args)
        {
            m_Cmd = Cmd;
            m_db = db;
            m_Cmd.CommandTimeout = DefaultCommandTimeout;
            _args = args;
            VulParameters();
            // The async methods run with this source, so cancelling it stops their query.
            _cancellationTokenSource = cancellationTokenSource;   
        }

        /// <summary>
        /// Contructor van de SQl command
        /// </summary>
        /// <param name="Cmd">Het uit te voeren SQL Command</param>
        /// <param name="cancellationTokenSource">CancellationTokenSource voor de command</param>
        /// <param name="args">objecten met de parameters - Gebruik ? teken op plaats van de parameter waar een waarde in moet</param>       
        public SqlCmd(SqlCommand Cmd, System.Threading.CancellationTokenSource cancellationTokenSource, params object[] args)
        {
            m_Cmd = Cmd;
            m_Cmd.CommandTimeout = DefaultCommandTimeout;
            _args = args;
            VulParameters();
            _cancellationTokenSource = cancellationTokenSource;
        }
        #endregion
        /// <summary>
        /// Ruimt de gereserveerde items op.
        /// </summary>
        public void Dispose()
        {
            // Disposes only the command. The connection and any token source are left alone.
            m_Cmd.Dispose();
        }

        /// <summary>
        /// Cancels through the token source when one is set, which is the case while an async call
        /// is running. Otherwise it cancels the SqlCommand directly. After a successful async call
        /// the source is null again, so a later Cancel goes to the command.
        /// </summary>
        public void Cancel()
        {
            // toegevoegd om de query te kunnen cancelen
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
            else
            {
                m_Cmd.Cancel();
            }
            m_canceled = true;
        }

        private bool m_canceled = false;
        #region private
        private void VulParameters()
        {
            if (_args != null)
            {
                // Numbering goes on after the parameters already added, so a later call adds no duplicate name.
                int Param = m_Cmd.Parameters.Count + 1;
                for (int X = 0; X < _args.Length; X++)
                {
                    // We zoeken de vraagtekens op en zetten hier het param in..  
                    int Index = m_Cmd.CommandText.IndexOf("?");
                    if (Index > -1)
                    {
                        string Parameter = String.Format("@Param{0}", Param);
                        m_Cmd.CommandText = m_Cmd.CommandText.Substring(0, Index) + Parameter + m_Cmd.CommandText.Substring(Index + 1);
                        // AddWithValue derives the SQL type from the runtime type of the value. A
                        // null argument is sent as DBNull so the parameter still exists.
                        m_Cmd.Parameters.AddWithValue(Parameter, (_args[X] != null ? _args[X] : DBNull.Value));
                        Param++;
                    }
                    // No placeholder left: the command runs again, so the new values replace the earlier ones.
                    else if (X < m_Cmd.Parameters.Count)
                        m_Cmd.Parameters[X].Value = _args[X] ?? DBNull.Value;

                }
            }
        }
        #endregion
        #region ExecuteScalar
        /// <summary>
        /// Voert de Query uit en retourneerd het resultaat typed
        /// </summary>
        /// <typeparam name="T">Typed interface van het object dat te retouneren is</typeparam>
        /// <param name="args">Te vullen parameters</param>
        /// <returns>Typed object van het gegeven Type</returns>
        public T ExecuteScalar<T>(params object[] args)
        {
            // These args are added to the parameters already filled by the constructor, or, once
            // every placeholder is filled, replace their values.
            _args = args;
            VulParameters();

            T RetVal = default(T);
            object objResult = ExecuteScalar();
            // Only an exact type match is returned. A null or DBNull result, or a value of another
            // type such as int when long is asked for, gives default(T).
            if (objResult is T)
            {
                RetVal = (T)objResult;
            }
            return RetVal;
        }

        /// <summary>
        /// Voert de Query uit en retourneert het resultaat als 'intern object' wat omgevormd kan worden naar het gevraag type.
        /// </summary>
        /// <returns>Het resultaat van deze query OF null als er geen resultaat was</returns>
        public object ExecuteScalar()
        {
            object Result = null;
            bool Succes = false;

            bool Retry = true;
            // At most three attempts. A failed open and a retryable error both use one up.
            int RetryCount = 3;

            // Retry attempts here have no delay between them.
            while ((Succes == false) && (Retry == true) && (RetryCount > 0))
            {
                bool bOpen = true;
                if (m_db != null)
                {
                    if (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)
                    {
                        bOpen = false;
                        try
                        {
                            bOpen = m_db.OpenConnectie();
                        }
                        catch (Exception ex)
                        {
                            ErrorDump.DumpError(ex);
                        }
                    }
                }

                if (!bOpen)
                {
                    // RETRY, maar dan ook MET aftellen
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    try
                    {
                        Result = m_Cmd.ExecuteScalar();

                        Succes = true;
                    }
                    catch (SqlException ex)
                    {
                        Retry = false;
                        if (!IsApplockTimeout(ex))
                            ErrorDump.DumpError(ex);

                        // Retries on a deadlock always, and on a timeout (-2), error 19 or a lost
                        // connection only when an SqlDB is set. Without one there is no connection
                        // to reopen.
                        if (ex.Message.ToLower().Contains("deadlock"))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (ex.Number == -2 || ex.Message.ToLower().Contains("error: 19")))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                        {
                            Retry = true;
                            RetryCount--;
                        }

                        // Rethrows once no retry is allowed or the last attempt has been used.
                        if ((Retry == false) || (RetryCount == 0))
                            throw;
                    }
                    catch (Exception ex)
                    {
                        ErrorDump.DumpError(ex);
                        throw;
                    }
                }

            } // while

            // Null both for an empty result and when every attempt failed to open a connection.
            return Result;
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// Bereidt het commando voor op de server
        /// </summary>
        public void Prepare()
        {
            m_Cmd.Prepare();
        }

        /// <summary>
        /// Vult de parameters, voert de Query uit en retourneert het aantal betrokken rijen.
        /// </summary>
        /// <param name="args">Te vullen parameters</param>
        public int ExecuteNonQueryP(params object[] args)
        {
            _args = args;
            VulParameters();

            // Always logs and never throws on the first failure, which is the same as calling
            // ExecuteNonQuery with both flags false.
            return Execute(false, false);
        }

        /// <summary>
        /// Voert de Query uit en retourneert het aantal betrokken rijen.
        /// </summary>
        public int ExecuteNonQuery(bool NoErrorDump = false, bool throwExpception=false)
        {
            return Execute(NoErrorDump,throwExpception);
        }

        /// <summary>
        /// Voert de Query uit en retourneert het aantal betrokken rijen.
        /// </summary>
        private int Execute(bool NoErrorDump = false,bool throwException = false)
        {
            int Returned = 0;
            bool Succes = false;

            bool Retry = true;
            const int MaxRetries = 3;
            int RetryCount = MaxRetries;

            while ((Succes == false) && (Retry == true) && (RetryCount > 0))
            {
                bool bOpen = true;
                if (m_db != null)
                {

                    if (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)
                    {
                        bOpen = false;
                        try
                        {
                            bOpen = m_db.OpenConnectie();
                        }
                        catch (Exception ex)
                        {
                            // Connection failures while opening are not retried with a delay. They
                            // only use up one attempt, unless throwException is set.
                            if (!NoErrorDump)
                                ErrorDump.DumpError(ex);
                            if (throwException)
                                throw;
                        }
                    }
                }

                // An open that fails or returns false uses up one of the three attempts without a
                // wait, so three quick failed opens end the loop and return 0.
                if (!bOpen)
                {
                    // RETRY, maar dan ook MET aftellen
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    // forceren dat connectie wel bij.m_Command zit
                    try
                    {

                        if (m_db != null)
                        {
                            // Niet omzetten binnen een transactie: Incorrect syntax near the keyword 'TRAN'.
                            if (m_db.Conn != null && (m_Cmd.Connection != m_db.Conn && m_Cmd.Transaction == null))
                                m_Cmd.Connection = m_db.Conn;
                        }
                        Returned = m_Cmd.ExecuteNonQuery();
                        Succes = true;
                    }
                    catch (SqlException ex)
                    {
                        // Retries on any known transient error number or message, and also when
                        // the connection has dropped, whatever the error was, unless Cancel was called.
                        Retry = !m_canceled && (IsTransient(ex) ||
                                (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)));
                        if (!NoErrorDump && !IsApplockTimeout(ex))
                            ErrorDump.DumpError(ex);
                        
                        // With throwException the first SqlException is rethrown right away, with
                        // no retry and no backoff.
                        if (throwException) 
                            throw;

                        // RetryCount > 1 allows at most two waits, so there are three attempts in
                        // all. The last failure is rethrown.
                        if (Retry && RetryCount > 1)
                        {
                            RetryCount--;

                            // Een defecte transactie mag niet overleven; sluit de connectie expliciet, zodat de volgende poging een nieuwe connectie krijgt
                            if (m_db != null && m_Cmd.Transaction == null)
                            {
                                try
                                {
                                    m_db.CloseConnectie(true);
                                }
                                catch { }
                            }
                            // retryNr is 1 after the first failure and 2 after the second, so the
                            // sleep is 1000 ms and then 2000 ms. The 5000 ms cap is never reached
                            // with MaxRetries at 3.
                            int retryNr = MaxRetries - RetryCount;   // 1, 2
                            // Blocks the calling thread during the wait.
                            System.Threading.Thread.Sleep(Math.Min(500 * (1 << retryNr), 5000));
                        }
                        else
                        {
                            throw;  // niet meer retryen
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        if (!NoErrorDump)
                            ErrorDump.DumpError(ex);
                        throw;
                    }
                }

            } // while

            // Zero if the connection could not be opened in any attempt.
            return Returned;
        }
        #endregion
        #region ToTable
        /// <summary>
        /// Returned een sql table die alle info over deze query bij houdt.
        /// </summary>
        /// <returns></returns>
        public SqlTable ToTable(params object[] args)
        {
            SqlTable Table = new SqlTable();
            ToTable(Table, args);
            return Table;
        }
        /// <summary>
        /// Maps the first result set of the query to new T instances, one per row.
        /// </summary>
        public IEnumerable<T> ToList<T>(params object[] args) where T : class, new()
        {
            var mapper = new Mapper<T>();
            var table = this.ToTable(args);
            if (table.Table == null)
            {
                return null;
            }
            return mapper.Map(table.Table);
        }
     
        /// <summary>
        /// Plaatst het resultaat van de query in de opgegeven sql table
        /// </summary>
        /// <param name="SqlTable">tabel die het resultaat in krijgt.</param>
        /// <param name="args">De te gebruiken argumeneten in het query voorbeeld:: cmd.ToTable("Hi","Everyone","!") </param>
        public void ToTable(SqlTable SqlTable, params object[] args)
        {
            bool Succes = false;
            bool Retry = true;
            int RetryCount = 3;
            // The args are added on every call, after any parameters filled by the constructor.
            _args = args;
            VulParameters();

            while ((Succes == false) && (Retry == true) && (RetryCount > 0))
            {
                bool bOpen = true;

                if (m_db != null)
                {

                    if (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)
                    {
                        bOpen = false;
                        try
                        {
                            bOpen = m_db.OpenConnectie();
                        }
                        catch (Exception ex)
                        {
                            // helaas, geen connectie
                            ErrorDump.DumpError(ex);
                        }
                    }
                }

                if (!bOpen)
                {
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    try
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter(m_Cmd))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Fill opens and closes the connection itself when it is closed.
                                // That is why an SqlTable can be filled without an SqlDB.
                                adpt.Fill(ds);
                                if (ds.Tables.Count > 0)
                                {
                                    SqlTable.Table = ds.Tables[0];
                                }
                            }
                        }
                        Succes = true;
                    }
                    catch (SqlException ex)
                    {
                        Retry = false;
                        if (!IsApplockTimeout(ex))
                            ErrorDump.DumpError(ex);

                        // Same retry rules as ExecuteScalar: a deadlock always, and a timeout,
                        // error 19 or a lost connection only with an SqlDB.
                        if (ex.Message.ToLower().Contains("deadlock"))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (ex.Number == -2 || ex.Message.ToLower().Contains("error: 19")))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                        {
                            Retry = true;
                            RetryCount--;
                        }

                        // Rethrows once no retry is allowed or the last attempt has been used.
                        if (Retry == false || RetryCount == 0)
                            throw;
                    }
                    catch (Exception ex)
                    {
                        ErrorDump.DumpError(ex);
                        throw;
                    }
                }
            } // while
        }

        /// <summary>
        /// Returned een sql table die alle info over deze query bij houdt.
        /// </summary>
        /// <param name="args">De te gebruiken argumenten in het query voorbeeld:: cmd.ToTable("Hi","Everyone","!") </param>
        /// <returns></returns>
        public async Task<SqlTable> ToTableAsync(params object[] args)
        {
            SqlTable retTable = new SqlTable(); ;
            await ToTableAsync(retTable, args);
            return retTable;
        }

        /// <summary>
        /// Plaatst het resultaat van de query in de opgegeven sql table
        /// </summary>
        /// <param name="SqlTable">tabel die het resultaat in krijgt.</param>
        /// <param name="args">De te gebruiken argumenten in het query voorbeeld:: cmd.ToTable("Hi","Everyone","!") </param>
        public async Task ToTableAsync(SqlTable SqlTable, params object[] args)
        {
            bool Succes = false;
            bool Retry = true;
            int RetryCount = 3;
            _args = args;
            VulParameters();

            while (Succes == false && Retry == true && RetryCount > 0)
            {
                bool bOpen = true;

                if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                {
                    bOpen = false;
                    try
                    {
                        bOpen = m_db.OpenConnectie();
                    }
                    catch (Exception ex)
                    {
                        ErrorDump.DumpError(ex);
                    }
                }

                if (!bOpen)
                {
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    try
                    {
                        // Takes the caller's source, or else a new one, so that Cancel reaches the
                        // running query. It is only cleared again after success.
                        _cancellationTokenSource ??= new System.Threading.CancellationTokenSource();
                       
                        using (SqlDataReader dr = await m_Cmd.ExecuteReaderAsync(_cancellationTokenSource.Token))
                        {
                            using (DataTable dt = new DataTable())
                            {
                                // Load reads every row before the reader is closed.
                                dt.Load(dr);
                                SqlTable.Table = dt;
                            }
                        }

                        _cancellationTokenSource = null; // nadat de query is uitgevoerd, zetten we de CancellationTokenSource op null

                        Succes = true;
                    }
                    catch (SqlException sex)
                    {
                        Retry = false;
                        if (!IsApplockTimeout(sex))
                            ErrorDump.DumpError(sex);

                        if (sex.Message.ToLower().Contains("deadlock"))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (sex.Number == -2 || sex.Message.ToLower().Contains("error: 19")))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                        {
                            Retry = true;
                            RetryCount--;
                        }

                        // Rethrows once no retry is allowed or the last attempt has been used.
                        if (Retry == false || RetryCount == 0)
                            throw;
                    }
                    catch (Exception ex)
                    {
                        ErrorDump.DumpError(ex);
                        throw;
                    }
                }
            } // while
        }
        #endregion

        #region Async Execution
       
        /// <summary>
        /// Same exact-type rule as ExecuteScalar&lt;T&gt;: any other type, null or DBNull gives
        /// default(T).
        /// </summary>
        public async Task<T> ExecuteScalarAsync<T>(params object[] args)
        {
            _args = args;
            VulParameters();

            T RetVal = default(T);
            object objResult = await ExecuteScalarAsync();
            if (objResult is T)
            {
                RetVal = (T)objResult;
            }
            return RetVal;
        }

        public async Task<object> ExecuteScalarAsync()
        {
            object Result = null;
            bool Succes = false;

            bool Retry = true;
            int RetryCount = 3;

            while (Succes == false && Retry == true && RetryCount > 0)
            {
                bool bOpen = true;
                if (m_db != null)
                {
                    if (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)
                    {
                        bOpen = false;
                        try
                        {
                             bOpen = m_db.OpenConnectie();
                        }
                        catch (Exception ex)
                        {
                            ErrorDump.DumpError(ex);
                        }
                    }
                }

                if (!bOpen)
                {
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    try
                    {
                        // The caller's source when one was handed in, so that cancelling it stops the
                        // query; a cancelled source also stops the next attempt.
                        _cancellationTokenSource ??= new System.Threading.CancellationTokenSource(); 

                        Result = await m_Cmd.ExecuteScalarAsync(_cancellationTokenSource.Token);

                        _cancellationTokenSource = null; // nadat de query is uitgevoerd, zetten we de CancellationTokenSource op null

                        Succes = true;
                    }
                    catch (SqlException sex)
                    {
                        Retry = false;

                        if (!IsApplockTimeout(sex))
                            ErrorDump.DumpError(sex);

                        if (sex.Message.ToLower().Contains("deadlock"))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (sex.Number == -2 || sex.Message.ToLower().Contains("error: 19")))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                        {
                            Retry = true;
                            RetryCount--;
                        }

                        // Rethrows once no retry is allowed or the last attempt has been used.
                        if (Retry == false || RetryCount == 0)
                        {
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorDump.DumpError(ex);
                        throw;
                    }
                }
            } // while

            return Result;
        }

        public async Task<int> ExecuteNonQueryPAsync(params object[] args)
        {
            _args = args;
            VulParameters();

            // Errors are always logged on this path.
            return await ExecuteAsync(false);
        }

        public async Task<int> ExecuteNonQueryAsync(bool NoErrorDump = false)
        {
            return await ExecuteAsync(NoErrorDump);
        }

        private async Task<int> ExecuteAsync(bool NoErrorDump = false)
        {
            int Result = 0;
            bool Succes = false;

            bool Retry = true;
            int RetryCount = 3;

            while (Succes == false && Retry == true && RetryCount > 0)
            {
                bool bOpen = true;
                if (m_db != null)
                {

                    if (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open)
                    {
                        bOpen = false;
                        try
                        {
                              bOpen = m_db.OpenConnectie();

                        }
                        catch (Exception ex)
                        {
                            // Open failures are logged unless NoErrorDump is set, and then count
                            // as one attempt.
                            if (!NoErrorDump)
                                ErrorDump.DumpError(ex);
                        }
                    }
                }

                if (!bOpen)
                {
                    // RETRY, maar dan ook MET aftellen
                    Retry = true;
                    RetryCount--;
                }
                else
                {
                    try
                    {
                        _cancellationTokenSource ??= new System.Threading.CancellationTokenSource();

                        Result = await m_Cmd.ExecuteNonQueryAsync(_cancellationTokenSource.Token);

                        _cancellationTokenSource = null; // nadat de query is uitgevoerd, zetten we de CancellationTokenSource op null

                        Succes = true;
                    }
                    catch (SqlException sex)
                    {
                        Retry = false;
                        if (!NoErrorDump && !IsApplockTimeout(sex))
                            ErrorDump.DumpError(sex);

                        // Only a deadlock waits, 500 ms, before the next attempt. Timeouts and
                        // lost connections are retried at once.
                        if (sex.Message.ToLower().Contains("deadlock"))
                        {
                            Retry = true;
                            RetryCount--;

                            await Task.Delay(500);
                        }
                        else if (m_db != null && (sex.Number == -2 || sex.Message.ToLower().Contains("error: 19")))
                        {
                            Retry = true;
                            RetryCount--;
                        }
                        else if (m_db != null && (m_db.Conn == null || m_db.Conn.State != ConnectionState.Open))
                        {
                            Retry = true;
                            RetryCount--;
                        }

                        // Rethrows once no retry is allowed or the last attempt has been used.
                        if (Retry == false || RetryCount == 0)
                        {
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!NoErrorDump)
                            ErrorDump.DumpError(ex);
                        throw;
                    }
                }

            } // while

            return Result;
        }

        #endregion

        #region SqlCommand Properties
        /// <summary>
        /// Changing the text after construction skips the ? replacement until one of the methods
        /// that take args is called.
        /// </summary>
        public string CommandText
        {
            get { return m_Cmd.CommandText; }
            set { m_Cmd.CommandText = value; }
        }

        public int CommandTimeout
        {
            get { return m_Cmd.CommandTimeout; }
            set { m_Cmd.CommandTimeout = value; }
        }

        public CommandType CommandType
        {
            get { return m_Cmd.CommandType; }
            set { m_Cmd.CommandType = value; }
        }

        public SqlParameterCollection Parameters
        {
            get { return m_Cmd.Parameters; }
        }

        public SqlTransaction Transaction
        {
            get { return m_Cmd.Transaction; }
            set { m_Cmd.Transaction = value; }
        }

        public SqlConnection Connection
        {
            get { return m_Cmd.Connection; }
            set { m_Cmd.Connection = value; }
        }

        /// <summary>
        /// Gives direct access to the wrapped command, which is disposed together with this object.
        /// </summary>
        public SqlCommand Command
        {
            get { return m_Cmd; }
        }
        #endregion
    }

   
}
