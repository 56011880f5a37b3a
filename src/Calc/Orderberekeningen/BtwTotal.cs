/*
 * Holds the amounts for one tax code and percentage of an order. Each amount is a decimal that
 * starts at zero and is read and written through a public property, and three arrays of six slots
 * hold per-levy amounts, tax on those amounts and their descriptions. The class does no arithmetic
 * of its own; it only stores what callers set, and BtwTotals keeps these objects under string keys
 * and int indexes.
 */
using System.Diagnostics;

namespace DORNEFEN.Calc.Orderberekeningen;

public class BtwTotal
{

    /// <summary>
    /// DebuggerBrowsable Never hides each backing field from the debugger, so every amount shows
    /// only once, under its property.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragGoederenBruto = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragExBtwExKorting = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtw = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragKorting = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragFustMeermalig = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragFustEenmalig = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwFustMeermalig = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwFustMeermaligRetour = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwFustEenmalig = 0;
    /// <summary>
    /// All three arrays start with six slots, amounts at 0 and descriptions at null; a setter can
    /// swap in an array of any length, so code that indexes them should check Length rather than
    /// assume six.
    /// </summary>
    public decimal[] BedragHeffing
    { get; set; } = new decimal[6];
    public decimal[] BedragBtwHeffing
    { get; set; } = new decimal[6];
    public string[] OmschrijvingHeffing
    { get; set; } = new string[6];
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragFusthuur = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwFusthuur = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragFustretour = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_bedragCommissie = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_bedragCommissieBtw = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragFustEenmaligVerrekening = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwFustEenmaligVerrekening = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragPvs = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragBtwpvs = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BedragEtiketTotaal = 0;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private decimal m_BasisBWTToeslag = 0;
    /// <summary>
    /// Set by the constructor with no null or format check.
    /// </summary>
    public string BtwCode { get; set; }
    /// <summary>
    /// Every amount property is a plain pass-through to its field: no rounding, range or sign
    /// check, so negative values are stored as given.
    /// </summary>
    public decimal BedragGoederenBruto { get => m_BedragGoederenBruto; set => m_BedragGoederenBruto = value; }
    public decimal BedragExBtwExKorting { get => m_BedragExBtwExKorting; set => m_BedragExBtwExKorting = value; }
    public decimal BedragBtw { get => m_BedragBtw; set => m_BedragBtw = value; }
    /// <summary>
    /// Unlike the amounts, the percentage has no backing field; its only initial value is the one
    /// passed to the constructor.
    /// </summary>
    public decimal PercBtw { get; set; }
    public decimal BedragKorting { get => m_BedragKorting; set => m_BedragKorting = value; }
    public decimal BedragFustMeermalig { get => m_BedragFustMeermalig; set => m_BedragFustMeermalig = value; }
    public decimal BedragFustEenmalig { get => m_BedragFustEenmalig; set => m_BedragFustEenmalig = value; }
    public decimal BedragBtwFustMeermalig { get => m_BedragBtwFustMeermalig; set => m_BedragBtwFustMeermalig = value; }
    public decimal BedragBtwFustMeermaligRetour { get => m_BedragBtwFustMeermaligRetour; set => m_BedragBtwFustMeermaligRetour = value; }
    public decimal BedragBtwFustEenmalig { get => m_BedragBtwFustEenmalig; set => m_BedragBtwFustEenmalig = value; }
    public decimal BedragFusthuur { get => m_BedragFusthuur; set => m_BedragFusthuur = value; }
    public decimal BedragBtwFusthuur { get => m_BedragBtwFusthuur; set => m_BedragBtwFusthuur = value; }
    public decimal BedragFustretour { get => m_BedragFustretour; set => m_BedragFustretour = value; }
    public decimal BedragCommissie { get => m_bedragCommissie; set => m_bedragCommissie = value; }
    public decimal BedragCommissieBtw { get => m_bedragCommissieBtw; set => m_bedragCommissieBtw = value; }
    public decimal BedragFustEenmaligVerrekening { get => m_BedragFustEenmaligVerrekening; set => m_BedragFustEenmaligVerrekening = value; }
    public decimal BedragBtwFustEenmaligVerrekening { get => m_BedragBtwFustEenmaligVerrekening; set => m_BedragBtwFustEenmaligVerrekening = value; }
    public decimal BedragPvs { get => m_BedragPvs; set => m_BedragPvs = value; }
    public decimal BedragBtwpvs { get => m_BedragBtwpvs; set => m_BedragBtwpvs = value; }
    public decimal BedragEtiketTotaal { get => m_BedragEtiketTotaal; set => m_BedragEtiketTotaal = value; }
    public decimal BasisBWTToeslag { get => m_BasisBWTToeslag; set => m_BasisBWTToeslag = value; }

    /// <summary>
    /// Only the code and percentage are set here; every other amount stays at zero until a caller
    /// sets it.
    /// </summary>
    public BtwTotal(string btwCode, decimal btwPercentage)
    {
        BtwCode = btwCode;
        PercBtw = btwPercentage;
    }


}
