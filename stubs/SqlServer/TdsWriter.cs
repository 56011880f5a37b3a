// Part of the Microsoft SQL Server stand-in for running the library on Linux (see Program.cs).
// Builds the TDS tokens of a server answer: column metadata, rows, done, errors and
// environment changes, with the few SQL Server data types the stand-in answers in.

using System.Numerics;
using System.Text;

namespace DORNEFEN.Stubs.SqlServer
{
    /// <summary>
    /// Writes the tokens of a TDS server answer into a growing byte buffer in little-endian order,
    /// built up from U8 through U64. Error and EnvChange first fill a second writer so that the
    /// length of its body can be written ahead of it. ColMetadata and Row must get the same column
    /// list, because Row writes each value in the form that its column's kind chose in the
    /// metadata. With a packet room given, MAX values are cut into PLP chunks that end with their
    /// packet, and Breaks collects the offsets where a packet must end early.
    /// </summary>
    public enum ColumnKind
    {
        Int, SmallInt, TinyInt, BigInt, Bit, Decimal, Float, Guid, DateTime, NVarChar, VarBinary
    }

    /// <summary>
    /// One result column. Length is in characters for NVarChar and bytes for VarBinary; -1 is MAX.
    /// </summary>
    public class Column
    {
        public string Name;
        public ColumnKind Kind;
        public int Length;
        public byte Precision;
        public byte Scale;
    }

    public class TdsWriter
    {
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public const byte DoneToken = 0xFD;
        public const byte DoneProcToken = 0xFE;
        public const byte DoneInProcToken = 0xFF;
        public const ushort DoneMore = 0x01;
        public const ushort DoneError = 0x02;
        public const ushort DoneCount = 0x10;
        public const ushort DoneAttention = 0x20;

        private readonly MemoryStream m_Buffer = new MemoryStream();
        private readonly int m_Room;

        /// <summary>room: the data bytes of one packet, so that long values can be laid out along packets.</summary>
        public TdsWriter(int room = int.MaxValue)
        {
            m_Room = room;
        }

        /// <summary>Places where a packet ends early, so that no PLP chunk length crosses a packet boundary.</summary>
        public List<int> Breaks { get; } = new List<int>();

        private int Available
        {
            get { return m_Room - (Length - (Breaks.Count > 0 ? Breaks[^1] : 0)) % m_Room; }
        }

        private void BreakIfLess(int needed)
        {
            if (Available < needed)
            {
                Breaks.Add(Length);
            }
        }

        public byte[] ToArray()
        {
            return m_Buffer.ToArray();
        }

        public int Length
        {
            get { return (int)m_Buffer.Length; }
        }

        public void U8(int value)
        {
            m_Buffer.WriteByte((byte)value);
        }

        public void U16(int value)
        {
            U8(value);
            U8(value >> 8);
        }

        public void U32(long value)
        {
            U16((int)(value & 0xFFFF));
            U16((int)((value >> 16) & 0xFFFF));
        }

        public void U64(long value)
        {
            U32(value & 0xFFFFFFFFL);
            U32((value >> 32) & 0xFFFFFFFFL);
        }

        public void Bytes(byte[] data)
        {
            m_Buffer.Write(data, 0, data.Length);
        }

        /// <summary>A string with a one-byte character count.</summary>
        public void BVarChar(string text)
        {
            text ??= "";
            U8(text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>A string with a two-byte character count.</summary>
        public void UsVarChar(string text)
        {
            text ??= "";
            U16(text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
        }

        public void Done(byte token, ushort status, ushort curCmd, long rowCount)
        {
            U8(token);
            U16(status);
            U16(curCmd);
            U64(rowCount);
        }

        public void Error(int number, byte state, byte severity, string message)
        {
            var body = new TdsWriter();
            body.U32(number);
            body.U8(state);
            body.U8(severity);
            body.UsVarChar(message);
            // The server name is always SQLSTANDIN and the procedure name always empty, where SQL
            // Server gives its own server name and the procedure that raised the error.
            body.BVarChar("SQLSTANDIN");
            body.BVarChar("");
            // The line number is fixed at 1, unlike SQL Server, which reports the line of the
            // batch or procedure that raised the error.
            body.U32(1);
            U8(0xAA);
            U16(body.Length);
            Bytes(body.ToArray());
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            var body = new TdsWriter();
            body.U8(type);
            body.BVarChar(newValue);
            body.BVarChar(oldValue);
            U8(0xE3);
            U16(body.Length);
            Bytes(body.ToArray());
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3);
            U16(3 + newValue.Length + oldValue.Length);
            U8(type);
            U8(newValue.Length);
            Bytes(newValue);
            U8(oldValue.Length);
            Bytes(oldValue);
        }

        public void ReturnStatus(int value)
        {
            U8(0x79);
            U32(value);
        }

        public void ColMetadata(List<Column> columns)
        {
            U8(0x81);
            U16(columns.Count);
            foreach (Column col in columns)
            {
                U32(0);        // user type
                // Every column is flagged nullable whatever its data, while SQL Server sets this
                // flag from the column's real nullability, so each fixed-size kind goes out only
                // in its nullable form.
                U16(0x0001);   // nullable
                switch (col.Kind)
                {
                    case ColumnKind.Int: U8(0x26); U8(4); break;
                    case ColumnKind.SmallInt: U8(0x26); U8(2); break;
                    case ColumnKind.TinyInt: U8(0x26); U8(1); break;
                    case ColumnKind.BigInt: U8(0x26); U8(8); break;
                    case ColumnKind.Bit: U8(0x68); U8(1); break;
                    case ColumnKind.Float: U8(0x6D); U8(8); break;
                    case ColumnKind.Guid: U8(0x24); U8(16); break;
                    case ColumnKind.DateTime: U8(0x6F); U8(8); break;
                    case ColumnKind.Decimal:
                        U8(0x6A);
                        U8(DecimalLength(col.Precision));
                        U8(col.Precision);
                        U8(col.Scale);
                        break;
                    case ColumnKind.NVarChar:
                        U8(0xE7);
                        U16(col.Length < 0 ? 0xFFFF : col.Length * 2);
                        Bytes(Collation);
                        break;
                    case ColumnKind.VarBinary:
                        U8(0xA5);
                        U16(col.Length < 0 ? 0xFFFF : col.Length);
                        break;
                }
                BVarChar(col.Name);
            }
        }

        /// <summary>One ROW token; the values are already of the column's .NET type or null.</summary>
        public void Row(List<Column> columns, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                Value(columns[i], values[i]);
            }
        }

        private void Value(Column col, object value)
        {
            bool isNull = value == null;
            switch (col.Kind)
            {
                case ColumnKind.Int:
                case ColumnKind.SmallInt:
                case ColumnKind.TinyInt:
                case ColumnKind.BigInt:
                    int size = col.Kind == ColumnKind.Int ? 4 : col.Kind == ColumnKind.SmallInt ? 2 : col.Kind == ColumnKind.TinyInt ? 1 : 8;
                    U8(isNull ? 0 : size);
                    if (!isNull)
                    {
                        long v = Convert.ToInt64(value);
                        for (int b = 0; b < size; b++)
                        {
                            U8((int)(v >> (8 * b)));
                        }
                    }
                    break;
                case ColumnKind.Bit:
                    U8(isNull ? 0 : 1);
                    if (!isNull)
                    {
                        U8((bool)value ? 1 : 0);
                    }
                    break;
                case ColumnKind.Float:
                    U8(isNull ? 0 : 8);
                    if (!isNull)
                    {
                        U64(BitConverter.DoubleToInt64Bits((double)value));
                    }
                    break;
                case ColumnKind.Guid:
                    U8(isNull ? 0 : 16);
                    if (!isNull)
                    {
                        Bytes(((Guid)value).ToByteArray());
                    }
                    break;
                case ColumnKind.DateTime:
                    U8(isNull ? 0 : 8);
                    if (!isNull)
                    {
                        DateTime dt = (DateTime)value;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                        if (ticks >= 300L * 86400)
                        {
                            ticks -= 300L * 86400;
                            days++;
                        }
                        U32(days);
                        U32(ticks);
                    }
                    break;
                case ColumnKind.Decimal:
                    if (isNull)
                    {
                        U8(0);
                        break;
                    }
                    int length = DecimalLength(col.Precision);
                    U8(length);
                    decimal d = (decimal)value;
                    U8(d < 0 ? 0 : 1);
                    byte[] magnitude = Unscaled(d, col.Scale).ToByteArray(true, false);
                    for (int b = 0; b < length - 1; b++)
                    {
                        U8(b < magnitude.Length ? magnitude[b] : 0);
                    }
                    break;
                case ColumnKind.NVarChar:
                case ColumnKind.VarBinary:
                    byte[] data = isNull ? null : value is string s ? Encoding.Unicode.GetBytes(s) : (byte[])value;
                    if (col.Length >= 0)
                    {
                        U16(isNull ? 0xFFFF : data.Length);
                        if (!isNull)
                        {
                            Bytes(data);
                        }
                    }
                    else if (isNull)
                    {
                        U64(-1);
                    }
                    else
                    {
                        // Partially length-prefixed: total length, chunks, terminator. As SQL
                        // Server does, each chunk ends where its packet ends (SqlClient misreads
                        // a chunk length that is cut by a packet boundary).
                        BreakIfLess(14);
                        U64(data.Length);
                        for (int offset = 0; offset < data.Length;)
                        {
                            BreakIfLess(6);
                            int chunk = Math.Min(data.Length - offset, (Available - 4) & ~1);
                            U32(chunk);
                            m_Buffer.Write(data, offset, chunk);
                            offset += chunk;
                        }
                        BreakIfLess(4);
                        U32(0);
                    }
                    break;
            }
        }

        public static int DecimalLength(int precision)
        {
            return precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
        }

        /// <summary>The absolute value as an integer at the given scale, rounded half away from zero.</summary>
        private static BigInteger Unscaled(decimal value, int scale)
        {
            int[] bits = decimal.GetBits(value);
            BigInteger m = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            int e = (bits[3] >> 16) & 0xFF;
            if (scale >= e)
            {
                return m * BigInteger.Pow(10, scale - e);
            }
            BigInteger divisor = BigInteger.Pow(10, e - scale);
            return (m + divisor / 2) / divisor;
        }
    }
}
