// Part of the Microsoft SQL Server stand-in for running the library on Linux (see Program.cs).
// The SQLite side of one client connection: maps the few T-SQL forms that the library sends
// onto SQLite, runs every statement through Microsoft.Data.Sqlite, and turns the results,
// row counts, errors and transaction changes into TDS tokens.
//
// T-SQL mappings (outside string literals; comments are dropped):
//   N'text'                      -> 'text'
//   type(MAX)                    -> type(2147483647), read back as MAX
//   WITH(NOLOCK)                 -> dropped
//   ISNULL(a, b)                 -> IFNULL(a, b)
//   GETDATE()                    -> local time as text 'yyyy-MM-dd HH:mm:ss.fff'
//   CONVERT(datetime, x, style)  -> x as text 'yyyy-MM-dd HH:mm:ss.fff'
//   BEGIN/COMMIT/ROLLBACK TRAN   -> ... TRANSACTION
//   [Db].dbo.T, Db.dbo.T         -> [Db].T, the file Db.db ATTACHed under that name on first use
//                                   (main.T for the login's own database)
//   dbo.T, [dbo].T               -> T
//   in CREATE/ALTER TABLE        -> text columns get COLLATE NOCASE, as SQL Server's default
//                                   collation compares without regard to case
//   DB_ID(name)                  -> SQLite function: an int id, NULL when no such database file

using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace DORNEFEN.Stubs.SqlServer
{
    /// <summary>
    /// Runs one client session against one SQLite file. Translate rewrites each batch, first
    /// swapping string literals for numbered markers so that none of the regex rewrites can change
    /// them. The batch then runs as one SqliteCommand. Each result set is read in full before its
    /// metadata is written, so FitColumn can pick each column's type from the declared type, or
    /// else from the values. Whether a transaction is open is read from SQLite's autocommit flag,
    /// not kept here. Each new transaction gets a descriptor from a running counter, and the begin,
    /// commit and rollback environment changes carry it. WriteError maps SQLite errors to SQL
    /// Server error numbers and messages.
    /// </summary>
    public class SqlEngine : IDisposable
    {
        private const RegexOptions Ci = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        private readonly string m_Folder;
        private readonly string m_Database;
        private readonly SqliteConnection m_Conn;
        private readonly HashSet<string> m_Attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private long m_TransactionCounter;
        private byte[] m_Descriptor = new byte[8];

        public SqlEngine(string folder, string database)
        {
            m_Folder = folder;
            m_Database = database;
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = DatabaseFile(folder, database),
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            };
            m_Conn = new SqliteConnection(builder.ToString());
            m_Conn.Open();
            m_Conn.CreateFunction<string, int?>("DB_ID", DatabaseId);
            Run("PRAGMA journal_mode=WAL", null);
        }

        public void Dispose()
        {
            m_Conn.Dispose();
        }

        /// <summary>The file of a database in the folder, found without regard to case; null when there is none.</summary>
        public static string DatabaseFile(string folder, string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
            {
                return null;
            }
            return Directory.GetFiles(folder, "*.db")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        private int? DatabaseId(string name)
        {
            string file = DatabaseFile(m_Folder, name);
            if (file == null)
            {
                return null;
            }
            var files = Directory.GetFiles(m_Folder, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
            // An id comes from the file's place among the .db files in name order, plus five, so
            // the third file gives 7. Adding a file that sorts earlier shifts every id after it,
            // whereas SQL Server keeps a fixed database_id for each database.
            return files.IndexOf(file) + 5;
        }

        private bool InTransaction
        {
            get { return raw.sqlite3_get_autocommit(m_Conn.Handle) == 0; }
        }

        private void Run(string sql, string parameter)
        {
            using var cmd = m_Conn.CreateCommand();
            cmd.CommandText = sql;
            if (parameter != null)
            {
                cmd.Parameters.AddWithValue("$p", parameter);
            }
            cmd.ExecuteNonQuery();
        }

        #region transactions
        private void Begin(TdsWriter w)
        {
            // A begin inside an open transaction reuses that transaction and its descriptor, so
            // one commit or rollback then ends all of it. SQL Server instead counts nested begins
            // in @@TRANCOUNT and commits only at the outermost commit.
            if (!InTransaction)
            {
                Run("BEGIN", null);
                m_Descriptor = BitConverter.GetBytes(++m_TransactionCounter);
            }
            w.EnvChange(8, m_Descriptor, Array.Empty<byte>());
        }

        private void End(TdsWriter w, bool commit)
        {
            if (InTransaction)
            {
                Run(commit ? "COMMIT" : "ROLLBACK", null);
            }
            w.EnvChange((byte)(commit ? 9 : 10), Array.Empty<byte>(), m_Descriptor);
        }

        /// <summary>A transaction manager request: begin, commit or rollback (savepoints are not handled).</summary>
        public void TransactionRequest(TdsReader r, TdsWriter w)
        {
            try
            {
                int request = r.U16();
                switch (request)
                {
                    case 5:   // TM_BEGIN_XACT: isolation level, name
                        // The isolation level and the name are read and dropped here, whereas SQL
                        // Server applies the requested isolation level to the new transaction.
                        r.U8();
                        r.BVarChar();
                        Begin(w);
                        break;
                    case 7:   // TM_COMMIT_XACT: name, flags, [isolation level, name]
                    case 8:   // TM_ROLLBACK_XACT: name, flags, [isolation level, name]
                        r.BVarChar();
                        int flags = r.U8();
                        End(w, request == 7);
                        if ((flags & 1) != 0)
                        {
                            Begin(w);
                        }
                        break;
                    default:
                        w.Error(50000, 1, 16, "The stand-in does not handle transaction manager request " + request + ".");
                        w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
                        return;
                }
                w.Done(TdsWriter.DoneToken, 0, 0, 0);
            }
            catch (SqliteException e)
            {
                WriteError(w, e);
                w.Done(TdsWriter.DoneToken, TdsWriter.DoneError, 0, 0);
            }
        }

        /// <summary>The reset-connection flag: an open transaction is rolled back.</summary>
        public void Reset()
        {
            if (InTransaction)
            {
                Run("ROLLBACK", null);
            }
        }
        #endregion

        #region execution
        /// <summary>
        /// Runs a batch or the statement of sp_executesql (inProc) and writes its results, row
        /// counts and errors; a transaction begun or ended by the batch itself is reported too.
        /// </summary>
        public void Execute(string sql, List<KeyValuePair<string, object>> parameters, TdsWriter w, bool inProc)
        {
            byte doneToken = inProc ? TdsWriter.DoneInProcToken : TdsWriter.DoneToken;
            bool wasInTransaction = InTransaction;
            long before = raw.sqlite3_total_changes(m_Conn.Handle);
            bool counted = false;
            bool failed = false;
            try
            {
                string text = Translate(sql);
                using var cmd = m_Conn.CreateCommand();
                cmd.CommandText = text;
                foreach (var p in parameters ?? new List<KeyValuePair<string, object>>())
                {
                    cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                }
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        WriteResult(reader, w, doneToken);
                    }
                }
                while (reader.NextResult());
                counted = reader.RecordsAffected >= 0;
            }
            catch (SqliteException e)
            {
                failed = true;
                WriteError(w, e);
            }
            catch (Exception e) when (e is not IOException)
            {
                failed = true;
                bool undeclared = e.Message.StartsWith("Must add values");
                w.Error(undeclared ? 137 : 50000, 1, (byte)(undeclared ? 15 : 16), e.Message);
            }

            if (InTransaction != wasInTransaction)
            {
                if (InTransaction)
                {
                    m_Descriptor = BitConverter.GetBytes(++m_TransactionCounter);
                    w.EnvChange(8, m_Descriptor, Array.Empty<byte>());
                }
                else
                {
                    bool rollback = Regex.IsMatch(sql, @"\bROLLBACK\b", Ci);
                    w.EnvChange((byte)(rollback ? 10 : 9), Array.Empty<byte>(), m_Descriptor);
                }
            }

            long changes = raw.sqlite3_total_changes(m_Conn.Handle) - before;
            ushort status = (ushort)(failed ? TdsWriter.DoneError : 0);
            if (inProc)
            {
                if (counted)
                {
                    w.Done(TdsWriter.DoneInProcToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0, changes);
                }
                if (!failed)
                {
                    w.ReturnStatus(0);
                }
                w.Done(TdsWriter.DoneProcToken, status, 0, 0);
            }
            else
            {
                w.Done(TdsWriter.DoneToken, (ushort)(status | (counted ? TdsWriter.DoneCount : 0)), 0, counted ? changes : 0);
            }
        }

        /// <summary>One result set: the column types come from the declared types, else from the values.</summary>
        private void WriteResult(SqliteDataReader reader, TdsWriter w, byte doneToken)
        {
            int count = reader.FieldCount;
            DataTable schema = reader.GetSchemaTable();
            var columns = new List<Column>();
            for (int i = 0; i < count; i++)
            {
                DataRow info = schema.Rows[i];
                string table = info["BaseTableName"] as string;
                Column col = null;
                if (!string.IsNullOrEmpty(table))
                {
                    string declared = DeclaredType(info["BaseCatalogName"] as string, table, info["BaseColumnName"] as string);
                    col = FromDeclared(declared ?? reader.GetDataTypeName(i));
                }
                col ??= new Column { Kind = (ColumnKind)(-1) };
                col.Name = reader.GetName(i);
                columns.Add(col);
            }

            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                rows.Add(values);
            }

            for (int i = 0; i < count; i++)
            {
                FitColumn(columns[i], rows, i);
            }
            w.ColMetadata(columns);
            foreach (object[] row in rows)
            {
                w.Row(columns, row);
            }
            w.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, 0xC1, rows.Count);
        }

        private string DeclaredType(string schema, string table, string column)
        {
            using var cmd = m_Conn.CreateCommand();
            cmd.CommandText = "SELECT type FROM pragma_table_info($t, $s) WHERE name = $c COLLATE NOCASE";
            cmd.Parameters.AddWithValue("$t", table);
            cmd.Parameters.AddWithValue("$s", string.IsNullOrEmpty(schema) ? "main" : schema);
            cmd.Parameters.AddWithValue("$c", column ?? "");
            return cmd.ExecuteScalar() as string;
        }

        private static readonly Dictionary<string, ColumnKind> s_Kinds = new Dictionary<string, ColumnKind>(StringComparer.OrdinalIgnoreCase)
        {
            ["INT"] = ColumnKind.Int, ["INTEGER"] = ColumnKind.Int, ["BIGINT"] = ColumnKind.BigInt,
            ["SMALLINT"] = ColumnKind.SmallInt, ["TINYINT"] = ColumnKind.TinyInt, ["BIT"] = ColumnKind.Bit,
            ["FLOAT"] = ColumnKind.Float, ["REAL"] = ColumnKind.Float, ["DOUBLE"] = ColumnKind.Float,
            ["DECIMAL"] = ColumnKind.Decimal, ["NUMERIC"] = ColumnKind.Decimal, ["MONEY"] = ColumnKind.Decimal,
            ["UNIQUEIDENTIFIER"] = ColumnKind.Guid, ["DATE"] = ColumnKind.DateTime, ["DATETIME"] = ColumnKind.DateTime,
            ["DATETIME2"] = ColumnKind.DateTime, ["SMALLDATETIME"] = ColumnKind.DateTime,
            ["NVARCHAR"] = ColumnKind.NVarChar, ["VARCHAR"] = ColumnKind.NVarChar, ["NCHAR"] = ColumnKind.NVarChar,
            ["CHAR"] = ColumnKind.NVarChar, ["TEXT"] = ColumnKind.NVarChar, ["NTEXT"] = ColumnKind.NVarChar,
            ["VARBINARY"] = ColumnKind.VarBinary, ["BINARY"] = ColumnKind.VarBinary, ["IMAGE"] = ColumnKind.VarBinary,
            ["BLOB"] = ColumnKind.VarBinary
        };

        /// <summary>The SQL Server type of a declared column type, as 'DECIMAL(18,4)'; null when unknown (then the values decide).</summary>
        private static Column FromDeclared(string declared)
        {
            Match m = Regex.Match(declared ?? "", @"^\s*([A-Za-z0-9_]+)[^(]*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
            if (!s_Kinds.TryGetValue(m.Groups[1].Value, out ColumnKind kind))
            {
                return null;
            }
            int length = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : -1;
            var col = new Column { Kind = kind, Length = length > (kind == ColumnKind.NVarChar ? 4000 : 8000) ? -1 : length };
            if (kind == ColumnKind.Decimal)
            {
                bool money = m.Groups[1].Value.Equals("MONEY", StringComparison.OrdinalIgnoreCase);
                // A MONEY column is sent as decimal(19,4), whereas SQL Server sends its own money
                // type.
                col.Precision = (byte)(money ? 19 : length < 0 ? 18 : Math.Clamp(length, 1, 38));
                col.Scale = (byte)(money ? 4 : m.Groups[3].Success ? Math.Clamp(int.Parse(m.Groups[3].Value), 0, col.Precision) : 0);
            }
            return col;
        }

        /// <summary>
        /// Converts a column's values to its type. A declared type that the values do not fit
        /// gives way to the type the values have, as for an expression column: integers that
        /// fit in 32 bits are int (as COUNT on SQL Server), larger ones bigint, reals float,
        /// text in the stand-in's date form datetime, other text nvarchar, blobs varbinary,
        /// and a column of only NULLs int.
        /// </summary>
        private static void FitColumn(Column col, List<object[]> rows, int i)
        {
            if ((int)col.Kind >= 0)
            {
                try
                {
                    bool wide = false;
                    var converted = rows.Select(r => Convert(r[i], col, ref wide)).ToList();
                    if (wide && col.Kind == ColumnKind.Int)
                    {
                        col.Kind = ColumnKind.BigInt;
                    }
                    else if (wide)
                    {
                        throw new OverflowException();
                    }
                    for (int r = 0; r < rows.Count; r++)
                    {
                        rows[r][i] = converted[r];
                    }
                    FitLength(col, rows, i);
                    return;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException)
                {
                }
            }

            var present = rows.Select(r => r[i]).Where(v => v != null).ToList();
            if (present.Count > 0 && present.All(v => v is string t && Regex.IsMatch(t, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d{1,7})?$")))
            {
                col.Kind = ColumnKind.DateTime;
            }
            else if (present.Any(v => v is string))
            {
                col.Kind = ColumnKind.NVarChar;
                col.Length = 4000;
            }
            else if (present.Any(v => v is byte[]))
            {
                col.Kind = ColumnKind.VarBinary;
                col.Length = 8000;
            }
            else if (present.Any(v => v is double))
            {
                col.Kind = ColumnKind.Float;
            }
            else if (present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue))
            {
                col.Kind = ColumnKind.Int;
            }
            else
            {
                col.Kind = ColumnKind.BigInt;
            }
            bool unused = false;
            for (int r = 0; r < rows.Count; r++)
            {
                rows[r][i] = Convert(rows[r][i], col, ref unused);
            }
            FitLength(col, rows, i);
        }

        /// <summary>A value longer than the declared length makes the column MAX.</summary>
        private static void FitLength(Column col, List<object[]> rows, int i)
        {
            if (col.Kind == ColumnKind.NVarChar && col.Length >= 0 && rows.Any(r => r[i] is string s && s.Length > col.Length))
            {
                col.Length = -1;
            }
            if (col.Kind == ColumnKind.VarBinary && col.Length >= 0 && rows.Any(r => r[i] is byte[] b && b.Length > col.Length))
            {
                col.Length = -1;
            }
        }

        private static object Convert(object value, Column col, ref bool wide)
        {
            if (value == null)
            {
                return null;
            }
            CultureInfo ci = CultureInfo.InvariantCulture;
            switch (col.Kind)
            {
                case ColumnKind.Int:
                case ColumnKind.SmallInt:
                case ColumnKind.TinyInt:
                case ColumnKind.BigInt:
                    long l = value is long x ? x : value is double d ? checked((long)d) : value is string s ? long.Parse(s, ci) : throw new InvalidCastException();
                    if (value is double dd && dd != Math.Floor(dd))
                    {
                        throw new FormatException();
                    }
                    long min = col.Kind == ColumnKind.Int ? int.MinValue : col.Kind == ColumnKind.SmallInt ? short.MinValue : col.Kind == ColumnKind.TinyInt ? 0 : long.MinValue;
                    long max = col.Kind == ColumnKind.Int ? int.MaxValue : col.Kind == ColumnKind.SmallInt ? short.MaxValue : col.Kind == ColumnKind.TinyInt ? 255 : long.MaxValue;
                    wide |= l < min || l > max;
                    return l;
                case ColumnKind.Bit:
                    if (value is string b)
                    {
                        return b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                    return System.Convert.ToDouble(value, ci) != 0;
                case ColumnKind.Decimal:
                    decimal m = value is string ds ? decimal.Parse(ds, NumberStyles.Float, ci) : System.Convert.ToDecimal(value, ci);
                    return Math.Round(m, Math.Min((int)col.Scale, 28), MidpointRounding.AwayFromZero);
                case ColumnKind.Float:
                    return value is string fs ? double.Parse(fs, ci) : System.Convert.ToDouble(value, ci);
                case ColumnKind.Guid:
                    return value is byte[] g ? new Guid(g) : Guid.Parse((string)value);
                case ColumnKind.DateTime:
                    return DateTime.Parse((string)value, ci, DateTimeStyles.AllowWhiteSpaces);
                case ColumnKind.NVarChar:
                    return value is byte[] nb ? Encoding.UTF8.GetString(nb) : value is double nd ? nd.ToString("R", ci) : System.Convert.ToString(value, ci);
                case ColumnKind.VarBinary:
                    return value is string vs ? Encoding.Unicode.GetBytes(vs) : (byte[])value;
            }
            return value;
        }
        #endregion

        #region T-SQL to SQLite
        /// <summary>Maps the T-SQL forms listed at the top of this file; string literals stay as they are.</summary>
        public string Translate(string sql)
        {
            var literals = new List<string>();
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char ch = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                if (ch == '\'')
                {
                    int j = i + 1;
                    while (j < sql.Length && (sql[j] != '\'' || (j + 1 < sql.Length && sql[j + 1] == '\'')))
                    {
                        j += sql[j] == '\'' ? 2 : 1;
                    }
                    int n = sb.Length;
                    if (n > 0 && (sb[n - 1] == 'N' || sb[n - 1] == 'n') && (n == 1 || !(char.IsLetterOrDigit(sb[n - 2]) || sb[n - 2] == '_')))
                    {
                        sb.Length--;
                    }
                    literals.Add(sql.Substring(i, Math.Min(j, sql.Length - 1) - i + 1));
                    sb.Append('\u0001').Append(literals.Count - 1).Append('\u0001');
                    i = j;
                }
                else if (ch == '-' && next == '-')
                {
                    while (i + 1 < sql.Length && sql[i + 1] != '\n')
                    {
                        i++;
                    }
                }
                else if (ch == '/' && next == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 1;
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(ch);
                }
            }

            string text = sb.ToString();
            text = Regex.Replace(text, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", Ci);
            text = Regex.Replace(text, @"\bISNULL\s*\(", "IFNULL(", Ci);
            text = Regex.Replace(text, @"\(\s*MAX\s*\)", "(2147483647)", Ci);
            text = Regex.Replace(text, @"\bGETDATE\s*\(\s*\)", "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))", Ci);
            // The style number is dropped, so x must already be a date text that strftime can
            // read, such as 'yyyy-MM-dd HH:mm:ss', or SQLite gives NULL. SQL Server instead reads
            // x according to that style.
            text = Regex.Replace(text, @"\bCONVERT\s*\(\s*datetime\s*,\s*([^,()]+?)\s*(?:,\s*\d+\s*)?\)", "strftime('%Y-%m-%d %H:%M:%f',$1)", Ci);
            if (Regex.IsMatch(text, @"\b(CREATE|ALTER)\s+TABLE\b", Ci))
            {
                // Text columns compare without regard to case, as in SQL Server's default collation.
                text = Regex.Replace(text, @"(?<=[\w\]""]\s+)(N?VARCHAR|N?CHAR|N?TEXT|SYSNAME)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", Ci);
            }
            text = Regex.Replace(text, @"\b(BEGIN|COMMIT|ROLLBACK)\s+TRAN\b", "$1 TRANSACTION", Ci);
            text = Regex.Replace(text, @"(\[[^\]\[]+\]|\b[A-Za-z_][A-Za-z0-9_]*)\s*\.\s*(?:\[dbo\]|dbo)\s*\.", m => SchemaFor(m.Groups[1].Value) + ".", Ci);
            text = Regex.Replace(text, @"(?:\[dbo\]|\bdbo)\s*\.", "", Ci);
            return Regex.Replace(text, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>The SQLite schema of a database named in a statement; other databases are attached on first use.</summary>
        private string SchemaFor(string name)
        {
            name = name.Trim('[', ']');
            if (name.Equals(m_Database, StringComparison.OrdinalIgnoreCase))
            {
                return "main";
            }
            string file = DatabaseFile(m_Folder, name);
            if (file != null && !m_Attached.Contains(name))
            {
                Run("ATTACH DATABASE $p AS \"" + name + "\"", file);
                m_Attached.Add(name);
                if (!InTransaction)
                {
                    Run("PRAGMA \"" + name + "\".journal_mode=WAL", null);
                }
            }
            return "[" + name + "]";
        }
        #endregion

        /// <summary>An SQLite error as the SQL Server error that the client code looks for.</summary>
        private static void WriteError(TdsWriter w, SqliteException e)
        {
            Match m = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
            string message = m.Success ? m.Groups[1].Value : e.Message;
            string rest = message.Contains(": ") ? message.Substring(message.IndexOf(": ", StringComparison.Ordinal) + 2) : message;
            if (message.StartsWith("no such table") || message.StartsWith("unknown database"))
            {
                w.Error(208, 1, 16, "Invalid object name '" + (message.StartsWith("unknown") ? message.Substring(17) : rest) + "'.");
            }
            else if (message.StartsWith("no such column"))
            {
                w.Error(207, 1, 16, "Invalid column name '" + rest + "'.");
            }
            else if (message.StartsWith("UNIQUE constraint failed"))
            {
                // Every unique failure becomes error 2627, including one raised by a unique index,
                // for which SQL Server gives 2601.
                w.Error(2627, 1, 14, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key (" + rest + ").");
            }
            else if (message.StartsWith("NOT NULL constraint failed"))
            {
                w.Error(515, 2, 16, "Cannot insert the value NULL into column '" + rest + "'; column does not allow nulls.");
            }
            else if (message.Contains("already exists"))
            {
                w.Error(2714, 6, 16, "There is already an object named " + message + ".");
            }
            else if (message.StartsWith("no such function"))
            {
                w.Error(195, 10, 15, "'" + rest + "' is not a recognized built-in function name.");
            }
            else if (message.Contains("syntax error"))
            {
                w.Error(102, 1, 15, "Incorrect syntax: " + message + ".");
            }
            else
            {
                w.Error(50000, 1, 16, message);
            }
        }
    }
}
