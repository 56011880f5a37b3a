using DORNEFEN.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace DORNEFEN.Tests.Data;

public class ExportToExcelTests(SqlServerFixture sql) : DataTestBase(sql)
{
    [Fact]
    public void WritesHeaderAndValuesToAnXlsFile()
    {
        using var db = new SqlDB(Sql.NewDatabase("Export", false));
        db.ExecuteNonQuery("CREATE TABLE Regel (Nr INT, Omschrijving NVARCHAR(50), Bedrag DECIMAL(18,2), Datum DATETIME)");
        db.ExecuteNonQueryP("INSERT INTO Regel VALUES (?, ?, ?, ?), (?, ?, ?, ?)", 1, "Appel", 1.5m, new DateTime(2024, 5, 6), 2, null, null, null);
        using var table = db.ExecuteTable("SELECT Nr, Omschrijving, Bedrag, Datum FROM Regel ORDER BY Nr");
        string file = Path.Combine(Sql.Folder, "Voorraadoverzicht per artikelgroep.xls");
        // The file already exists with other content. The export has to replace it, or the
        // workbook below could not be read.
        File.WriteAllText(file, "oud");

        Assert.True(table.ExportToExcel(file));
        using (var stream = File.OpenRead(file))
        {
            var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            // The sheet name comes from the file name without its extension.
            Assert.Equal("Voorraadoverzicht per artikelgr", sheet.SheetName); // a sheet name holds 31 characters
            Assert.Equal(["Nr", "Omschrijving", "Bedrag", "Datum"], sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
            var appel = sheet.GetRow(1);
            Assert.Equal(1d, appel.GetCell(0).NumericCellValue);
            Assert.Equal("Appel", appel.GetCell(1).StringCellValue);
            Assert.Equal(1.50m.ToString(), appel.GetCell(2).StringCellValue); // a decimal goes in as text
            Assert.Equal(new DateTime(2024, 5, 6), appel.GetCell(3).DateCellValue);
            Assert.Equal(2d, sheet.GetRow(2).GetCell(0).NumericCellValue);
            // Null values still get cells, but they are blank.
            Assert.All(sheet.GetRow(2).Cells.Skip(1), c => Assert.Equal(CellType.Blank, c.CellType));
            // LastRowNum is zero-based: a header plus two rows gives 2.
            Assert.Equal(2, sheet.LastRowNum);
        }

        // An empty table writes nothing and reports false.
        Assert.False(new SqlTable().ExportToExcel(file));
    }
}
