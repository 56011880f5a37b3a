using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORNEFEN.Core;
using DORNEFEN.Interfaces;

namespace DORNEFEN.Calc.PrijsBerekeningen;

/// <summary>
/// Translates a formula between Dutch, German and English. It works by replacing text from one
/// keyword table with the matching entry at the same index in another.
/// </summary>
public class FormuleVertaling
{
    private string m_FormuleIN;
    private string m_FormuleNL;
    private string m_FormuleDE;
    private string m_FormuleEN;
    private List<string> NL_Keywords;
    private List<string> DE_Keywords;
    private List<string> EN_Keywords;
    /// <summary>
    /// Static and shared by every instance. A taal passed to either constructor replaces it for all
    /// later instances.
    /// </summary>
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
    /// <summary>
    /// The insertion order defines the index that links the three languages, so all three lists
    /// must keep the same order. FormuleValidatie skips the first two entries when it builds test
    /// values.
    /// </summary>
    private void FillKeywords(List<string> keywords, string taal)
    {
        keywords.Add(_taal.GetString("S03215", taal));// "Verkoopprijs"
        keywords.Add(_taal.GetString("S03214", taal));// "Inkoopprijs";
        // The "@" prefix and the removed spaces turn a multi-word label into one token that the
        // evaluator and the validation regex can see.
        keywords.Add(string.Format("@{0}", _taal.GetString("S00101", taal).Replace(" ", "")));// "InkoopCommissie";
        keywords.Add(string.Format("@{0}", _taal.GetString("S01078", taal).Replace(" ", "")));// "Kostprijs";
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
        m_FormuleNL = m_FormuleIN;
        m_FormuleDE = m_FormuleIN;
        m_FormuleEN = m_FormuleIN;
        // Plain substring replacement, so a keyword that is a prefix of another, such as the
        // Opslag1 to Opslag3 entries, can corrupt a longer word that is replaced later.
        for (var i = 0; i < NL_Keywords.Count; i += 1)
        {
            m_FormuleNL = m_FormuleNL.Replace(DE_Keywords[i], NL_Keywords[i]);
            m_FormuleNL = m_FormuleNL.Replace(EN_Keywords[i], NL_Keywords[i]);
            m_FormuleDE = m_FormuleDE.Replace(NL_Keywords[i], DE_Keywords[i]);
            m_FormuleDE = m_FormuleDE.Replace(EN_Keywords[i], DE_Keywords[i]);
            m_FormuleEN = m_FormuleEN.Replace(DE_Keywords[i], EN_Keywords[i]);
            m_FormuleEN = m_FormuleEN.Replace(NL_Keywords[i], EN_Keywords[i]);
        }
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
    /// True when translating to Dutch changed nothing. A formula with no keywords counts as every
    /// language at once.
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

    /// <summary>
    /// Setting the formula recomputes all three translations with the current keyword tables.
    /// </summary>
    public string Formule
    {
        get
        {
            return m_FormuleIN;
        }
        set
        {
            m_FormuleIN = value;
            CreateTranslatedFormulas();
        }
    }

}
