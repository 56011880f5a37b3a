/*
 * Translates formula text between NL, DE and EN keyword sets. Each set is built from the same
 * eleven ITaal text codes looked up in its language, so index i names the same quantity in all
 * three lists. Each translated form replaces the other two languages' keywords with the target's
 * by plain substring replacement. Setting Formule recomputes all three forms; the constructor that
 * takes only an ITaal leaves them null until then. The ITaal is a static field, so passing one
 * changes it for every later instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORNEFEN.Core;
using DORNEFEN.Interfaces;

namespace DORNEFEN.Calc.PrijsBerekeningen;

public class FormuleVertaling
{
    private string m_FormuleIN;
    private string m_FormuleNL;
    private string m_FormuleDE;
    private string m_FormuleEN;
    private List<string> NL_Keywords;
    private List<string> DE_Keywords;
    private List<string> EN_Keywords;
    private static ITaal _taal = new TaalRenmerex();

    public FormuleVertaling(string Formula, ITaal taal = null)
    {
        if (taal != null)
        {
            _taal = taal;
        }
        m_FormuleIN = Formula;
        // vertaaltabellen
        NL_Keywords = new();
        DE_Keywords = new();
        EN_Keywords = new();
        FillKeywords(NL_Keywords, "NL");
        FillKeywords(DE_Keywords, "DE");
        FillKeywords(EN_Keywords, "EN");

        CreateTranslatedFormulas();
    }

    public FormuleVertaling(ITaal taal = null)
    {
        if (taal != null)
        {
            _taal = taal;
        }
        // vertaaltabellen
        NL_Keywords = new();
        DE_Keywords = new();
        EN_Keywords = new();
        FillKeywords(NL_Keywords, "NL");
        FillKeywords(DE_Keywords, "DE");
        FillKeywords(EN_Keywords, "EN");
    }
    private void FillKeywords(List<string> keywords, string taal)
    {
        // The first two entries get no "@" and keep their spaces, so they can also match inside
        // the longer "@" keywords; Vervang's length order handles that.
        keywords.Add(_taal.GetString("S03215", taal));// "Verkoopprijs"
        keywords.Add(_taal.GetString("S03214", taal));// "Inkoopprijs";
        // Spaces are removed and "@" prepended, so a multi-word text becomes one token that the
        // mask in FormuleValidatie can cover.
        keywords.Add(string.Format("@{0}", _taal.GetString("S00101", taal).Replace(" ", "")));// "InkoopCommissie";
        keywords.Add(string.Format("@{0}", _taal.GetString("S01078", taal).Replace(" ", "")));// "Kostprijs";
        // One text code yields three keywords told apart only by the digit suffix 1, 2 or 3.
        keywords.Add(string.Format("@{0}1", _taal.GetString("S00057", taal).Replace(" ", "")));// "Opslag";
        keywords.Add(string.Format("@{0}2", _taal.GetString("S00057", taal).Replace(" ", "")));// "Opslag";
        keywords.Add(string.Format("@{0}3", _taal.GetString("S00057", taal).Replace(" ", "")));// "Opslag";
        keywords.Add(string.Format("@{0}", _taal.GetString("S04134", taal).Replace(" ", "")));//  "Verkoopprijs1";
        keywords.Add(string.Format("@{0}", _taal.GetString("S04976", taal).Replace(" ", "")));// "Verkoopprijs2";
        keywords.Add(string.Format("@{0}", _taal.GetString("S05110", taal).Replace(" ", "")));// "Verkoopprijs3";
        keywords.Add(string.Format("@{0}", _taal.GetString("S00099", taal).Replace(" ", "")));// "Prijs "
    }

    private void CreateTranslatedFormulas()
    {
        // Each target takes two passes, one per source language, so a formula that mixes two
        // languages still ends fully in the target.
        m_FormuleNL = Vervang(Vervang(m_FormuleIN, DE_Keywords, NL_Keywords), EN_Keywords, NL_Keywords);
        m_FormuleDE = Vervang(Vervang(m_FormuleIN, NL_Keywords, DE_Keywords), EN_Keywords, DE_Keywords);
        m_FormuleEN = Vervang(Vervang(m_FormuleIN, DE_Keywords, EN_Keywords), NL_Keywords, EN_Keywords);
    }

    /// <summary>
    /// Plain substring replacement, longest keyword first, so a keyword that holds another, such as
    /// "@Verkoopprijs1" that holds "Verkoopprijs", is replaced before the one it holds.
    /// </summary>
    private static string Vervang(string formule, List<string> van, List<string> naar)
    {
        // The index lists must have equal length and matching order; OrderByDescending is stable,
        // so keywords of equal length keep their list order.
        foreach (var i in Enumerable.Range(0, van.Count).OrderByDescending(i => van[i].Length))
        {
            formule = formule.Replace(van[i], naar[i]);
        }
        return formule;
    }

    public string FormuleNL
    {
        get
        {
            return m_FormuleNL;
        }
    }
    public string FormuleDE
    {
        get
        {
            return m_FormuleDE;
        }
    }
    public string FormuleEN
    {
        get
        {
            return m_FormuleEN;
        }
    }

    public string[] KeywordsEN
    {
        get
        {
            // Each keyword getter returns a new array, so callers cannot change the lists inside.
            return EN_Keywords.ToArray();
        }
    }

    public string[] KeywordsNL
    {
        get
        {
            return NL_Keywords.ToArray();
        }
    }

    public string[] KeywordsDE
    {
        get
        {
            return DE_Keywords.ToArray();
        }
    }

    /// <summary>
    /// A text with no keywords makes IsNL, IsDE and IsEN all true at once.
    /// </summary>
    public bool IsNL
    {
        get
        {
            return m_FormuleIN == m_FormuleNL;
        }
    }

    public bool IsDE
    {
        get
        {
            return m_FormuleIN == m_FormuleDE;
        }
    }

    public bool IsEN
    {
        get
        {
            return m_FormuleIN == m_FormuleEN;
        }
    }

    public string Formule
    {
        get
        {
            return m_FormuleIN;
        }
        // Setting a new text recomputes all three translated forms.
        set
        {
            m_FormuleIN = value;
            CreateTranslatedFormulas();
        }
    }

}
