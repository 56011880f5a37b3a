using DORNEFEN.Core;
using DORNEFEN.Data;
using Microsoft.Data.SqlClient;
using Xunit;

namespace DORNEFEN.Tests.Data;

public class SqlDBTests(SqlServerFixture sql) : DataTestBase(sql)
{
    public class Artikel
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public decimal Prijs { get; set; }
        public Guid Code { get; set; }
        public bool? Actief { get; set; }
        public DateTime Datum { get; set; }
    }

    private static readonly Guid Code1 = Guid.Parse("5c1f1c49-7b1e-4b8e-9d3a-0f2b3c4d5e6f");
    private static readonly DateTime Datum1 = new(2024, 3, 1, 12, 30, 0);

    /// <summary>
    /// Creates a fresh database with two rows. Row 1 fills every column; row 2 only Id and Naam, so
    /// each reader meets both a value and NULL.
    /// </summary>
    private SqlDB Artikelen(string name)
    {
        var db = new SqlDB(Sql.NewDatabase(name, false));
        Assert.True(db.OpenConnectie(false), db.ErrorMessage);
        db.ExecuteNonQuery("CREATE TABLE Artikel (Id INT NOT NULL, Naam NVARCHAR(50) NULL, Prijs DECIMAL(18,4) NULL, Code UNIQUEIDENTIFIER NULL, " +
            "Actief BIT NULL, Datum DATETIME NULL, Klein SMALLINT NULL, Groot BIGINT NULL)");
        const string insert = "INSERT INTO Artikel (Id, Naam, Prijs, Code, Actief, Datum, Klein, Groot) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";
        // The ? placeholders are filled in argument order.
        Assert.Equal(1, db.ExecuteNonQueryP(insert, 1, "Appel", 1.25m, Code1, true, Datum1, (short)7, 5000000000L));
        Assert.Equal(1, db.ExecuteNonQueryP(insert, 2, "Peer", 2.5m, null, null, null, null, null));
        return db;
    }

    [Fact]
    public void ReadsAndWritesRowsWithParameters()
    {
        using var db = Artikelen("Queries");
        Assert.Equal(1, db.ExecuteNonQueryP("UPDATE Artikel SET Naam = ? WHERE Id = ?", "Peren", 2));
        Assert.Equal("Peren", db.ExecuteScalar<string>("SELECT Naam FROM Artikel WHERE Id = ?", 2));
        Assert.Equal(2, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Artikel WHERE Prijs > ?", 1m));
        Assert.Equal(0L, db.ExecuteScalar<long>("SELECT COUNT(*) FROM Artikel")); // int is not long: default

        // After the update only "Peren" matches "P%".
        using (var table = db.ExecuteTable("SELECT Id, Naam FROM Artikel WHERE Naam LIKE ? ORDER BY Id", "P%"))
            Assert.Equal(2, Assert.Single(table.Rows).GetInt32("Id"));

        const string all = "SELECT Id, Naam, Prijs, Code FROM Artikel ORDER BY Id";
        Assert.Equal([1, 2], db.ExecuteQuery_List<int>(all));
        // Tuple lists take columns by position; extra columns are ignored.
        Assert.Equal(Tuple.Create(2, "Peren"), db.ExecuteQuery_List<int, string>(all)[1]);
        // The tuple form of ExecuteScalar reads the first row only.
        Assert.Equal(Tuple.Create(1, "Appel", 1.25m), db.ExecuteScalar<int, string, decimal>(all));
        var four = db.ExecuteQuery_List<int, string, decimal, Guid>(all);
        // A NULL Guid comes back as Guid.Empty.
        Assert.Equal([Code1, Guid.Empty], four.Select(t => t.Item4));
        // No row gives null, not a default tuple.
        Assert.Null(db.ExecuteScalar<int, string>("SELECT Id, Naam FROM Artikel WHERE Id > ?", 9));
    }

    [Fact]
    public async Task TypedReadersGiveTheValueOrTheirDefaultOnNull()
    {
        using var db = Artikelen("Readers");
        const string one = " FROM Artikel WHERE Id = 1", two = " FROM Artikel WHERE Id = 2";
        Assert.Equal(1, db.ExecuteQuery_int32("SELECT Id" + one));
        // The callback overload binds named parameters instead of ?.
        Assert.Equal(2, db.ExecuteQuery_int32("SELECT Id FROM Artikel WHERE Naam = @n", cmd => cmd.Parameters.AddWithValue("@n", "Peer")));
        Assert.Equal(7, db.ExecuteQuery_int16("SELECT Klein" + one));
        Assert.Equal(5000000000L, db.ExecuteQuery_int64("SELECT Groot" + one));
        Assert.Equal(1.25m, db.ExecuteQuery_decimal("SELECT Prijs" + one));
        Assert.True(db.ExecuteQuery_bool("SELECT Actief" + one));
        Assert.Equal(Code1, db.ExecuteQuery_guid("SELECT Code" + one));
        Assert.Equal(Datum1, db.ExecuteQuery_datetime("SELECT Datum" + one));
        Assert.Equal("Appel", db.ExecuteQuery_string("SELECT Naam" + one));

        Assert.Equal(0, db.ExecuteQuery_int16("SELECT Klein" + two));
        Assert.Equal(Guid.Empty, db.ExecuteQuery_guid("SELECT Code" + two));
        // A NULL datetime gives sGlobals.DateTime_MinValue.
        Assert.Equal(sGlobals.DateTime_MinValue, db.ExecuteQuery_datetime("SELECT Datum" + two));
        // No row at all gives "", the same as a NULL.
        Assert.Equal("", db.ExecuteQuery_string("SELECT Naam FROM Artikel WHERE Id = 3"));

        Assert.Equal(1, await db.ExecuteQuery_int32Async("SELECT Id" + one));
        Assert.Equal(7, await db.ExecuteQuery_int16Async("SELECT Klein" + one));
        Assert.Equal(5000000000L, await db.ExecuteQuery_int64Async("SELECT Groot" + one));
        Assert.Equal(1.25m, await db.ExecuteQuery_decimalAsync("SELECT Prijs" + one));
        Assert.True(await db.ExecuteQuery_boolAsync("SELECT Actief" + one));
        Assert.Equal(Code1, await db.ExecuteQuery_guidAsync("SELECT Code" + one));
        Assert.Equal(Datum1, await db.ExecuteQuery_datetimeAsync("SELECT Datum" + one));
        Assert.Equal("Appel", await db.ExecuteQuery_stringAsync("SELECT Naam" + one));
        // A NULL bit reads as false.
        Assert.False(await db.ExecuteQuery_boolAsync("SELECT Actief" + two));

        // The async overloads take the cancellation source before the query arguments; null passes
        // none.
        Assert.Equal(1, await db.ExecuteNonQueryPAsync("DELETE FROM Artikel WHERE Id = ?", null, 2));
        Assert.Equal(1, await db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Artikel WHERE Naam = ?", null, "Appel"));
        var geannuleerd = new CancellationTokenSource();
        geannuleerd.Cancel(); // the caller's source reaches the query
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => db.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Artikel", geannuleerd));
        Assert.Equal([1], await db.ExecuteQuery_ListAsync<int>("SELECT Id FROM Artikel WHERE Id < ?", null, 5));
        using var table = await db.ExecuteTableAsync("SELECT Naam FROM Artikel WHERE Id = ?", null, 1);
        Assert.Equal("Appel", Assert.Single(table.Rows).GetString(0));
    }

    [Fact]
    public void TablesMapToObjectsByName()
    {
        using var db = Artikelen("Mapper");
        // Columns map to properties regardless of case: NAAM fills Naam.
        var list = db.ExecuteTable<Artikel>("SELECT Id, Naam AS NAAM, Prijs, Code, Actief, Datum FROM Artikel ORDER BY Id").ToList();
        Assert.Equal((1, "Appel", 1.25m, Code1, (bool?)true, Datum1), (list[0].Id, list[0].Naam, list[0].Prijs, list[0].Code, list[0].Actief, list[0].Datum));
        // NULL leaves the property at its default; the nullable Actief becomes null.
        Assert.Equal((2, Guid.Empty, (bool?)null, default(DateTime)), (list[1].Id, list[1].Code, list[1].Actief, list[1].Datum));
        // An empty result gives null, not an empty list.
        Assert.Null(db.ExecuteTable<Artikel>("SELECT Id FROM Artikel WHERE Id = ?", 9));

        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT Id, Naam FROM Artikel WHERE Prijs > ?";
        // ToList binds its arguments to ?. Columns not selected leave their properties at the
        // default.
        Assert.Equal("Peer", Assert.Single(cmd.ToList<Artikel>(2m)).Naam);
        using var fout = db.CreateCommand();
        fout.CommandText = "SELECT Id FROM Ontbreekt";
        // 208 is SQL Server's invalid-object-name error; ToList lets it through.
        Assert.Equal(208, Assert.Throws<SqlException>(() => fout.ToList<Artikel>()).Number);
        using var geenTabel = db.CreateCommand();
        geenTabel.CommandText = "DELETE FROM Artikel WHERE Id = 9";
        Assert.Null(geenTabel.ToList<Artikel>()); // no result set

        using var telkens = db.CreateCommand();
        telkens.CommandText = "SELECT Naam FROM Artikel WHERE Id = ?";
        // The same command can be run again with a new argument each time.
        Assert.Equal(("Appel", "Peer"), (telkens.ExecuteScalar<string>(1), telkens.ExecuteScalar<string>(2)));
    }

    [Fact]
    public void RowGettersOnValuesAndOnNull()
    {
        using var db = Artikelen("Rows");
        using var table = db.ExecuteTable("SELECT Id, Naam, Prijs, Code, Actief, Datum, Klein, Groot FROM Artikel ORDER BY Id");
        SqlRow appel = table.Rows[0], peer = table.Rows[1];

        Assert.Equal((short)7, appel.GetInt16("Klein"));
        Assert.Equal(5000000000L, appel.GetInt64("Groot"));
        Assert.Equal(1.25m, appel.GetDecimal("Prijs"));
        Assert.Equal(Code1, appel.GetGuidNullable("Code"));
        // Each getter takes either a column ordinal or a name.
        Assert.Equal(true, appel.GetBooleanNullable(4));
        Assert.Equal(Datum1, appel.GetDateTime("Datum", DateTime.Today));
        Assert.Equal("Appel", appel.GetString("NAAM", "?", false));
        Assert.Equal(1, appel.GetValue<int>("id", false));
        // GetValue converts: the INT 1 becomes "1".
        Assert.Equal("1", appel.GetValue<string>(0));
        Assert.Equal(1.25m, appel.GetValue<object>("Prijs"));
        // GetInt16 does not narrow an INT column; it throws.
        Assert.Throws<InvalidCastException>(() => appel.GetInt16("Id"));

        Assert.True(peer.IsDBNull("Code"));
        Assert.Null(peer.GetInt16Nullable("Klein"));
        // The second argument is returned when the value is NULL.
        Assert.Equal((short)-1, peer.GetInt16(6, -1));
        Assert.Null(peer.GetGuidNullable(3));
        Assert.Equal(Code1, peer.GetGuid("Code", Code1));
        Assert.Null(peer.GetDateTimeNullable("Datum"));
        Assert.Equal(3L, peer.GetInt64("Groot", 3));
        // Without a default, a NULL string reads as null.
        Assert.Null(peer.GetString(5));
        Assert.Equal("-", peer.GetString("Actief", "-"));
        Assert.Equal(0, peer.GetValue<int>("Klein"));
        Assert.Null(peer.GetValue<int?>(6));
        Assert.Equal(0, peer.GetValue<int>("Naam")); // "Peer" does not convert
        // GetDecimal without a default throws on NULL.
        Assert.Throws<InvalidCastException>(() => peer.GetDecimal(5));
    }

    [Fact]
    public async Task LoginFailuresAndMissingTables()
    {
        using var db = new SqlDB(Sql.NewDatabase("Leeg", false));
        // A wrong password gives SQL Server's login-failed number, 18456, which also starts the
        // message.
        using var wrong = new SqlDB(new SqlAdmin(Sql.Server, "Leeg", SqlServerFixture.Login, "fout", false, "001", "x"));
        Assert.False(wrong.OpenConnectie(false));
        Assert.Equal(18456, wrong.Errorcode);
        Assert.StartsWith("18456 - ", wrong.ErrorMessage);

        // A missing database gives 4060, and the message is the resource key.
        using var missing = new SqlDB(new SqlAdmin(Sql.Server, "Bestaatniet", SqlServerFixture.Login, SqlServerFixture.Password, false, "001", "x"));
        Assert.False(missing.OpenConnectie(false));
        Assert.Equal(4060, missing.Errorcode);
        Assert.Equal("S00876", missing.ErrorMessage); // the login-failed text; no resources are loaded

        const string sql = "SELECT Id FROM Artikel";
        // On a missing table the int and string readers give their defaults, while the list, table
        // and scalar readers rethrow.
        Assert.Equal(0, db.ExecuteQuery_int32(sql));
        Assert.Equal("", db.ExecuteQuery_string(sql));
        Assert.Equal(208, Assert.Throws<SqlException>(() => db.ExecuteQuery_List<int>(sql)).Number);
        Assert.Equal(208, Assert.Throws<SqlException>(() => db.ExecuteTable<Artikel>(sql)).Number);
        Assert.Equal(208, (await Assert.ThrowsAsync<SqlException>(() => db.ExecuteTableAsync(sql))).Number);
        // ExecuteNonQueryP reports the failure as 0 rows unless throwErrors is set, as below.
        Assert.Equal(0, db.ExecuteNonQueryP("DELETE FROM Artikel WHERE Id = ?", 1));
        Assert.Equal(208, Assert.Throws<SqlException>(() => db.ExecuteScalar<int>(sql)).Number);

        using var throwing = new SqlDB(db.sqlAdmin, null, throwErrors: true);
        Assert.Equal(208, Assert.Throws<SqlException>(() => throwing.ExecuteNonQueryP("DELETE FROM Artikel WHERE Id = ?", 1)).Number);
    }
}
