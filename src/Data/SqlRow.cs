/*
 * Wraps one DataRow and reads its cells either by ordinal or by column name. Most typed getters
 * come in three forms. The plain form unboxes the cell. The Nullable form turns DBNull into null.
 * The Default form turns DBNull into the given default. When caseSensitive is false, a name is
 * resolved through GetColumnIndex, which scans the columns in lower case and returns an ordinal or
 * -1. The generic GetValue<T> converts the value instead of unboxing it and swallows every
 * exception. The named decimal getters also convert, through Convert.ToDecimal. The wrapped row is
 * the only state.
 */
using System.Data;
using System;

namespace DORNEFEN.Data
{
    /// <summary>
    /// Step Into passes over these members in the debugger rather than entering them.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class SqlRow
    {
        /// <summary>
        /// This is the wrapped row. Getters read it and SetValue writes to it, so the owning
        /// DataTable and the Row property see the same data.
        /// </summary>
        private DataRow m_Row;

        /// <summary>
        /// The row is stored without a check, so a null row fails on its first access.
        /// </summary>
        public SqlRow(DataRow Row)
        {
            m_Row = Row;
        }

        /// <summary>
        /// An ordinal outside the column range makes the DataRow indexer throw
        /// IndexOutOfRangeException.
        /// </summary>
        public bool IsDBNull(int Index)
        {
            return (m_Row[Index] == DBNull.Value);
        }

        /// <summary>
        /// An unknown name fails in two different ways. On the named path the DataRow indexer
        /// throws ArgumentException. On the case-insensitive path GetColumnIndex returns -1, and
        /// indexing with -1 throws IndexOutOfRangeException.
        /// </summary>
        public bool IsDBNull(string Kolom, bool caseSensitive = true)
        {
            try
            {
                if (caseSensitive == false)
                    return this.IsDBNull(GetColumnIndex(Kolom));
                else
                    return (m_Row[Kolom] == DBNull.Value);
            }
            catch (Exception)
            { throw; }
        }
        /// <summary>
        /// The value is handed to the DataRow unchanged, so the column's DataType decides whether
        /// it is accepted. An unknown name with caseSensitive false becomes index -1 and throws.
        /// </summary>
        public void SetValue<T>(string kolom, T value, bool caseSensitive = true)
        {
            try
            {
                if (caseSensitive == false)
                    m_Row[GetColumnIndex(kolom)] = value;
                else
                    m_Row[kolom] = value;
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Returns the raw cell, including DBNull.Value.
        /// </summary>
        public object GetValue(int Index)
        {
            return m_Row[Index];
        }

        public object GetValue(string Kolom, bool caseSensitive = true)
        {
            try
            {
                if (caseSensitive == false)
                    return GetValue(GetColumnIndex(Kolom));
                else
                    return m_Row[Kolom];
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Default replaces only DBNull. Any other value comes back boxed, as stored.
        /// </summary>
        public object GetValue(int Index, object Default)
        {
            return (this.IsDBNull(Index) ? Default : m_Row[Index]);
        }

        public object GetValue(string Kolom, object Default, bool caseSensitive = true)
        {
            try
            {
                if (caseSensitive == false)
                {
                    int index = GetColumnIndex(Kolom);
                    return (this.IsDBNull(index)) ? Default : m_Row[index];
                }
                else
                    return (this.IsDBNull(Kolom) ? Default : m_Row[Kolom]);
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Unlike the typed getters, this method converts rather than unboxes, and it never throws.
        /// An unknown column, a failed conversion such as "abc" to int, or a type without a
        /// matching constructor all end in the catch, which returns default(T).
        /// </summary>
        public T GetValue<T>(string Kolom, bool caseSensitive = true)
        {
            T result = default(T);
            try
            {
                object fieldValue;
                Type type = typeof(T);
                if (caseSensitive == false)
                {
                    fieldValue = m_Row[GetColumnIndex(Kolom)];
                }
                else
                {
                    fieldValue = m_Row[Kolom];
                }

                // When T is not string, DBNull (whose ToString is empty), null and blank text such
                // as "  " all give default(T), so 0 for int and null for int?. A string T skips
                // this check.
                if (type != typeof(string) && string.IsNullOrEmpty(fieldValue?.ToString()?.Trim())) return default(T);
                // A value that already is a T, such as a byte[], is returned as is. Other reference
                // types and Nullable<X> are built with Activator.CreateInstance(type,
                // fieldValue), so they need a constructor taking the raw value. For int? that is
                // Nullable<int>(int). Plain value types and string go through Convert.ChangeType,
                // so "42" in a varchar column becomes 42 for int.
                return fieldValue is T value ? value : type != typeof(string) && (type.IsValueType == false || Nullable.GetUnderlyingType(type) != null) ? (T)Activator.CreateInstance(type, fieldValue) : (T)Convert.ChangeType(fieldValue, typeof(T));
            }
            catch (Exception) { }
            return result;
        }
        /// <summary>
        /// Works the same as the named overload, but an out-of-range ordinal also lands in the
        /// catch and yields default(T) instead of throwing.
        /// </summary>
        public T GetValue<T>(int Index)
        {
            T result = default(T);
            try
            {
                object fieldValue = m_Row[Index];
                Type type = typeof(T);

                if (type != typeof(string) && string.IsNullOrEmpty(fieldValue?.ToString()?.Trim())) return default(T);
                return fieldValue is T value ? value : type != typeof(string) && (type.IsValueType == false || Nullable.GetUnderlyingType(type) != null) ? (T)Activator.CreateInstance(type, fieldValue) : (T)Convert.ChangeType(fieldValue, typeof(T));
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// The case-sensitive branch asks Columns.IndexOf. The other branch repeats
        /// GetColumnIndex's lower-case scan but returns only whether a match exists.
        /// </summary>
        public bool BestaatKolom(string Kolom, bool caseSensitive = true)
        {
            if (caseSensitive == true)
                return !(m_Row.Table.Columns.IndexOf(Kolom) == -1);
            else
            {
                foreach (DataColumn col in m_Row.Table.Columns)
                {
                    if (col.ColumnName.ToLower() == Kolom.ToLower())
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// ItemArray holds the cells in ordinal order, with DBNull kept as DBNull.Value.
        /// </summary>
        public object[] ToArray()
        {
            return m_Row.ItemArray;
        }

        /// <summary>
        /// Returns the ordinal of the first column, in collection order, whose lower-cased name
        /// equals the lower-cased argument, or -1 when none does. Callers pass -1 straight to the
        /// DataRow indexer. ToLower uses the current culture.
        /// </summary>
        private int GetColumnIndex(String column)
        {
            foreach (DataColumn col in m_Row.Table.Columns)
            {
                if (col.ColumnName.ToLower() == column.ToLower())
                    return col.Ordinal;
            }
            return -1;
        }

        /// <summary>
        /// The cast accepts only string cells, so an int column throws InvalidCastException. DBNull
        /// gives null.
        /// </summary>
        public string GetString(int Index)
        {
            return (this.IsDBNull(Index) ? null : ((string)(m_Row[Index])));
        }

        public string GetString(string Kolom, bool caseSensitive = true)
        {
            try
            {
                if (caseSensitive == false)
                {
                    int index = GetColumnIndex(Kolom);
                    return (this.IsDBNull(index) ? null : ((string)(m_Row[index])));
                }
                else
                    return (this.IsDBNull(Kolom) ? null : ((string)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public string GetString(int Index, string Default)
        {
            return (this.IsDBNull(Index) ? Default : ((string)(m_Row[Index])));
        }

        public string GetString(string Kolom, string Default, bool caseSensitive = true)
        {
            try
            {
                // Delegates to GetString(Kolom, false) and replaces its null with Default. That
                // null arises only from DBNull, so the result matches the case-sensitive branch.
                if (caseSensitive == false)
                    return GetString(Kolom, caseSensitive) ?? Default;
                else
                    return (this.IsDBNull(Kolom) ? Default : ((string)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Unboxing needs a cell boxed as exactly Int16. An Int32 cell holding 5 throws
        /// InvalidCastException, and so does DBNull.
        /// </summary>
        public Int16 GetInt16(int Index)
        {
            return ((Int16)(m_Row[Index]));
        }

        public Int16 GetInt16(string Kolom)
        {
            try
            {
                return ((Int16)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public Int16? GetInt16Nullable(int Index)
        {
            return (this.IsDBNull(Index) ? (Int16?)null : ((Int16)(m_Row[Index])));
        }

        public Int16? GetInt16Nullable(string Kolom)
        {
            try
            {
                // The named Nullable and Default getters pass true here, so they always look the
                // column up by its exact name path.
                return (this.IsDBNull(Kolom, true) ? (Int16?)null : ((Int16)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Default is an int narrowed by an unchecked (Int16) cast in the default context, so 40000
        /// becomes -25536.
        /// </summary>
        public Int16 GetInt16(int Index, int Default)
        {
            return (this.IsDBNull(Index) ? ((Int16)(Default)) : ((Int16)(m_Row[Index])));
        }

        public Int16 GetInt16(string Kolom, int Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? ((Int16)(Default)) : ((Int16)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// The same exact-type rule applies to Int32: a smallint or bigint cell throws
        /// InvalidCastException.
        /// </summary>
        public Int32 GetInt32(int Index)
        {
            return ((Int32)(m_Row[Index]));
        }

        public Int32 GetInt32(string Kolom)
        {
            try
            {
                return ((Int32)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public Int32? GetInt32Nullable(int Index)
        {
            return (this.IsDBNull(Index) ? (Int32?)null : ((Int32)(m_Row[Index])));
        }

        public Int32? GetInt32Nullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (Int32?)null : ((Int32)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public Int32 GetInt32(int Index, int Default)
        {
            return (this.IsDBNull(Index) ? Default : ((Int32)(m_Row[Index])));
        }

        public Int32 GetInt32(string Kolom, int Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((Int32)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public Int64 GetInt64(int Index)
        {
            return ((Int64)(m_Row[Index]));
        }

        public Int64 GetInt64(string Kolom)
        {
            try
            {
                return ((Int64)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public Int64? GetInt64Nullable(int Index)
        {
            return (this.IsDBNull(Index) ? (Int64?)null : ((Int64)(m_Row[Index])));
        }

        public Int64? GetInt64Nullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (Int64?)null : ((Int64)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Default is an int widened to long, so a default outside the int range cannot be passed.
        /// </summary>
        public Int64 GetInt64(int Index, int Default)
        {
            return (this.IsDBNull(Index) ? Default : ((Int64)(m_Row[Index])));
        }

        public Int64 GetInt64(string Kolom, int Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((Int64)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }


        /// <summary>
        /// Convert.ToDecimal accepts any IConvertible number and parses strings with the current
        /// culture. DBNull throws InvalidCastException.
        /// </summary>
        private decimal GetDecimal(object value)
        {
            return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Unlike GetDecimal(string), this overload unboxes. An int cell holding 5 throws here,
        /// while GetDecimal(string) returns 5m for the same cell.
        /// </summary>
        public decimal GetDecimal(int Index)
        {
            return ((decimal)(m_Row[Index]));
        }

        public decimal GetDecimal(string Kolom)
        {
            try
            {
                return (GetDecimal(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Non-null cells go through Convert.ToDecimal, so int or double cells work here, unlike in
        /// GetDecimal(int).
        /// </summary>
        public decimal? GetDecimalNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (decimal?)null : (GetDecimal(m_Row[Index])));
        }

        public decimal? GetDecimalNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (decimal?)null : (GetDecimal(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public decimal GetDecimal(int Index, decimal Default)
        {
            return (this.IsDBNull(Index) ? Default : (GetDecimal(m_Row[Index])));
        }

        public decimal GetDecimal(string Kolom, decimal Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : (GetDecimal(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Needs a boxed Guid. A text column holding a GUID string throws InvalidCastException.
        /// </summary>
        public Guid GetGuid(int Index)
        {
            return ((Guid)(m_Row[Index]));
        }

        public Guid GetGuid(string Kolom)
        {
            try
            {
                return ((Guid)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public Guid? GetGuidNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (Guid?)null : ((Guid)(m_Row[Index])));
        }

        public Guid? GetGuidNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (Guid?)null : ((Guid)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public Guid GetGuid(int Index, Guid Default)
        {
            return (this.IsDBNull(Index) ? Default : ((Guid)(m_Row[Index])));
        }

        public Guid GetGuid(string Kolom, Guid Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((Guid)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public DateTime GetDateTime(int Index)
        {
            return ((DateTime)(m_Row[Index]));
        }

        public DateTime GetDateTime(string Kolom)
        {
            try
            {
                return ((DateTime)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public DateTime? GetDateTimeNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (DateTime?)null : ((DateTime)(m_Row[Index])));
        }

        public DateTime? GetDateTimeNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (DateTime?)null : ((DateTime)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public DateTime GetDateTime(int Index, DateTime Default)
        {
            return (this.IsDBNull(Index) ? Default : ((DateTime)(m_Row[Index])));
        }

        public DateTime GetDateTime(string Kolom, DateTime Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((DateTime)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public TimeSpan GetTimeSpan(int Index)
        {
            return ((TimeSpan)(m_Row[Index]));
        }

        public TimeSpan GetTimeSpan(string Kolom)
        {
            try
            {
                return ((TimeSpan)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public TimeSpan? GetTimeSpanNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (TimeSpan?)null : ((TimeSpan)(m_Row[Index])));
        }

        public TimeSpan? GetTimeSpanNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (TimeSpan?)null : ((TimeSpan)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public TimeSpan GetTimeSpan(int Index, TimeSpan Default)
        {
            return (this.IsDBNull(Index) ? Default : ((TimeSpan)(m_Row[Index])));
        }

        public TimeSpan GetTimeSpan(string Kolom, TimeSpan Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((TimeSpan)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public byte GetByte(int Index)
        {
            return ((byte)(m_Row[Index]));
        }

        public byte GetByte(string Kolom)
        {
            try
            {
                return ((byte)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public byte? GetByteNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (byte?)null : ((byte)(m_Row[Index])));
        }

        public byte? GetByteNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (byte?)null : ((byte)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public byte GetByte(int Index, byte Default)
        {
            return (this.IsDBNull(Index) ? Default : ((byte)(m_Row[Index])));
        }

        public byte GetByte(string Kolom, byte Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((byte)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// There is no DBNull check, so a null cell throws InvalidCastException.
        /// </summary>
        public byte[] GetBytes(int Index)
        {
            return ((byte[])(m_Row[Index]));
        }

        public byte[] GetBytes(string Kolom)
        {
            try
            {
                return ((byte[])(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Needs a boxed bool. An int cell holding 0 or 1 throws InvalidCastException.
        /// </summary>
        public bool GetBoolean(int Index)
        {
            return ((bool)(m_Row[Index]));
        }

        public bool GetBoolean(string Kolom)
        {
            try
            {
                return ((bool)(m_Row[Kolom]));
            }
            catch (Exception)
            { throw; }
        }

        public bool? GetBooleanNullable(int Index)
        {
            return (this.IsDBNull(Index) ? (bool?)null : ((bool)(m_Row[Index])));
        }

        public bool? GetBooleanNullable(string Kolom)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? (bool?)null : ((bool)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        public bool GetBoolean(int Index, bool Default)
        {
            return (this.IsDBNull(Index) ? Default : ((bool)(m_Row[Index])));
        }

        public bool GetBoolean(string Kolom, bool Default)
        {
            try
            {
                return (this.IsDBNull(Kolom, true) ? Default : ((bool)(m_Row[Kolom])));
            }
            catch (Exception)
            { throw; }
        }

        /// <summary>
        /// Returns the owning table's column collection, shared by every SqlRow built from that
        /// table.
        /// </summary>
        public DataColumnCollection Kolommen
        {
            get { return m_Row.Table.Columns; }
        }

        /// <summary>
        /// Exposes the same DataRow instance, so edits made through it are visible to this
        /// wrapper's getters.
        /// </summary>
        public DataRow Row
        {
            get
            {
                return m_Row;
            }
        }
    }
}
