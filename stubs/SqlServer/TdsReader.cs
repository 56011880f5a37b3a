// Part of the Microsoft SQL Server stand-in for running the library on Linux (see Program.cs).
// Reads the fields of a client request, and RPC parameter values in the types that
// SqlClient sends for AddWithValue, turned into values for SQLite (long, double, string,
// byte[] or null). Dates become text 'yyyy-MM-dd HH:mm:ss.fff', GUIDs lower-case text.

using System.Globalization;
using System.Text;

namespace DORNEFEN.Stubs.SqlServer
{
    /// <summary>
    /// A cursor over one message's bytes: each reader call takes little-endian fields at Position
    /// and moves past them, while At reads a LOGIN7 string by absolute offset without moving. Value
    /// reads the type byte, then that type's TYPE_INFO, then the value itself.
    /// </summary>
    public class TdsReader
    {
        private readonly byte[] m_Data;
        private int m_Pos;

        public TdsReader(byte[] data)
        {
            m_Data = data;
        }

        public int Position
        {
            get { return m_Pos; }
        }

        public bool AtEnd
        {
            get { return m_Pos >= m_Data.Length; }
        }

        public int Peek()
        {
            return m_Data[m_Pos];
        }

        public int U8()
        {
            return m_Data[m_Pos++];
        }

        public int U16()
        {
            int value = BitConverter.ToUInt16(m_Data, m_Pos);
            m_Pos += 2;
            return value;
        }

        public long U32()
        {
            long value = BitConverter.ToUInt32(m_Data, m_Pos);
            m_Pos += 4;
            return value;
        }

        public byte[] Bytes(int count)
        {
            byte[] value = new byte[count];
            Array.Copy(m_Data, m_Pos, value, 0, count);
            m_Pos += count;
            return value;
        }

        public string Chars(int count)
        {
            string value = Encoding.Unicode.GetString(m_Data, m_Pos, count * 2);
            m_Pos += count * 2;
            return value;
        }

        public string BVarChar()
        {
            return Chars(U8());
        }

        /// <summary>A LOGIN7 string given by offset and character count at the given place.</summary>
        public string At(int place)
        {
            int offset = BitConverter.ToUInt16(m_Data, place);
            int length = BitConverter.ToUInt16(m_Data, place + 2);
            return Encoding.Unicode.GetString(m_Data, offset, length * 2);
        }

        /// <summary>Skips ALL_HEADERS (transaction descriptor and the like); the stand-in has one transaction per connection.</summary>
        public void SkipAllHeaders()
        {
            if (m_Data.Length >= 4)
            {
                m_Pos += (int)BitConverter.ToUInt32(m_Data, 0);
            }
        }

        /// <summary>Reads TYPE_INFO and then the value of one RPC parameter.</summary>
        public object Value()
        {
            int type = U8();
            switch (type)
            {
                case 0x1F: return null;                                  // NULL type
                case 0x30: return (long)U8();                            // tinyint
                case 0x34: return (long)(short)U16();                    // smallint
                case 0x38: return (long)(int)U32();                      // int
                case 0x7F: return Int(8);                                // bigint
                case 0x32: return (long)U8();                            // bit
                case 0x3E: return BitConverter.Int64BitsToDouble(Int(8)); // float
                case 0x3D: return OldDateTime(8);                        // datetime
            }

            switch (type)
            {
                case 0x26:   // intn
                case 0x68:   // bitn
                case 0x6D:   // floatn
                case 0x6F:   // datetimen
                case 0x24:   // uniqueidentifier
                    U8();
                    int length = U8();
                    if (length == 0)
                    {
                        return null;
                    }
                    if (type == 0x26 || type == 0x68)
                    {
                        return length == 1 ? (long)U8() : Int(length);
                    }
                    if (type == 0x6D)
                    {
                        return length == 4 ? (double)BitConverter.Int32BitsToSingle((int)Int(4)) : BitConverter.Int64BitsToDouble(Int(8));
                    }
                    if (type == 0x6F)
                    {
                        return OldDateTime(length);
                    }
                    return new Guid(Bytes(16)).ToString();
                case 0x6A:   // decimal
                case 0x6C:   // numeric
                    U8();
                    U8();
                    int scale = U8();
                    int size = U8();
                    if (size == 0)
                    {
                        return null;
                    }
                    return ReadDecimal(scale, size);
                case 0x28:   // date
                    return U8() == 0 ? null : Text(new DateTime(1, 1, 1).AddDays(Int(3, false)));
                case 0x2A:   // datetime2
                    int timeScale = U8();
                    int total = U8();
                    if (total == 0)
                    {
                        return null;
                    }
                    long time = Int(total - 3, false);
                    for (int i = timeScale; i < 7; i++)
                    {
                        time *= 10;
                    }
                    return Text(new DateTime(1, 1, 1).AddDays(Int(3, false)).AddTicks(time));
                case 0xE7:   // nvarchar
                case 0xEF:   // nchar
                case 0xA7:   // varchar
                case 0xAF:   // char
                case 0xA5:   // varbinary
                case 0xAD:   // binary
                    int maxLength = U16();
                    // The collation bytes are skipped, and char and varchar are decoded as Latin-1
                    // whatever the collation says, unlike SQL Server, which uses the collation's
                    // code page.
                    if (type != 0xA5 && type != 0xAD)
                    {
                        Bytes(5);   // collation
                    }
                    byte[] data = maxLength == 0xFFFF ? Plp() : Short();
                    if (data == null || type == 0xA5 || type == 0xAD)
                    {
                        return data;
                    }
                    return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            throw new NotSupportedException("The stand-in does not handle parameters of TDS type 0x" + type.ToString("X2") + ".");
        }

        private long Int(int size, bool signed = true)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                value |= (long)m_Data[m_Pos + i] << (8 * i);
            }
            m_Pos += size;
            if (signed && size < 8 && (value & (1L << (8 * size - 1))) != 0)
            {
                value -= 1L << (8 * size);
            }
            return value;
        }

        private byte[] Short()
        {
            int length = U16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(m_Data, m_Pos);
            m_Pos += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var data = new MemoryStream();
            while (true)
            {
                int chunk = (int)U32();
                if (chunk == 0)
                {
                    return data.ToArray();
                }
                data.Write(m_Data, m_Pos, chunk);
                m_Pos += chunk;
            }
        }

        private object ReadDecimal(int scale, int size)
        {
            bool positive = U8() == 1;
            byte[] magnitude = Bytes(size - 1);
            var m = new System.Numerics.BigInteger(magnitude, true, false);
            if (scale == 0 && m <= long.MaxValue)
            {
                return positive ? (long)m : -(long)m;
            }
            // Decimals with a scale, or too large for a long, become double here, whereas SQL
            // Server keeps the exact decimal value.
            double value = (double)m / Math.Pow(10, scale);
            return positive ? value : -value;
        }

        private string OldDateTime(int length)
        {
            DateTime dt;
            if (length == 4)
            {
                dt = new DateTime(1900, 1, 1).AddDays(U16()).AddMinutes(U16());
            }
            else
            {
                long days = (int)U32();
                long ticks = U32();
                dt = new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * TimeSpan.TicksPerSecond / 300.0));
            }
            return Text(dt);
        }

        public static string Text(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
