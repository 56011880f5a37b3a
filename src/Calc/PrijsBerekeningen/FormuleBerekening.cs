/*
 * Evaluates price formulas with the Z.Expressions EvalContext after turning their keywords into
 * the NL form through FormuleVertaling. Calculate writes the values of Parameters into the stored
 * formula text and executes it once. GetCachedFunction instead compiles an expression into a
 * delegate over a FormuleScope and keeps it in a cache keyed by the translated text. Every
 * constructor registers FormuleFunctions so formulas can call its rounding helpers. The ITaal
 * given to a constructor replaces a static field, so it also applies to every later instance.
 */
using Z.Expressions;
using DORNEFEN.Interfaces;
using DORNEFEN.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORNEFEN.Calc.PrijsBerekeningen;
public class FormuleBerekening
{

    private string _formula;
    private EvalContext _evalContext = new EvalContext();
    private static ITaal _taal = new TaalRenmerex();
    /// <summary>
    /// Only the constructor that takes just an ITaal creates this cache; instances built with
    /// parameters leave it null, so use that constructor for GetCachedFunction.
    /// </summary>
    private Dictionary<string, Func<FormuleScope, decimal>> _functionCache;
    private FormuleVertaling _formuleVertaling;
    /// <summary>
    /// Left null by the ITaal-only constructor, so Calculate needs one of the other two
    /// constructors.
    /// </summary>
    public FormuleParameters Parameters { get; }

    public FormuleBerekening(string Formule, FormuleParameters parameters, ITaal taal = null)
    {
        Init(taal);
        Parameters = parameters;
        // The text is stored in its NL form, so each parameter Field must use the NL keyword to be
        // found by Calculate.
        _formula = new FormuleVertaling(Formule).FormuleNL;
        _evalContext.RegisterStaticMember(typeof(FormuleFunctions));
    }

    /// <summary>
    /// No formula is set here; assign Formula before calling Calculate, which fails on a null text.
    /// </summary>
    public FormuleBerekening(FormuleParameters parameters, ITaal taal = null)
    {
        Init(taal);
        Parameters = parameters;
        _evalContext.RegisterStaticMember(typeof(FormuleFunctions));
    }

    public FormuleBerekening(ITaal taal = null)
    {
        Init(taal);
        _functionCache = new Dictionary<string, Func<FormuleScope, decimal>>();
        _evalContext.RegisterStaticMember(typeof(FormuleFunctions));
    }

    private void Init(ITaal taal = null)
    {
        if (taal != null)
        {
            _taal = taal;
        }
        _formuleVertaling = new FormuleVertaling(_taal);
    }

    /// <summary>
    /// Write-only; each assignment translates afresh and replaces any text that Calculate has
    /// already filled with numbers.
    /// </summary>
    public string Formula
    {
        set
        {
            _formula = new FormuleVertaling(value).FormuleNL;
        }
    }



    /// <summary>
    /// Replaces each parameter's field name with its value, then evaluates the result. It returns 0
    /// when a field has no parameter, and throws when the text does not evaluate.
    /// </summary>
    public decimal Calculate()
    {
        decimal dResult;

        var nfi = new System.Globalization.NumberFormatInfo();
        // A fixed "." separator keeps the substituted numbers parseable whatever the current
        // culture is. With "0.0#", the value 12.345 becomes "12.35" and 10 becomes "10.0", so
        // C# does not divide whole numbers.
        nfi.CurrencyDecimalSeparator = nfi.NumberDecimalSeparator = ".";
        foreach (FormuleParameter item in Parameters)
        {
            // Substitution overwrites _formula itself, so a second Calculate sees numbers, not
            // fields; assign Formula again to rerun with new values. Replacement is plain
            // substring in list order, so when one Field is contained in another, the longer one
            // must come first in Parameters.
            _formula = _formula.Replace(item.Field, item.Value.ToString("0.0#", nfi));
        }

        var s_evalString = _formula;
        // The check runs on the text after substitution, so an "@" left for any reason gives 0
        // without evaluating.
        if (s_evalString.Contains("@"))
        {
            return 0;
        }

        try
        {
            dResult = _evalContext.Execute<decimal>(_formula);
        }
        catch (Exception ex)
        {
            // The ?? binds to the whole concatenation: with an inner exception only its message is
            // used, and the formula text is added only when there is none.
            string message = ex.InnerException?.Message ?? ex.Message + System.Environment.NewLine + "formule: " + s_evalString;
            throw new InvalidOperationException(message, ex);
        }

        return dResult;
    }

    public Func<FormuleScope, decimal> GetCachedFunction(string expression)
    {
        // The shared translator turns NL, DE or EN input into one NL text, so the same formula in
        // any of these languages maps to one cache entry.
        _formuleVertaling.Formule = expression;
        expression = _formuleVertaling.FormuleNL;
        Func<FormuleScope, decimal> cachedFunction;
        try
        {
            if (!_functionCache.TryGetValue(expression, out cachedFunction))
            {
                cachedFunction = _evalContext.Compile<Func<FormuleScope, decimal>>(expression);
                _functionCache.Add(expression, cachedFunction);
            }
        }
        catch (Exception)
        {

            // A failed compile is not cached, so the same bad expression is compiled again on each
            // call and returns null each time.
            return null;
        }
        return cachedFunction;
    }

}

/// <summary>
/// Property bag passed to delegates from GetCachedFunction; each value is a double that starts at
/// 0.
/// </summary>
public class FormuleScope
{
    public double Inkoopprijs { get; set; }
    public double Kostprijs { get; set; }
    public double Verkoopprijs1 { get; set; }
    public double Verkoopprijs2 { get; set; }
    public double Verkoopprijs3 { get; set; }
    public double InkoopCommissie { get; set; }
    public double Prijs { get; set; }
    public double OpslagBedrag1 { get; set; }
    public double OpslagBedrag2 { get; set; }
    public double OpslagBedrag3 { get; set; }
    public double OpslagBedrag4 { get; set; }
    public double OpslagBedrag5 { get; set; }
    public double OpslagPercentage1 { get; set; }
    public double OpslagPercentage2 { get; set; }
    public double OpslagPercentage3 { get; set; }
    public double OpslagPercentage4 { get; set; }
    public double OpslagPercentage5 { get; set; }
}
