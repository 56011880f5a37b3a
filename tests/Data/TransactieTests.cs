/*
 * Tests connection sharing, transaction scopes, connection-string building and the transaction
 * timeout ceiling against a SQL Server database from the fixture. With ReturnLastDBInNewDB set,
 * NewDb on one BaseClassMain returns the connection kept on its SqlAdmin, so a transaction stored
 * on the admin covers every command, sync or async. Once that transaction is cleared, the next
 * NewDb lets the kept connection go. Scope-based work survives only when Complete is called, and
 * the admin's connection string follows its properties whenever it is read.
 */
using System.Data;
using System.Transactions;
using DORNEFEN.Base;
using DORNEFEN.Core;
using DORNEFEN.Data;
using Microsoft.Data.SqlClient;
using Xunit;

namespace DORNEFEN.Tests.Data;

public class TransactieTests(SqlServerFixture sql) : DataTestBase(sql)
{
    [Fact]
    public void NewDbSharesOneConnectionAndItsTransaction()
    {
        var admin = Current("Gedeeld");
        // Turns on reuse, so NewDb hands back one connection kept on the admin instead of opening
        // a new one each time.
        admin.ReturnLastDBInNewDB = true;
        var owner = new BaseClassMain(admin);
        using var first = owner.NewDb();
        // The first NewDb stores its connection on the admin, which is where later NewDb calls
        // find it.
        Assert.Same(first.Conn, owner.SqlAdmin.SqlConnection);
        // The transaction is kept on the admin so commands from other SqlDB objects on the shared
        // connection can attach it; SqlClient refuses a command without the pending local
        // transaction on such a connection.
        owner.SqlAdmin.SqlTransaction = first.Conn.BeginTransaction();

        using (var second = owner.NewDb())
        {
            // Same connection object, not merely an equal connection string.
            Assert.Same(first.Conn, second.Conn);
            second.SchrijfParameter("Gedeeld", "ja");
            // Async commands join the shared transaction too.
            Assert.Equal("ja", second.ExecuteScalarAsync<string>("SELECT Waarde FROM Instellingen WHERE Instelling = ?", null, "Gedeeld").Result);
        }
        // The owner reads through the same connection and transaction, so it sees the write before
        // any commit.
        Assert.Equal("ja", owner.LeesParameter("Gedeeld"));
        // Rollback undoes the write; the property must then be cleared, since a transaction left
        // on the admin keeps the connection shared.
        owner.SqlAdmin.SqlTransaction.Rollback();
        owner.SqlAdmin.SqlTransaction = null;

        // Outside a transaction the next NewDb lets the shared connection go.
        using (var third = owner.NewDb())
        {
            Assert.Null(owner.SqlAdmin.SqlConnection);
            Assert.Equal(ConnectionState.Open, third.Conn.State);
        }
        // Letting go of the shared connection closed it, even though first is not disposed yet.
        Assert.Equal(ConnectionState.Closed, first.Conn.State);

        // A new admin without reuse set, so each NewDb opens its own connection.
        var plain = new BaseClassMain(Sql.NewDatabase("Los", false));
        using SqlDB a = plain.NewDb(), b = plain.NewDb();
        Assert.NotSame(a.Conn, b.Conn);
        admin.ReturnLastDBInNewDB = false;
        // With reuse off this SqlDB has a connection of its own, so it shows what the rollback
        // left in the database.
        using var check = new SqlDB(admin);
        Assert.Null(check.LeesParameter("Gedeeld"));
    }

    [Fact]
    public void ScopeKeepsWorkOnlyWhenCompleted()
    {
        var admin = Current("Scope");
        // The SqlDB made inside the scope enlists its connection in the ambient transaction.
        using (var scope = Transactie.NewTransaction())
        {
            using var db = new SqlDB(admin);
            db.SchrijfParameter("Bewaard", "ja");
            // Only a completed scope commits when disposed.
            scope.Complete();
        }
        // No Complete: the write is visible inside, but disposal rolls it back.
        using (Transactie.NewTransaction())
        {
            using var db = new SqlDB(admin);
            db.SchrijfParameter("Weg", "ja");
            Assert.Equal("ja", db.LeesParameter("Weg"));
        }
        using var check = new SqlDB(admin);
        Assert.Equal("ja", check.LeesParameter("Bewaard"));
        Assert.Null(check.LeesParameter("Weg"));
    }

    [Fact]
    public void AdminBuildsItsConnectionStringAndCopies()
    {
        var admin = Sql.NewDatabase("Verbinding", false);
        // Opening proves the built string reaches the fixture's server.
        using (var conn = new SqlConnection(admin.ConnectionString))
            conn.Open();

        var b = new SqlConnectionStringBuilder(admin.ConnectionString);
        // In order: server, catalog, login, no integrated security, MARS on, 10 second connect
        // timeout, read-write intent, multi-subnet failover on, and the application title.
        Assert.Equal((Sql.Server, "Verbinding", SqlServerFixture.Login, false, true, 10, ApplicationIntent.ReadWrite, true, sGlobals.gm_AppTitle),
            (b.DataSource, b.InitialCatalog, b.UserID, b.IntegratedSecurity, b.MultipleActiveResultSets, b.ConnectTimeout, b.ApplicationIntent, b.MultiSubnetFailover, b.ApplicationName));

        // Changing properties afterwards shows in the next read of ConnectionString.
        admin.ApplicationName = "Kassa";
        admin.Servername = "elders";
        Assert.Equal(("elders", "Kassa"), (new SqlConnectionStringBuilder(admin.ConnectionString).DataSource, new SqlConnectionStringBuilder(admin.ConnectionString).ApplicationName));
        admin.Database = "Ander";
        Assert.Equal("Ander", new SqlConnectionStringBuilder(admin.ConnectionString).InitialCatalog);
        Assert.Equal(ApplicationIntent.ReadWrite, new SqlConnectionStringBuilder(new SqlDB(admin).ConnectionString).ApplicationIntent);

        admin.ReturnLastDBInNewDB = true;
        // Copy carries every listed setting, including ReturnLastDBInNewDB.
        var copy = admin.Copy();
        Assert.Equal(("elders", "Ander", SqlServerFixture.Password, "001", "Test", "Kassa", true),
            (copy.Servername, copy.Database, copy.Password, copy.AdminCode, copy.AdminDescription, copy.ApplicationName, copy.ReturnLastDBInNewDB));
        copy.Database = "Kopie";
        // Changing the copy leaves the original admin alone.
        Assert.Equal("Ander", admin.Database);
    }

    [Fact]
    public void OverrideMaximumTimeoutRaisesTheCeiling()
    {
        // TransactionManager.MaximumTimeout is process-wide and caps every scope timeout, so the
        // raised value holds for later tests too.
        Transactie.OverrideMaximumTimeout(TimeSpan.FromHours(3));
        Assert.Equal(TimeSpan.FromHours(3), TransactionManager.MaximumTimeout);
    }
}
