/*
 * Declares a contract with one method that takes a staffel id, an inkoopprijs and an optional
 * karrentoeslag, and four read-only decimal price properties.
 */
using DORNEFEN.Core.Extensions;
using DORNEFEN.Data;
using DORNEFEN.Extensions;

namespace DORNEFEN.Calc.PrijsBerekeningen
{
    // Interface voor Kostprijscalculatie
    public interface IBerekenInkoopStaffel
    {
        /// <summary>
        /// karrentoeslag defaults to 0m when callers omit it.
        /// </summary>
        void BerekenInkoopPrijzen(Guid staffelId, decimal inkoopprijs, decimal karrentoeslag = 0m);
        decimal Kostprijs { get; }
        decimal Verkoopprijs1 { get; }
        decimal Verkoopprijs2 { get; }
        decimal Verkoopprijs3 { get; }       
    }    
}
