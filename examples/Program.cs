// Does the caller's part: points the library at a server, brings its schema up to date, then
// prints what a setting, an order and a purchase tier give back.
// Usage: dotnet run --project examples -- <server> <database> <user> <password>
using DORNEFEN.Calc.Orderberekeningen;
using DORNEFEN.Calc.PrijsBerekeningen;
using DORNEFEN.Core;
using DORNEFEN.Data;

var admin = new SqlAdmin(args[0], args[1], args[2], args[3], false, "001", "Voorbeeld");
sGlobals.gm_SqlAdmin = admin;
sGlobals.gm_CurrentAdmin = admin.Database;
sGlobals.gm_DBServer = admin.Servername;

// UpdateDB opens gm_AppPath + "\sql\...": on Linux those are file names that hold the backslashes,
// so the shipped scripts are laid out under such names in a folder of their own.
string sqlFolder = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "sql");
string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "voorbeeld")).FullName;
sGlobals.gm_AppPath = Path.Combine(folder, "app");
foreach (var file in Directory.GetFiles(sqlFolder, "*", SearchOption.AllDirectories))
    File.Copy(file, sGlobals.gm_AppPath + "\\sql\\" + Path.GetRelativePath(sqlFolder, file).Replace('/', '\\'), true);

using (var db = new SqlDB(admin))
{
    if (!db.OpenConnectie(false))
    {
        Console.WriteLine("Geen verbinding: " + db.ErrorMessage);
        return 1;
    }
    db.UpdateDB(status => Console.WriteLine(status));
    Console.WriteLine("Databaseversie: " + sGlobals.gm_DBVersie);

    db.SchrijfParameter("Voorbeeld", DateTime.Now.ToString("s"));
    Console.WriteLine("Instelling Voorbeeld: " + db.LeesParameter("Voorbeeld"));

    var staffelId = Guid.NewGuid();
    db.ExecuteNonQueryP("INSERT INTO PrijsStaffelInkoopRegels (StaffelID, PrijsVanaf, PrijsTM, FormuleKostprijs, FormuleVerkoopprijs1, FormuleVerkoopprijs2, FormuleVerkoopprijs3) VALUES (?, ?, ?, ?, ?, ?, ?)",
        staffelId, 0m, 100m, "@Inkoopprijs * 1.1", "@Kostprijs * 1.5", "@Kostprijs * 1.4", "@Kostprijs * 1.3");
    var staffel = new BerekenInkoopStaffel(admin);
    staffel.BerekenInkoopPrijzen(staffelId, 10m);
    Console.WriteLine($"Inkoopprijs 10: kostprijs {staffel.Kostprijs}, verkoopprijzen {staffel.Verkoopprijs1} / {staffel.Verkoopprijs2} / {staffel.Verkoopprijs3}");
}

var order = new OrderTotals();
order.AddAmount(10m, 5m, 0m, 0m, 0m, 9m, "E", "1", 21m, "E", "2", false);
order.AddAmount(20m, 2m, 0m, 0m, 0m, 21m, "E", "2", 21m, "E", "2", false);
foreach (string code in order.BtwCodes)
    Console.WriteLine($"Btw-code {code}: {order.BtwPercentage(code)}% over {order.BtwGrondslag(code)} = {order.BtwBedrag(code)}");
Console.WriteLine($"Totaal ex btw {order.TotaalBedragExBtwExKorting}, btw {order.TotaalBedragBtw}");
return 0;
