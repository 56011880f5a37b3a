using DORNEFEN.Base;
using DORNEFEN.Core;
using DORNEFEN.Data;
using Xunit;

namespace DORNEFEN.Tests.Data;

public class InstellingenTests(SqlServerFixture sql) : DataTestBase(sql)
{
    [Fact]
    public void CompanySettingsWriteReadOverwriteAndDelete()
    {
        using var db = new SqlDB(Current("Bedrijf"));
        db.SchrijfParameter("Kleur", "rood");
        // Writing again overwrites: company 001 keeps one row, and "002" is a separate row.
        db.SchrijfParameter("Kleur", "blauw");
        db.SchrijfParameter("Kleur", "groen", "002");
        Assert.Equal(("blauw", "groen"), (db.LeesParameter("Kleur"), db.LeesParameter("Kleur", "002")));
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Instellingen WHERE Instelling = ? AND Bedrijfscode = ?", "Kleur", "001"));

        // A null value deletes the setting for that company only.
        db.SchrijfParameter("Kleur", null);
        Assert.Equal((null, "groen"), (db.LeesParameter("Kleur"), db.LeesParameter("Kleur", "002")));

        // Any count but one inserts: a duplicated setting gets a third row.
        db.ExecuteNonQueryP("INSERT INTO Instellingen (Instelling, Waarde, Bedrijfscode) VALUES (?, ?, ?), (?, ?, ?)", "Dubbel", "a", "001", "Dubbel", "b", "001");
        db.SchrijfParameter("Dubbel", "c");
        Assert.Equal(3, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Instellingen WHERE Instelling = ?", "Dubbel"));

        // BaseClassMain reads and writes the same settings as db.
        var main = new BaseClassMain();
        main.SchrijfParameter("Taal", "NL", "003");
        Assert.Equal("NL", main.LeesParameter("Taal", "003"));
        main.SchrijfParameter("Taal", "DE", "003");
        Assert.Equal("DE", db.LeesParameter("Taal", "003"));
        main.SchrijfParameter("Taal", null, "003");
        Assert.Null(main.LeesParameter("Taal", "003"));
    }

    [Fact]
    public void UserSettingsFallBackToCompany001()
    {
        using var db = new SqlDB(Current("Gebruiker"));
        db.SchrijfParameter("Map", "/bedrijf");
        db.SchrijfParameter("Map", "/ander", "002");
        sGlobals.gm_Username = "piet";
        // Without a row of the user's own, the company 001 value is used, not the one for 002.
        Assert.Equal("/bedrijf", db.LeesGebruikersParameter("Map"));
        db.SchrijfGebruikersParameter("Map", "/piet");
        db.SchrijfGebruikersParameter("Map", "/piet2");
        Assert.Equal("/piet2", db.LeesGebruikersParameter("Map"));

        // Users are told apart by gm_Username.
        sGlobals.gm_Username = "jan";
        db.SchrijfGebruikersParameter("Map", "");
        Assert.Equal("", db.LeesGebruikersParameter("Map")); // an empty value is the user's own
        // Removing the user's own row brings back the company value.
        db.VerwijderGebruikersInstelling("Map");
        Assert.Equal("/bedrijf", db.LeesGebruikersParameter("Map"));
        db.SchrijfGebruikersParameter("Map", "/jan");

        sGlobals.gm_Username = "piet";
        Assert.Equal("/piet2", db.LeesGebruikersParameter("Map"));
        db.SchrijfGebruikersParameter("Map", null); // deletes the setting of every user
        Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM GebruikersInstellingen"));
        Assert.Equal("/bedrijf", db.LeesGebruikersParameter("Map"));
        // With the company value gone as well, the read gives null.
        db.SchrijfParameter("Map", null);
        Assert.Null(db.LeesGebruikersParameter("Map"));
    }

    [Fact]
    public void TerminalSettingsPerTerminal()
    {
        using var db = new SqlDB(Current("Terminal"));
        Guid terminal = Guid.NewGuid(), other = Guid.NewGuid();
        db.SchrijfHTInstelling(terminal, "Printer", "A");
        // Settings are kept per terminal, so this does not touch the first terminal's value.
        db.SchrijfHTInstelling(other, "Printer", "X");
        // An insert leaves Aangepast empty; only an overwrite fills it.
        Assert.Null(db.ExecuteScalar<object>("SELECT Aangepast FROM HTSettings WHERE TerminalID = ?", terminal) as DateTime?);
        db.SchrijfHTInstelling(terminal, "Printer", "B");
        Assert.Equal(("B", "X", null), (db.LeesHTInstelling(terminal, "Printer"), db.LeesHTInstelling(other, "Printer"), db.LeesHTInstelling(terminal, "Scanner")));
        Assert.IsType<DateTime>(db.ExecuteScalar<object>("SELECT Aangepast FROM HTSettings WHERE TerminalID = ?", terminal));

        // There is no delete here: a null value is a parameter without a value, the statement fails
        // and the failure is swallowed, so the setting stays.
        db.SchrijfHTInstelling(terminal, "Printer", null);
        Assert.Equal("B", db.LeesHTInstelling(terminal, "Printer"));
    }
}
