/*
 * Tests the schema updater on a fresh database plus an empty archive database named with the
 * archive prefix, and the version lookup LeesDBIni. UpdateDB runs each script not yet recorded in
 * the Build setting and reports each one through the callback. It writes the version reached to
 * gm_DBVersie and Build, and returns true when a statement failed. A second run with Build present
 * does nothing.
 */
using DORNEFEN.Core;
using DORNEFEN.Data;
using Xunit;

namespace DORNEFEN.Tests.Data;

public class UpdateDBTests(SqlServerFixture sql) : DataTestBase(sql)
{
    /// <summary>
    /// Tables the version 0 script makes in both databases; only Instellingen gets a row, the Build
    /// setting.
    /// </summary>
    private static readonly string[] Tables = ["Instellingen", "GebruikersInstellingen", "HTSettings", "PrijsStaffelInkoopRegels"];

    [Fact]
    public void RunsTheShippedScriptsOnceAndSyncsTheArchive()
    {
        var admin = Current("Schema", false);
        string archive = sGlobals.gm_ArchdbPrefix + "Schema";
        Sql.NewDatabase(archive, false);
        using var db = new SqlDB(admin);
        var versions = new List<string>();
        // A negative start value shows the updater overwrites gm_DBVersie with the version it
        // reaches.
        sGlobals.gm_DBVersie = -5;

        Assert.False(db.UpdateDB(versions.Add));
        Assert.Equal(["Update database naar V0"], versions);
        Assert.Equal(0, sGlobals.gm_DBVersie);
        Assert.Equal("0", db.LeesParameter("Build"));
        foreach (var table in Tables)
        {
            Assert.Equal(table == "Instellingen" ? 1 : 0, db.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}"));
            // The archive gets the same tables but no rows.
            Assert.Equal(0, db.ExecuteScalar<int>($"SELECT COUNT(*) FROM [{archive}].dbo.{table}"));
        }

        versions.Clear();
        Assert.False(db.UpdateDB(versions.Add));
        Assert.Empty(versions);
        Assert.Equal(0, sGlobals.gm_DBVersie);

        // Without its Build row version 0 runs again: its CREATE TABLEs fail, the rest still runs.
        db.ExecuteNonQueryP("DELETE FROM Instellingen WHERE Instelling = ?", "Build");
        // True reports the failed CREATE TABLE statements, yet Build is written again.
        Assert.True(db.UpdateDB(versions.Add));
        Assert.Equal(["Update database naar V0"], versions);
        Assert.Equal("0", db.LeesParameter("Build"));
    }

    [Fact]
    public void LeesDBIniReadsTheVersionOrGivesOne()
    {
        using var db = new SqlDB(new SqlAdmin());
        // "db" yields 0, while "DB" and a gm_AppPath pointing to a missing folder both fall back
        // to 1.
        Assert.Equal(0, db.LeesDBIni("db"));
        Assert.Equal(1, db.LeesDBIni("DB"));
        sGlobals.gm_AppPath = Path.Combine(Sql.Folder, "nergens");
        Assert.Equal(1, db.LeesDBIni("db"));
    }
}
