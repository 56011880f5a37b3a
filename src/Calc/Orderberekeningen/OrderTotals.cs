/*
 * Builds order totals per btw code, keeping one BtwTotal bucket for each code in _btwTotals. Every
 * Add and Subtract method first runs CalcLine, which writes the amounts for one line into the
 * Regel* properties, and then adds or subtracts those amounts in the bucket for the code, creating
 * the bucket if needed. The Totaal* properties sum one field over all buckets, and the keyed
 * getters read a single bucket. The Regel* properties are shared state that each call overwrites.
 * So AddAmountToeslag and SubtractAmountToeslag must follow the AddAmount or SubtractAmount call
 * for the same line, and PercentageFactuurCommissie must be set before lines are added for
 * commission to be booked.
 */
using System;
using System.Collections;
using System.Linq;

namespace DORNEFEN.Calc.Orderberekeningen;

/// <summary>
/// Holds the running order totals plus the amounts of the line calculated last. Buckets are looked
/// up by string key and also walked by integer index.
/// </summary>
public class OrderTotals
{
    /// <summary>
    /// Backing fields for the freely settable BedragEtiket, BedragTraySticker, BedragPrint and
    /// BasisBTWToeslag properties. No total in this class reads them.
    /// </summary>
    private decimal _bedragEtiket;
    private decimal _bedragTraySticker;
    private decimal _bedragPrint;
    private decimal _basisBtwToeslag;
    /// <summary>
    /// Buckets keyed by btw code. Codes passed through AddAmount, SubtractAmount and the Add*
    /// methods are stored trimmed and left-padded to three characters.
    /// </summary>
    private readonly BtwTotals _btwTotals;
    /// <summary>
    /// Chooses the discount branch for non-exclusive lines in CalcLine. It is fixed for the life of
    /// the instance once the constructor has read it.
    /// </summary>
    private readonly bool _kortingInclusiefBtw = false;

    public OrderTotals()
    {
        _btwTotals = new BtwTotals();
        PercentageFactuurCommissie = decimal.Zero;
        // Reads the global setting once, so changing Core.sGlobals.gm_KortingsBerekening later has
        // no effect on an existing instance.
        _kortingInclusiefBtw = Core.sGlobals.gm_KortingsBerekening == "I";
    }

    /// <summary>
    /// Removes all buckets. The Regel* values and the percentage properties keep their values;
    /// ResetRegelTotalen clears the line values.
    /// </summary>
    public void Clear()
    {
        this._btwTotals.Clear();
    }

    /// <summary>
    /// Books a single amount as levy number heffing. The line is computed as one unit with no
    /// discount or fust. Optionally, a surcharge is booked on a second code.
    /// </summary>
    public void AddHeffing(decimal amount, decimal btwPercentage, string btwType,
        string btwCode, int heffing, string omschrijving, decimal toeslagBtwPercentage, string toeslagBtwType, string toeslagBtwCode, bool toeslagRde)
    {
        // Trims and then pads to three characters, so "7" and " 7 " both become the key "  7".
        // Codes longer than three characters are kept as trimmed.
        btwCode = btwCode.Trim().PadLeft(3, ' ');
        // Quantity 1, discount 0 and no fust, so RegelBedragExBtwExKorting is the amount itself
        // (rounded) or the amount net of btw, depending on btwType.
        CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null);
        BtwTotal btwTotal;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        // heffing indexes the levy arrays of the bucket and must lie within their length, or the
        // array access throws.
        btwTotal.BedragHeffing[heffing] += this.RegelBedragExBtwExKorting;
        btwTotal.BedragBtwHeffing[heffing] += this.RegelBedragBtw;
        // The description is overwritten rather than accumulated, so the last call for a given
        // code and levy number decides the text.
        btwTotal.OmschrijvingHeffing[heffing] = omschrijving;

        // toeslagBtwCode is used as a key exactly as passed, without the trim and pad applied to
        // btwCode. It only finds an existing bucket whose key has the same form.
        if (toeslagRde && !String.IsNullOrEmpty(toeslagBtwCode))
        {
            if (_btwTotals.ContainsKey(toeslagBtwCode))
                btwTotal = _btwTotals[toeslagBtwCode];
            else
            {
                btwTotal = new BtwTotal(toeslagBtwCode, toeslagBtwPercentage);
                this._btwTotals.Add(toeslagBtwCode, btwTotal);
            }

            // The surcharge base is the net line amount. Its btw is that base times the surcharge
            // percentage, for example 50.00 at 9 gives 4.50.
            RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting;
            RegelBedragBtwToeslag = RegelBedragExBtwExKorting * (toeslagBtwPercentage / 100);


            // The base goes to BasisBWTToeslag, which TotaalBedragBtw includes. The surcharge btw
            // itself is added to the levy btw slot of the surcharge bucket.
            btwTotal.BasisBWTToeslag += this.RegelBedragBasisBTWToeslag;
            btwTotal.BedragBtwHeffing[heffing] += this.RegelBedragBtwToeslag;
        }
    }

    /// <summary>
    /// Books one container-hire amount under btwCode. With toeslagRde set and a surcharge code
    /// present, it adds surcharge btw to the hire btw of the surcharge bucket.
    /// </summary>
    public void AddFusthuur(decimal amount, decimal btwPercentage, string btwType,
        string btwCode, decimal toeslagBtwPercentage, string toeslagBtwType, string toeslagBtwCode, bool toeslagRde)
    {
        btwCode = btwCode.Trim().PadLeft(3, ' ');
        CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null);
        BtwTotal btwTotal;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        // These fields are read back by BedragFusthuur and BedragBtwFusthuur and are included in
        // BtwGrondslag.
        btwTotal.BedragFusthuur += this.RegelBedragExBtwExKorting;
        btwTotal.BedragBtwFusthuur += this.RegelBedragBtw;
        if (toeslagRde && !String.IsNullOrEmpty(toeslagBtwCode))
        {
            if (_btwTotals.ContainsKey(toeslagBtwCode))
                btwTotal = _btwTotals[toeslagBtwCode];
            else
            {
                btwTotal = new BtwTotal(toeslagBtwCode, toeslagBtwPercentage);
                this._btwTotals.Add(toeslagBtwCode, btwTotal);
            }

            RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting;
            RegelBedragBtwToeslag = RegelBedragExBtwExKorting * (toeslagBtwPercentage / 100);

            // In this method the surcharge touches only BedragBtwFusthuur.
            // RegelBedragBasisBTWToeslag is set on the property but not added to any bucket.
            btwTotal.BedragBtwFusthuur += this.RegelBedragBtwToeslag;
        }
    }

    /// <summary>
    /// Books a one-off container settlement amount under btwCode, in the same way as AddFusthuur
    /// but on the FustEenmaligVerrekening fields.
    /// </summary>
    public void AddEenmaligFustVerrekening(decimal amount, decimal btwPercentage, string btwType,
        string btwCode, decimal toeslagBtwPercentage, string toeslagBtwType, string toeslagBtwCode, bool toeslagRde)
    {
        btwCode = btwCode.Trim().PadLeft(3, ' ');
        CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null);
        BtwTotal btwTotal;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        btwTotal.BedragFustEenmaligVerrekening += this.RegelBedragExBtwExKorting;
        btwTotal.BedragBtwFustEenmaligVerrekening += this.RegelBedragBtw;
        // The surcharge branch depends only on toeslagRde. Here toeslagBtwCode is not checked for
        // null or empty before it is used as a key.
        if (toeslagRde)
        {
            if (_btwTotals.ContainsKey(toeslagBtwCode))
                btwTotal = _btwTotals[toeslagBtwCode];
            else
            {
                btwTotal = new BtwTotal(toeslagBtwCode, toeslagBtwPercentage);
                this._btwTotals.Add(toeslagBtwCode, btwTotal);
            }

            RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting;
            RegelBedragBtwToeslag = RegelBedragExBtwExKorting * (toeslagBtwPercentage / 100);

            btwTotal.BedragBtwFustEenmaligVerrekening += this.RegelBedragBtwToeslag;
        }
    }

    /// <summary>
    /// Books an amount on the Pvs fields of the bucket for btwCode. TotaalBedragPvs does not read
    /// these fields; it works from PercentagePvs.
    /// </summary>
    public void AddPvs(decimal amount, decimal btwPercentage, string btwType, string btwCode,
        decimal toeslagBtwPercentage, string toeslagBtwType, string toeslagBtwCode, bool toeslagRde)
    {
        btwCode = btwCode.Trim().PadLeft(3, ' ');
        CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null);
        BtwTotal btwTotal;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        btwTotal.BedragPvs += this.RegelBedragExBtwExKorting;
        btwTotal.BedragBtwpvs += this.RegelBedragBtw;
        // The surcharge btw goes into BedragBtwpvs of the surcharge bucket, again keyed by
        // toeslagBtwCode as passed.
        if (toeslagRde)
        {
            if (_btwTotals.ContainsKey(toeslagBtwCode))
                btwTotal = _btwTotals[toeslagBtwCode];
            else
            {
                btwTotal = new BtwTotal(toeslagBtwCode, toeslagBtwPercentage);
                this._btwTotals.Add(toeslagBtwCode, btwTotal);
            }

            RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting;
            RegelBedragBtwToeslag = RegelBedragExBtwExKorting * (toeslagBtwPercentage / 100);
            btwTotal.BedragBtwpvs += this.RegelBedragBtwToeslag;
        }
    }


    /// <summary>
    /// Books a label total under btwCode. Only the net amount is stored, with no separate btw
    /// field.
    /// </summary>
    public void AddEtiketTotaal(decimal amount, decimal btwPercentage, string btwType, string btwCode,
        decimal toeslagBtwPercentage, string toeslagBtwType, string toeslagBtwCode, bool toeslagRde)
    {
        btwCode = btwCode.Trim().PadLeft(3, ' ');
        CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null);
        BtwTotal btwTotal;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        // Counts in TotaalBedragEtiket, in BtwGrondslag and in the basis of TotaalBedragBtw.
        btwTotal.BedragEtiketTotaal += this.RegelBedragExBtwExKorting;
        if (toeslagRde)
        {
            // Label totals book no VAT amount per code; their VAT, and the surcharge VAT over the
            // base booked below, only come out of TotaalBedragBtw through the percentage.
            if (_btwTotals.ContainsKey(toeslagBtwCode))
                btwTotal = _btwTotals[toeslagBtwCode];
            else
            {
                btwTotal = new BtwTotal(toeslagBtwCode, toeslagBtwPercentage);
                this._btwTotals.Add(toeslagBtwCode, btwTotal);
            }

            RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting;
            RegelBedragBtwToeslag = RegelBedragExBtwExKorting * (toeslagBtwPercentage / 100);
            btwTotal.BasisBWTToeslag += this.RegelBedragBasisBTWToeslag;

            // The surcharge base is taken above; this second CalcLine call then zeroes the line values.
            CalcLine(amount, 1, 0, 0, 0, btwPercentage, btwType, 0, null, 0, true);
        }
    }

    /// <summary>
    /// Zeroes the hire amount and its btw in every bucket. The buckets themselves and their other
    /// fields stay.
    /// </summary>
    public void ClearFusthuur()
    {
        // Each bucket is read by index, changed and written back at the same index.
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            btwTotal.BedragFusthuur = 0M;
            btwTotal.BedragBtwFusthuur = 0M;
            this._btwTotals[index] = btwTotal;
        }
    }

    public void ClearEenmaligFustVerrekening()
    {
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            btwTotal.BedragFustEenmaligVerrekening = 0M;
            btwTotal.BedragBtwFustEenmaligVerrekening = 0M;
            this._btwTotals[index] = btwTotal;
        }
    }

    public void ClearPvs()
    {
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            btwTotal.BedragPvs = 0M;
            btwTotal.BedragBtwpvs = 0M;
            this._btwTotals[index] = btwTotal;
        }
    }

    /// <summary>
    /// Zeroes one levy slot in every bucket. heffing must be a valid index for the levy arrays. The
    /// descriptions are left unchanged.
    /// </summary>
    public void ClearHeffing(int heffing)
    {
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            btwTotal.BedragHeffing[heffing] = 0M;
            btwTotal.BedragBtwHeffing[heffing] = 0M;
            this._btwTotals[index] = btwTotal;
        }
    }

    /// <summary>
    /// Zeroes every levy slot in every bucket, using each bucket's own array length.
    /// </summary>
    public void ClearHeffingen()
    {
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            // The loop bound comes from BedragHeffing, and the same index is used on
            // BedragBtwHeffing, so both arrays need at least that length.
            for (int heffingIndex = 0; heffingIndex < btwTotal.BedragHeffing.Length; ++heffingIndex)
            {
                btwTotal.BedragHeffing[heffingIndex] = 0M;
                btwTotal.BedragBtwHeffing[heffingIndex] = 0M;
            }

            this._btwTotals[index] = btwTotal;
        }
    }

    /// <summary>
    /// Zeroes only BedragEtiketTotaal. Surcharge bases booked by AddEtiketTotaal in BasisBWTToeslag
    /// remain.
    /// </summary>
    public void ClearEtiketTotaal()
    {
        for (int index = 0; index < this._btwTotals.Count; ++index)
        {
            BtwTotal btwTotal = this._btwTotals[index];
            btwTotal.BedragEtiketTotaal = 0M;
            this._btwTotals[index] = btwTotal;
        }
    }

    /// <summary>
    /// Reverses AddAmountToeslag for the line held in the Regel* properties. It must therefore run
    /// right after the CalcLine of the line being removed.
    /// </summary>
    public void SubtractAmountToeslag(string btwCode, string btwType, decimal btwPercentage, string fustbtwCode,
        string fustbtwType, decimal fustbtwPercentage)
    {
        BtwTotal btwTotal;
        // The fust part runs only for a non-empty fust code. That code and btwCode are used as
        // keys exactly as passed, with no padding.
        if (!String.IsNullOrEmpty(fustbtwCode))
        {
            if (_btwTotals.ContainsKey(fustbtwCode))
                btwTotal = _btwTotals[fustbtwCode];
            else
            {
                btwTotal = new BtwTotal(fustbtwCode, fustbtwPercentage);
                this._btwTotals.Add(fustbtwCode, btwTotal);
            }

            // RegelBedragFustBtwToeslag is only stored on the property. No bucket receives it.
            RegelBedragFustBtwToeslag = RegelBedragFust * (btwPercentage / 100);
            btwTotal.BasisBWTToeslag -= RegelBedragFust;
        }

        // A null btwCode skips the goods part. An empty string is still used as a key.
        if (btwCode == null)
            return;

        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        // The base is the net line amount minus the discount, for example 30.00 − 3.00 = 27.00,
        // which is taken off BasisBWTToeslag.
        RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting - RegelBedragKorting;
        RegelBedragBtwToeslag = (RegelBedragExBtwExKorting - RegelBedragKorting) * (btwPercentage / 100);

        btwTotal.BasisBWTToeslag -= RegelBedragBasisBTWToeslag;
    }

    /// <summary>
    /// Mirror of SubtractAmountToeslag. It adds RegelBedragFust and the discounted net amount of
    /// the line last computed to the BasisBWTToeslag of the fust and goods buckets.
    /// </summary>
    public void AddAmountToeslag(string btwCode, string btwType, decimal btwPercentage, string fustbtwCode,
        string fustbtwType, decimal fustbtwPercentage)
    {
        BtwTotal btwTotal;
        if (!String.IsNullOrEmpty(fustbtwCode))
        {
            if (_btwTotals.ContainsKey(fustbtwCode))
                btwTotal = _btwTotals[fustbtwCode];
            else
            {
                btwTotal = new BtwTotal(fustbtwCode, fustbtwPercentage);
                this._btwTotals.Add(fustbtwCode, btwTotal);
            }

            // Stored for callers only. The bucket receives the fust amount itself as base, not
            // this btw.
            RegelBedragFustBtwToeslag = RegelBedragFust * (btwPercentage / 100);
            btwTotal.BasisBWTToeslag += RegelBedragFust;
        }

        // With a null btwCode only the fust base is booked.
        if (btwCode == null)
            return;
        if (_btwTotals.ContainsKey(btwCode))
            btwTotal = _btwTotals[btwCode];
        else
        {
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            this._btwTotals.Add(btwCode, btwTotal);
        }

        // Uses the Regel* values of the preceding CalcLine, so AddAmount must run first for the
        // same line.
        RegelBedragBasisBTWToeslag = RegelBedragExBtwExKorting - RegelBedragKorting;
        RegelBedragBtwToeslag = (RegelBedragExBtwExKorting - RegelBedragKorting) * (btwPercentage / 100);
        btwTotal.BasisBWTToeslag += RegelBedragBasisBTWToeslag;
    }


    /// <summary>
    /// Adds one order line: its goods, discount, btw and commission go to the btwCode bucket, and
    /// its fust goes to the fustBtwCode bucket. Either part is skipped when its code is null.
    /// </summary>
    public void AddAmount(decimal amount, decimal aantal, decimal korting, decimal aantalFust, decimal fustPrijs,
        decimal btwPercentage, string btwType, string btwCode, decimal fustBtwPercentage, string fustBtwType,
        string fustBtwCode, bool eenmaligFust, decimal zendKosten = 0)

    {
        BtwTotal btwTotal;
        // Both codes are normalised to three characters. A null stays null thanks to the
        // null-conditional operator.
        btwCode = btwCode?.Trim().PadLeft(3, ' ');
        fustBtwCode = fustBtwCode?.Trim().PadLeft(3, ' ');
        // All Regel* values used below come from this call, with zendKosten added to the gross
        // amount.
        CalcLine(amount, aantal, korting, aantalFust, fustPrijs, btwPercentage, btwType, fustBtwPercentage, fustBtwType,
            zendKosten);
        // A fust code that is blank after trimming books no fust, even though CalcLine still
        // computed a fust amount.
        if (fustBtwCode != null && !fustBtwCode.Trim().Equals(string.Empty))
        {
            if (_btwTotals.ContainsKey(fustBtwCode))
                btwTotal = _btwTotals[fustBtwCode];
            else
            {
                btwTotal = new BtwTotal(fustBtwCode, fustBtwPercentage);
                this._btwTotals.Add(fustBtwCode, btwTotal);
            }

            // The bucket percentage is overwritten with the fust percentage on every fust line.
            // The last call therefore sets PercBtw for a code shared by goods and fust.
            btwTotal.PercBtw = fustBtwPercentage;
            // One-off fust wins over the sign check. Otherwise a negative aantalFust counts as
            // returned fust, for example −2 × 1.50 = −3.00 into BedragFustretour, and anything
            // else counts as outgoing.
            if (eenmaligFust)
            {
                btwTotal.BedragFustEenmalig += this.RegelBedragFust;
                btwTotal.BedragBtwFustEenmalig += this.RegelBedragFustBtw;
            }
            else if (aantalFust < 0M)
            {
                btwTotal.BedragFustretour += this.RegelBedragFust;
                btwTotal.BedragBtwFustMeermaligRetour += this.RegelBedragFustBtw;
            }
            else
            {
                btwTotal.BedragFustMeermalig += this.RegelBedragFust;
                btwTotal.BedragBtwFustMeermalig += this.RegelBedragFustBtw;
            }
        }

        // A new goods bucket takes btwPercentage. An existing bucket keeps its current PercBtw.
        if (btwCode != null)
        {
            // The fresh instance is only used when the code is not yet present; otherwise it is
            // replaced by the stored bucket.
            btwTotal = new BtwTotal(btwCode, btwPercentage);
            if (_btwTotals.ContainsKey(btwCode))
                btwTotal = _btwTotals[btwCode];
            else
                this._btwTotals.Add(btwCode, btwTotal);

            btwTotal.BedragGoederenBruto += this.RegelBedragGoederen;
            btwTotal.BedragExBtwExKorting += this.RegelBedragExBtwExKorting;
            btwTotal.BedragKorting += this.RegelBedragKorting;
            btwTotal.BedragBtw += this.RegelBedragBtw;

            // Commission is booked per line and per code only when the percentage is non-zero at
            // the moment of the call, for example (30.00 − 3.00) × 2% = 0.54.
            if (this.PercentageFactuurCommissie != 0M)
            {
                btwTotal.BedragCommissie +=
                    (this.RegelBedragExBtwExKorting - this.RegelBedragKorting) *
                    (this.PercentageFactuurCommissie / 100M);
                btwTotal.BedragCommissieBtw += this.RegelBedragBtw * (this.PercentageFactuurCommissie / 100M);
            }
        }
    }

    /// <summary>
    /// Undoes AddAmount for one line. It only touches buckets that already exist and never creates
    /// one.
    /// </summary>
    public void SubtractAmount(decimal amount, decimal aantal, decimal korting, decimal aantalFust, decimal fustPrijs,
        decimal btwPercentage, string btwType, string btwCode, decimal fustBtwPercentage, string fustBtwType,
        string fustBtwCode, bool eenmaligFust, decimal zendKosten = 0)
    {
        BtwTotal btwTotal;

        // If btwCode is given but has no bucket, the method returns before CalcLine. The Regel*
        // values then still hold the previous line and nothing is subtracted.
        if (btwCode != null)
        {
            btwCode = btwCode.Trim().PadLeft(3, ' ');

            if (!_btwTotals.ContainsKey(btwCode))
                return;
        }

        // Recomputes the line with the same inputs as AddAmount, so the same amounts are taken off
        // again.
        CalcLine(amount, aantal, korting, aantalFust, fustPrijs, btwPercentage, btwType, fustBtwPercentage, fustBtwType,
            zendKosten);
        fustBtwCode = fustBtwCode?.Trim().PadLeft(3, ' ');
        // The fust part is skipped when its bucket does not exist, and it uses the same three-way
        // split as AddAmount.
        if (fustBtwCode != null && !fustBtwCode.Trim().Equals(string.Empty) &&
            _btwTotals.ContainsKey(fustBtwCode))
        {
            btwTotal = _btwTotals[fustBtwCode];
            if (eenmaligFust)
            {
                btwTotal.BedragFustEenmalig -= this.RegelBedragFust;
                btwTotal.BedragBtwFustEenmalig -= this.RegelBedragFustBtw;
            }
            else if (aantalFust < 0M)
            {
                btwTotal.BedragFustretour -= this.RegelBedragFust;
                btwTotal.BedragBtwFustMeermaligRetour -= this.RegelBedragFustBtw;
            }
            else
            {
                btwTotal.BedragFustMeermalig -= this.RegelBedragFust;
                btwTotal.BedragBtwFustMeermalig -= this.RegelBedragFustBtw;
            }
        }

        // With a null btwCode only the fust part is reversed.
        if (btwCode == null)
            return;
        // The bucket is known to exist because of the check before CalcLine.
        btwTotal = _btwTotals[btwCode];
        btwTotal.BedragGoederenBruto -= this.RegelBedragGoederen;
        btwTotal.BedragExBtwExKorting -= this.RegelBedragExBtwExKorting;
        btwTotal.BedragKorting -= this.RegelBedragKorting;
        btwTotal.BedragBtw -= this.RegelBedragBtw;

        if (this.PercentageFactuurCommissie != 0M)
        {
            btwTotal.BedragCommissie -=
                (this.RegelBedragExBtwExKorting - this.RegelBedragKorting) *
                (this.PercentageFactuurCommissie / 100M);
            btwTotal.BedragCommissieBtw -= this.RegelBedragBtw * (this.PercentageFactuurCommissie / 100M);
        }
    }

    /// <summary>
    /// Computes the amounts of one line into the Regel* properties. btwType selects how btw is
    /// derived, _kortingInclusiefBtw selects the discount order for non-exclusive lines, and
    /// btwtoeslagRde zeroes every result at the end.
    /// </summary>
    private void CalcLine(decimal amount, decimal aantal, decimal korting, decimal aantalFust,
        decimal fustPrijs, decimal btwPercentage, string btwType, decimal fustBtwPercentage, string fustBtwType, decimal zendKosten = 0, bool btwtoeslagRde = false)
    {
        // Gross line amount, for example 10.00 × 3 + 5.00 shipping = 35.00.
        decimal bruto = amount * aantal + zendKosten;
        // Exclusive prices: btw is added on top of the discounted net amount. For example, a gross
        // of 30.00 with 10% discount at 21% gives net 30.00, discount 3.00 and btw 27.00 × 0.21 =
        // 5.67.
        if (btwType == Core.sGlobals.BtwType_Exclusief)
        {
            this.RegelBedragExBtwExKorting = Math.Round(bruto, 2, MidpointRounding.AwayFromZero);
            this.RegelBedragKorting = this.RegelBedragExBtwExKorting * (korting / 100M);
            this.RegelBedragBtw = (this.RegelBedragExBtwExKorting - this.RegelBedragKorting) * (btwPercentage / 100M);
            this.RegelBedragFust = aantalFust * fustPrijs;
        }
        else
        {
            // Any btwType other than the exclusive one is treated as a price that already contains
            // btw.
            if (_kortingInclusiefBtw)
            {
                this.RegelBedragKorting = bruto * (korting / 100M);

                // The discount is taken from the gross first and btw is extracted from the rest.
                // For example, 121.00 with 10% discount gives discount 12.10, btw 108.90 / 121 ×
                // 21 = 18.90 and net 121.00 − 18.90 = 102.10.
                this.RegelBedragBtw = (bruto - this.RegelBedragKorting) / (100M + btwPercentage) * btwPercentage;
                this.RegelBedragBtw = Math.Round(this.RegelBedragBtw, 5,
                    MidpointRounding.AwayFromZero);

                // Here the net amount still contains the discount, which is held separately in
                // RegelBedragKorting.
                this.RegelBedragExBtwExKorting = bruto - this.RegelBedragBtw;
            }
            else
            {
                // Btw is extracted from the undiscounted gross, for example 121.00 / 121 × 21 =
                // 21.00, which makes the net amount 100.00.
                this.RegelBedragBtw = bruto / (100M + btwPercentage) * btwPercentage;
                this.RegelBedragBtw = Math.Round(this.RegelBedragBtw, 2,
                    MidpointRounding.AwayFromZero);

                this.RegelBedragExBtwExKorting = bruto - this.RegelBedragBtw;
                this.RegelBedragKorting = this.RegelBedragExBtwExKorting * (korting / 100M);
                this.RegelBedragKorting = Math.Round(this.RegelBedragKorting, 2,
                    MidpointRounding.AwayFromZero);
                // The extracted btw is then reduced by the discount percentage. With 10%, 21.00
                // becomes 18.90 while the discount is 10.00.
                this.RegelBedragBtw = this.RegelBedragBtw - this.RegelBedragBtw * (korting / 100M);
                this.RegelBedragBtw = Math.Round(this.RegelBedragBtw, 2,
                    MidpointRounding.AwayFromZero);
            }

            this.RegelBedragFust = aantalFust * fustPrijs;
        }

        // A unit price after discount, not multiplied by aantal. For example, 10.00 with 10% gives
        // 9.00.
        this.RegelNettoPrijs = amount * (1M - korting / 100M);
        this.RegelBedragGoederen = bruto;
        // A null, empty or unknown fust type leaves RegelBedragFustBtw unassigned here, so it
        // keeps the value left by the previous call.
        if (fustBtwType != null && !fustBtwType.Equals(string.Empty))
            switch (fustBtwType)
            {
                case Core.sGlobals.BtwType_Inclusief:
                    // An inclusive fust amount is split, for example 12.10 at 21% into btw 2.10
                    // and net fust 10.00.
                    this.RegelBedragFustBtw = this.RegelBedragFust / (100M + fustBtwPercentage) * fustBtwPercentage;
                    this.RegelBedragFust -= this.RegelBedragFustBtw;
                    break;
                case Core.sGlobals.BtwType_Exclusief:
                    this.RegelBedragFustBtw = this.RegelBedragFust * (fustBtwPercentage / 100M);
                    break;
            }

        // Final rounding: btw to four decimals. After this, exclusive net amounts round to two
        // decimals and the rest to five.
        this.RegelBedragBtw = Math.Round(this.RegelBedragBtw, 4, MidpointRounding.AwayFromZero);
        this.RegelBedragFustBtw = Math.Round(this.RegelBedragFustBtw, 4, MidpointRounding.AwayFromZero);
        if (btwType == Core.sGlobals.BtwType_Exclusief)
        {
            this.RegelBedragExBtwExKorting = Math.Round(this.RegelBedragExBtwExKorting, 2,
                MidpointRounding.AwayFromZero);
            this.RegelBedragKorting = Math.Round(this.RegelBedragKorting, 2, MidpointRounding.AwayFromZero);
            this.RegelBedragFust = Math.Round(this.RegelBedragFust, 2, MidpointRounding.AwayFromZero);
        }
        else
        {
            this.RegelBedragExBtwExKorting = Math.Round(this.RegelBedragExBtwExKorting, 5,
                MidpointRounding.AwayFromZero);
            this.RegelBedragKorting = Math.Round(this.RegelBedragKorting, 5, MidpointRounding.AwayFromZero);
            this.RegelBedragFust = Math.Round(this.RegelBedragFust, 5, MidpointRounding.AwayFromZero);
        }

        // Used by AddEtiketTotaal's second call, which leaves every line value at zero after the
        // surcharge base has been taken.
        if (btwtoeslagRde)
        {
            this.RegelBedragExBtwExKorting = 0;
            this.RegelBedragKorting = 0;
            this.RegelBedragFust = 0;

            this.RegelNettoPrijs = 0;

            this.RegelBedragGoederen = 0;

            this.RegelBedragBtw = 0;
            this.RegelBedragFustBtw = 0;
        }
    }

    /// <summary>
    /// Net amount of the line last computed. It is overwritten by every CalcLine call and read by
    /// the Add and Subtract methods and by callers right after them.
    /// </summary>
    public decimal RegelBedragExBtwExKorting { get; private set; }

    public decimal RegelBedragBtw { get; private set; }

    public decimal RegelBedragBtwToeslag { get; private set; }

    public decimal RegelBedragKorting { get; private set; }

    /// <summary>
    /// Fust amount of the last line, net of btw for inclusive fust types. It is negative for
    /// returned fust.
    /// </summary>
    public decimal RegelBedragFust { get; private set; }

    public decimal RegelBedragFustBtw { get; private set; }

    /// <summary>
    /// Set by the surcharge methods only. No bucket or total reads it.
    /// </summary>
    public decimal RegelBedragFustBtwToeslag { get; private set; }

    public decimal RegelNettoPrijs { get; private set; }

    public decimal RegelBedragGoederen { get; private set; }

    /// <summary>
    /// Surcharge base from the last surcharge call. The bucket field BasisBWTToeslag holds the
    /// booked sum.
    /// </summary>
    public decimal RegelBedragBasisBTWToeslag { get; private set; }

    /// <summary>
    /// Zeroes every Regel* value, including the surcharge ones that CalcLine does not set. The
    /// buckets are left unchanged.
    /// </summary>
    public void ResetRegelTotalen()
    {
        this.RegelBedragExBtwExKorting = 0M;
        this.RegelBedragBtw = 0M;
        this.RegelBedragKorting = 0M;
        this.RegelBedragFust = 0M;
        this.RegelBedragFustBtw = 0M;
        this.RegelNettoPrijs = 0M;
        this.RegelBedragGoederen = 0M;
        this.RegelBedragBtwToeslag = 0M;
        this.RegelBedragFustBtwToeslag = 0M;
        this.RegelBedragBasisBTWToeslag = 0M;
    }

    /// <summary>
    /// Sum over all buckets of the undiscounted net goods amounts. The discount is summed
    /// separately in TotaalBedragKorting.
    /// </summary>
    public decimal TotaalBedragExBtwExKorting
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragExBtwExKorting;
            return totaal;
        }
    }

    public decimal TotaalBedragGoederenBruto
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragGoederenBruto;
            return totaal;
        }
    }

    /// <summary>
    /// Btw is computed per bucket from its summed basis and its own percentage, not from the booked
    /// line btw amounts. For example, net 100.00, discount 10.00 and 21% give 18.90.
    /// </summary>
    public decimal TotaalBedragBtw
    {
        get
        {
            decimal totaal = 0.0M;
            for (int i = 0; i < this._btwTotals.Count; ++i)
            {
                // The basis adds goods, all fust kinds, commission, levies, hire, Pvs, labels and
                // surcharge bases, and subtracts the discount.
                var basis = this._btwTotals[i].BedragExBtwExKorting + this._btwTotals[i].BedragFustEenmalig +
                            this._btwTotals[i].BedragFustEenmaligVerrekening +
                            this._btwTotals[i].BedragFustMeermalig + this._btwTotals[i].BedragCommissie +
                            _btwTotals[i].BedragHeffing.Sum()
                            + this._btwTotals[i].BedragFusthuur + this._btwTotals[i].BedragFustretour +
                            this._btwTotals[i].BedragPvs +
                            this._btwTotals[i].BedragEtiketTotaal + this._btwTotals[i].BasisBWTToeslag -
                            this._btwTotals[i].BedragKorting;
                // The product is not rounded, so the total can carry more than two decimals.
                totaal += basis * (this._btwTotals[i].PercBtw / 100);
            }

            return totaal;
        }
    }

    public decimal TotaalBedragKorting
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragKorting;
            return totaal;
        }
    }

    /// <summary>
    /// Covers outgoing, one-off, returned and one-off settled fust. Hire is reported on its own in
    /// TotaalBedragFusthuur.
    /// </summary>
    public decimal TotaalBedragFust
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
            {
                totaal += this._btwTotals[index].BedragFustMeermalig;
                totaal += this._btwTotals[index].BedragFustEenmalig;
                totaal += this._btwTotals[index].BedragFustretour;
                totaal += this._btwTotals[index].BedragFustEenmaligVerrekening;
            }

            return totaal;
        }
    }

    /// <summary>
    /// Outgoing plus returned multi-use fust. Because returns are negative, the result is the net
    /// amount.
    /// </summary>
    public decimal TotaalBedragFustMeermalig
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
            {
                totaal += this._btwTotals[index].BedragFustMeermalig;
                totaal += this._btwTotals[index].BedragFustretour;
            }

            return totaal;
        }
    }

    public decimal TotaalBedragFustEenmalig
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragFustEenmalig;
            return totaal;
        }
    }

    public decimal TotaalBedragFustEenmaligVerrekening
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragFustEenmaligVerrekening;
            return totaal;
        }
    }

    public decimal TotaalBedragFustMeermaligUit
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragFustMeermalig;
            return totaal;
        }
    }

    public decimal TotaalBedragFustMeermaligRetour
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragFustretour;
            return totaal;
        }
    }

    /// <summary>
    /// Sums every levy slot of every bucket.
    /// </summary>
    public decimal TotaalBedragHeffingen
    {
        get
        {
            decimal heffingen = 0.0M;
            for (int i = 0; i < this._btwTotals.Count; ++i)
                heffingen += this._btwTotals[i].BedragHeffing.Sum();
            return heffingen;
        }
    }

    /// <summary>
    /// Read when lines are added or subtracted and in BtwGrondslag. Changing it after lines are
    /// added does not change commission already booked per bucket.
    /// </summary>
    public decimal PercentageFactuurCommissie { get; set; }

    /// <summary>
    /// Only TotaalBedragPvs reads this percentage.
    /// </summary>
    public decimal PercentagePvs { get; set; }

    /// <summary>
    /// Computed from the order totals rather than from the per-bucket BedragCommissie, and not
    /// rounded. For example, (200.00 − 20.00) × 5% = 9.00.
    /// </summary>
    public decimal TotaalBedragFactuurCommissie
    {
        get
        {
            decimal commissie = 0M;
            if (this.PercentageFactuurCommissie == 0M)
                return commissie;

            decimal basis = (this.TotaalBedragExBtwExKorting - this.TotaalBedragKorting);

            commissie = basis *
                  (this.PercentageFactuurCommissie / 100M);
            return commissie;
        }
    }

    /// <summary>
    /// Zero when PercentagePvs is zero, otherwise the discounted goods total times the percentage.
    /// It ignores the BedragPvs fields booked by AddPvs.
    /// </summary>
    public decimal TotaalBedragPvs
    {
        get
        {
            decimal pvs = 0.0M;
            if (this.PercentagePvs == 0.0M)
                return pvs;
            decimal basis = (this.TotaalBedragExBtwExKorting - this.TotaalBedragKorting);

            pvs = basis * (this.PercentagePvs / 100M);
            return pvs;
        }
    }

    /// <summary>
    /// Keys of all buckets in their stored form, padded where the adding method padded them.
    /// </summary>
    public ICollection BtwCodes => this._btwTotals.Keys;

    public decimal BtwPercentage(string key) => this._btwTotals[key].PercBtw;

    /// <summary>
    /// Taxable base of one code. key must exist, since the indexer is used directly.
    /// </summary>
    public decimal BtwGrondslag(string key)
    {
        decimal grondslag = this._btwTotals[key].BedragExBtwExKorting - this._btwTotals[key].BedragKorting;
        if (this.PercentageFactuurCommissie != 0M)
        {
            decimal commissie = grondslag * (this.PercentageFactuurCommissie / 100M);
            // Commission on the discounted goods is rounded to cents and added, for example 90.00
            // × 3% = 2.70 gives 92.70. Pvs and BasisBWTToeslag are not part of this base.
            grondslag += Math.Round(commissie, 2, MidpointRounding.AwayFromZero);
        }

        grondslag += this._btwTotals[key].BedragHeffing.Sum();
        grondslag += this._btwTotals[key].BedragFustMeermalig;
        grondslag += this._btwTotals[key].BedragFustEenmalig;
        grondslag += this._btwTotals[key].BedragFustEenmaligVerrekening;
        grondslag += this._btwTotals[key].BedragFustretour;
        grondslag += this._btwTotals[key].BedragFusthuur;
        grondslag += this._btwTotals[key].BedragEtiketTotaal;

        return grondslag;
    }

    /// <summary>
    /// Unrounded btw over BtwGrondslag at the percentage of the bucket.
    /// </summary>
    public decimal BtwBedrag(string key)
    {
        return this.BtwGrondslag(key) * (this._btwTotals[key].PercBtw / 100M);
    }

    /// <summary>
    /// Btw on the discounted goods only, leaving out fust, levies and commission.
    /// </summary>
    public decimal BtwBedragGoederen(string key)
    {
        return this.BedragExBtwExKorting(key) * (this._btwTotals[key].PercBtw / 100M);
    }

    public decimal TotaalBedragFusthuur
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragFusthuur;
            return totaal;
        }
    }

    public decimal BedragCommissie(string key) => this._btwTotals[key].BedragCommissie;

    public decimal BedragCommissieBtw(string key)
    {
        return this._btwTotals[key].BedragCommissieBtw;
    }

    /// <summary>
    /// Net goods amount of one code after its discount.
    /// </summary>
    public decimal BedragExBtwExKorting(string key)
    {
        return this._btwTotals[key].BedragExBtwExKorting - this._btwTotals[key].BedragKorting;
    }

    /// <summary>
    /// Returned fust is negative, so this gives the net multi-use fust for the code.
    /// </summary>
    public decimal BedragMeermaligFust(string key)
    {
        return this._btwTotals[key].BedragFustMeermalig + this._btwTotals[key].BedragFustretour;
    }

    public decimal BedragMeermaligFustUitgaand(string key)
    {
        return this._btwTotals[key].BedragFustMeermalig;
    }

    public decimal BedragMeermaligFustRetour(string key)
    {
        return this._btwTotals[key].BedragFustretour;
    }

    /// <summary>
    /// Adds the btw of outgoing and returned multi-use fust, mirroring BedragMeermaligFust.
    /// </summary>
    public decimal BedragBtwMeermaligFust(string key)
    {
        return this._btwTotals[key].BedragBtwFustMeermalig +
               this._btwTotals[key].BedragBtwFustMeermaligRetour;
    }

    public decimal BedragBtwMeermaligFustUitgaand(string key)
    {
        return this._btwTotals[key].BedragBtwFustMeermalig;
    }

    public decimal BedragBtwMeermaligFustRetour(string key)
    {
        return this._btwTotals[key].BedragBtwFustMeermaligRetour;
    }

    public decimal BedragFustEenmalig(string key) => this._btwTotals[key].BedragFustEenmalig;

    public decimal BedragBtwFustEenmalig(string key)
    {
        return this._btwTotals[key].BedragBtwFustEenmalig;
    }

    public decimal BedragEenmaligFustVerrekening(string key)
    {
        return this._btwTotals[key].BedragFustEenmaligVerrekening;
    }

    public decimal BedragBtwEenmaligFustVerrekening(string key)
    {
        return this._btwTotals[key].BedragBtwFustEenmaligVerrekening;
    }

    public decimal BedragFusthuur(string key) => this._btwTotals[key].BedragFusthuur;

    public decimal BedragBtwFusthuur(string key) => _btwTotals[key].BedragBtwFusthuur;

    /// <summary>
    /// heffing must lie within the levy arrays of the bucket for key.
    /// </summary>
    public decimal BedragHeffing(string key, int heffing)
    {
        return this._btwTotals[key].BedragHeffing[heffing];
    }

    public decimal BedragBtwHeffing(string key, int heffing)
    {
        return this._btwTotals[key].BedragBtwHeffing[heffing];
    }

    public string OmschrijvingHeffing(string key, int heffing)
    {
        return this._btwTotals[key].OmschrijvingHeffing[heffing];
    }

    /// <summary>
    /// A plain stored value, independent of the buckets and of BedragEtiketTotaal.
    /// </summary>
    public decimal BedragEtiket
    {
        get => this._bedragEtiket;
        set => this._bedragEtiket = value;
    }

    public decimal BedragTraySticker
    {
        get => this._bedragTraySticker;
        set => this._bedragTraySticker = value;
    }

    public decimal BedragPrint
    {
        get => this._bedragPrint;
        set => this._bedragPrint = value;
    }

    /// <summary>
    /// A separate stored value. It is not the per-bucket BasisBWTToeslag that the surcharge methods
    /// book.
    /// </summary>
    public decimal BasisBTWToeslag
    {
        get => this._basisBtwToeslag;
        set => this._basisBtwToeslag = value;
    }

    /// <summary>
    /// Sums the label amounts booked through AddEtiketTotaal, as opposed to the freely set
    /// BedragEtiket.
    /// </summary>
    public decimal TotaalBedragEtiket
    {
        get
        {
            decimal totaal = 0.0M;
            for (int index = 0; index < this._btwTotals.Count; ++index)
                totaal += this._btwTotals[index].BedragEtiketTotaal;
            return totaal;
        }
    }
}
