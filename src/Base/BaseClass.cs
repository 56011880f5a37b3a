/*
 * Provides a base that runs SQL through SqlDB and records the timing and memory of its own methods
 * in a log. Each instance keeps a copy of a SqlAdmin. Every query helper gets a fresh SqlDB from
 * NewDb, makes one call and disposes it. NewDb reads SqlAdmin's ReturnLastDBInNewDB, SqlConnection
 * and SqlTransaction to decide whether to hand over, store or close a connection. FunctieStart and
 * FunctieEind are paired by a key built from the caller's file, member and extra text, kept in a
 * dictionary taken from sGlobals; FunctieEind either logs at once or keeps totals that
 * FunctieLogEind reports as averages.
 */
using Microsoft.Extensions.Logging;
using DORNEFEN.Core;
using DORNEFEN.Core.Extensions;
using DORNEFEN.Data;
using DORNEFEN.Extensions;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace DORNEFEN.Base
{

    public class BaseClass
    {
        /// <summary>
        /// The constructor replaces this with a logger named after the runtime type's full name, so
        /// log lines from subclasses carry the subclass name.
        /// </summary>
        public Microsoft.Extensions.Logging.ILogger _logger = DORNEFEN.Core.sGlobals.LoggerFactory.CreateLogger("default");
        private SqlAdmin m_SqlAdmin;
        /// <summary>
        /// The constructor replaces this with sGlobals.FunctieLogs, so a timing started in one
        /// instance can be ended or reported by another instance that holds the same dictionary.
        /// </summary>
        private ConcurrentDictionary<string, DORNEFEN.Core.sGlobals.FunctieLog> _functieLogs = [];

        /// <summary>
        /// Both flags stay false in this class. _logStart gates the start trace in FunctieStart,
        /// and _logAverage forces averaging in FunctieEind.
        /// </summary>
        private bool _logStart = false;
        private bool _logAverage = false;

        public BaseClass(SqlAdmin SqlAdmin)
        {
            // NewDb writes SqlConnection on the stored object, and here that object is the result
            // of Copy rather than the argument itself. The SqlAdmin setter instead stores the
            // given object as is.
            m_SqlAdmin = SqlAdmin.Copy();
            _logger = DORNEFEN.Core.sGlobals.LoggerFactory.CreateLogger(GetType().FullName);
            _functieLogs = sGlobals.FunctieLogs;
        }

        /// <summary>
        /// With ReturnLastDBInNewDB set, the first call stores its connection in SqlAdmin. Later
        /// calls reuse a stored connection while a transaction is open; otherwise they let it go
        /// and open their own.
        /// </summary>
        public SqlDB NewDb(bool RefreshAdmin = false, bool OpenConnectie = true, bool throwErrors = false)
        {
            // refresh sqladmin from the global settings
            if (RefreshAdmin)
                m_SqlAdmin = sGlobals.gm_SqlAdmin.Copy();

            // create new Sqldb
            SqlDB myReturn = new SqlDB(m_SqlAdmin, SqlAdmin.SqlTransaction != null ? SqlAdmin.SqlConnection : null, throwErrors);

            // open connection
            if (OpenConnectie)
                myReturn.OpenConnectie(true);

            // save first new dd so that following new dbs will use the sqlconnection for the following calls if no sqlconnection
            // available, so the followin calls doesn't connect to db for every call
            if (SqlAdmin.ReturnLastDBInNewDB && SqlAdmin.SqlConnection == null)
                SqlAdmin.SqlConnection = myReturn.Conn;

            // if sqlconnection is not null return, so the calling function will use sqlconnection from m_SqlAdmin for the new calls
            else if (SqlAdmin.SqlConnection != null)
            {
                // if sqltransaction not null, then user is processing inside a transaction, return it
                if (SqlAdmin.SqlTransaction != null)
                    return myReturn;

                // else the user is not inside a transaction so reset sqlconnection to make the next calls fetch a new connection from the pool
                else
                {
                    // dispose const connection
                    if (SqlAdmin.SqlConnection != null)
                    {
                        // Close is called only on a connection that is not already closed. Any
                        // exception from Close is swallowed, so the reference below is still
                        // cleared.
                        if (SqlAdmin.SqlConnection.State != ConnectionState.Closed)
                        {
                            try 
                            {
                                SqlAdmin.SqlConnection.Close();
                            }
                            catch
                            {

                            }

                        }

                        SqlAdmin.SqlConnection = null;        
                    }
                    

                }
            }

            // Trace with ReturnLastDBInNewDB set and no transaction: call one stores its
            // connection; call two finds it, closes and clears it, and keeps its own connection
            // unstored; call three stores again. While a transaction is open, each call is
            // constructed with the stored connection and nothing is cleared.
            return myReturn;
        }

        /// <summary>
        /// Like every query helper below, this uses NewDb's defaults (no refresh, open connection,
        /// throwErrors false) and disposes the SqlDB before returning, so each call spans exactly
        /// one SqlDB lifetime.
        /// </summary>
        public T ExecuteScalar<T>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteScalar<T>(sSQL, args);
            }
        }

        public SqlTable ExecuteTable(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteTable(sSQL, args);
            }
        }
        
        public IEnumerable<T> ExecuteTable<T>(string sSQL, params object[] args) where T : class, new()
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteTable<T>(sSQL, args);
            }
        }

        public List<T> ExecuteQuery_List<T>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteQuery_List<T>(sSQL, args);
            }
        }

        public List<Tuple<T1, T2>> ExecuteQuery_List<T1, T2>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteQuery_List<T1, T2>(sSQL, args);
            }
        }

        public List<Tuple<T1, T2, T3>> ExecuteQuery_List<T1, T2, T3>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteQuery_List<T1, T2, T3>(sSQL, args);
            }
        }

        public Tuple<T1, T2> ExecuteScalar<T1, T2>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteScalar<T1, T2>(sSQL, args);
            }
        }

        public Tuple<T1, T2, T3> ExecuteScalar<T1, T2, T3>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteScalar<T1, T2, T3>(sSQL, args);
            }
        }

        public Tuple<T1, T2, T3, T4> ExecuteScalar<T1, T2, T3, T4>(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteScalar<T1, T2, T3, T4>(sSQL, args);
            }
        }

        public int ExecuteNonQueryP(string sSQL, params object[] args)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.ExecuteNonQueryP(sSQL, args);
            }
        }

        /// <summary>
        /// The default bedrijfscode is the constant sGlobals.HoofdBedrijfscode, and
        /// SchrijfParameter below uses the same default.
        /// </summary>
        public string LeesParameter(string instelling, string bedrijfscode = sGlobals.HoofdBedrijfscode)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                return DB.LeesParameter(instelling, bedrijfscode);
            }
        }

        public void SchrijfParameter(string instelling, string waarde, string bedrijfscode = sGlobals.HoofdBedrijfscode)
        {
            using (DORNEFEN.Data.SqlDB DB = NewDb())
            {
                DB.SchrijfParameter(instelling, waarde, bedrijfscode);
            }
        }

        /// <summary>
        /// Returns the stored object itself, not a copy. NewDb reads and writes SqlConnection
        /// through this property, so assigning an object that other instances also hold makes them
        /// share connection state.
        /// </summary>
        public SqlAdmin SqlAdmin
        {
            get { return m_SqlAdmin; }
            set { m_SqlAdmin = value; }
        }

        /// <summary>
        /// Returns the current process's private bytes in units of 1,000,000 bytes, floored, as
        /// text of at least four digits followed by M.
        /// </summary>
        private string GetMem()
        {
            double fMem = 0;
            using (var proc = System.Diagnostics.Process.GetCurrentProcess()) 
                fMem = proc.PrivateMemorySize64 / 1000000d;

            // Example: 123,456,789 bytes gives 123.456789, which floors to 123 and prints as
            // 0123M. Values of 10000 or more print all their digits.
            int iMem = Math.Floor(fMem).NaarInt();

            return iMem.ToString("0000") + "M";
        }

        /// <summary>
        /// The key is the caller's file name without folder and extension, a dot, and the member,
        /// plus a space and extra when extra is given. For Orders.cs, member Save and extra
        /// "batch", the key is "Orders.Save batch". If file or member is empty, extra alone is the
        /// key.
        /// </summary>
        public void FunctieStart(string extra = "",[CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            string functieNaam = "";

            if (!string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(member))
            {
                functieNaam = Path.GetFileNameWithoutExtension(file) + "." + member;

                if (!string.IsNullOrEmpty(extra))
                    functieNaam = functieNaam + " " + extra;
            }
            else
                functieNaam = extra;

            // A key that is already present only gets a new StartTijd and keeps its Mem,
            // DuurTotaal and Count. This is how averaged entries accumulate over repeated calls.
            if (_functieLogs.TryGetValue(functieNaam, out var f))
                f.StartTijd = DateTime.Now;
            else
            {
                _functieLogs.TryAdd(functieNaam, new DORNEFEN.Core.sGlobals.FunctieLog(functieNaam) { Mem = GetMem() });

                if (_logStart)
                    _logger.LogTrace($"{functieNaam} Start {GetMem()}");
            }
        }

        /// <summary>
        /// This must be called from the same file and member, with the same extra, as FunctieStart,
        /// because it rebuilds the key the same way. An unknown key does nothing.
        /// </summary>
        public void FunctieEind(string extra = "", bool average = false, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            string functieNaam = "";

            if (!string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(member))
            {
                functieNaam = Path.GetFileNameWithoutExtension(file) + "." + member;

                if (!string.IsNullOrEmpty(extra))
                    functieNaam = functieNaam + " " + extra;
            }
            else
                functieNaam = extra;

            if (_functieLogs.TryRemove(functieNaam, out var f))
            {
                // The time elapsed since StartTijd is added to the running total and counted as
                // one run.
                var duur = DateTime.Now - f.StartTijd;

                f.DuurTotaal += duur;
                f.Count++;

                // Without averaging, the entry stays removed and its total is logged once. The
                // format prints only the Minutes, Seconds and Milliseconds parts, so 1 h 2 min
                // 3.004 s appears as 02:03:004. With averaging, the entry is put back for
                // FunctieLogEind.
                if (!_logAverage && !average)
                    _logger.LogTrace($"{f.Mem} {GetMem()} Start: {f.StartTijd.Hour.ToString("00")}:{f.StartTijd.Minute.ToString("00")}:{f.StartTijd.Second.ToString("00")}:{f.StartTijd.Millisecond.ToString("000")}, Duur: {f.DuurTotaal.Minutes.ToString("00")}:{f.DuurTotaal.Seconds.ToString("00")}:{f.DuurTotaal.Milliseconds.ToString("000")}, {f.Naam}");
                else
                    _functieLogs.TryAdd(functieNaam, f);
            }
        }

        /// <summary>
        /// Logs the caller member, the percentage and the current memory, without touching any
        /// timing entry.
        /// </summary>
        public void FunctieVoortgang(int percentage, [CallerMemberName] string member = "")
        {
            _logger.LogTrace($"{member} {percentage}% {GetMem()}");
        }

        /// <summary>
        /// Reports and removes every entry that has at least one finished run, ordered by
        /// StartTijd, which is the start of its latest run.
        /// </summary>
        public void FunctieLogEind()
        {
            // OrderBy buffers all matching entries before the first key reaches ForEach, so the
            // removals inside the loop do not disturb the enumeration.
            _functieLogs.Where(f => f.Value.Count > 0).OrderBy(f => f.Value.StartTijd).Select(f => f.Key).ForEach(l =>
            {
                if (_functieLogs.TryRemove(l, out var f))
                {
                    var average = new TimeSpan();
                    // The average is total ticks divided by count: 900 ms over 3 runs gives 300
                    // ms. The check guards this division against a zero count.
                    if (f.Count > 0)
                        average = new TimeSpan(f.DuurTotaal.Ticks / f.Count);

                    _logger.LogTrace($"{f.Mem} {GetMem()} Count: {f.Count.ToString("0000")} Start: {f.StartTijd.Hour.ToString("00")}:{f.StartTijd.Minute.ToString("00")}:{f.StartTijd.Second.ToString("00")}:{f.StartTijd.Millisecond.ToString("000")}, Duur average: {average.Minutes.ToString("00")}:{average.Seconds.ToString("00")}:{average.Milliseconds.ToString("000")}, Totaal: {f.DuurTotaal.Minutes.ToString("00")}:{f.DuurTotaal.Seconds.ToString("00")}:{f.DuurTotaal.Milliseconds.ToString("000")}, {f.Naam}");

                }
            });
        }
    }

    /// <summary>
    /// Without an argument, this starts from the global sGlobals.gm_SqlAdmin, which the base
    /// constructor then copies.
    /// </summary>
    public class BaseClassMain : BaseClass
    {
        public BaseClassMain() : base(DORNEFEN.Core.sGlobals.gm_SqlAdmin) { }
        public BaseClassMain(SqlAdmin SqlAdmin) : base(SqlAdmin) { }
    }

    /// <summary>
    /// This class has no parameterless constructor, so every instance must be given a SqlAdmin.
    /// </summary>
    public class BaseClassChild : BaseClass
    {
        public BaseClassChild(SqlAdmin SqlAdmin) : base(SqlAdmin){ }
    }
}
