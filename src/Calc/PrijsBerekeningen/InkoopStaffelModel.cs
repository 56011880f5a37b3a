/*
 * Holds an ID, two decimal bounds, PrijsVanaf and PrijsTM, and four formula strings for cost and
 * the three sales prices; it has no logic or checks.
 */
using System;

namespace DORNEFEN.Calc.PrijsBerekeningen;

public class InkoopStaffelModel
{
    public Guid StaffelID { get; set; }

    public decimal PrijsVanaf { get; set; }

    public decimal PrijsTM { get; set; }

    public string FormuleKostprijs { get; set; }

    public string FormuleVerkoopprijs1 { get; set; }

    public string FormuleVerkoopprijs2 { get; set; }

    public string FormuleVerkoopprijs3 { get; set; }
}
