/*
 * Checks a formula written with NL, DE or EN keywords in three steps, all started by the
 * constructor: matching parenthesis counts, a character check after keywords are masked, and a
 * trial evaluation. The keyword list follows the language detected for the formula, with any user
 * variables appended. The trial evaluation runs on the NL form with test values for the NL
 * keywords from the third one on and for each user variable. It runs only when both earlier checks
 * pass; the step results, error positions and invalid substrings stay readable through properties.
 */
using DORNEFEN.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace DORNEFEN.Calc.PrijsBerekeningen;

public class FormuleValidatie
{

    private string m_Formule;
    private string m_FormuleNL;
    private bool m_IsOk = false;
    private List<string> m_NonMatchingChars;
    private List<int> m_NonMatchingCharPositions;
    private bool m_BraceMatchOK = false;
    private bool m_KeywordsOK = false;
    private bool m_EvalOK = false;
    private string[] m_Keywords;
    private FormuleParameters m_Testparams;


    public FormuleValidatie(string Formula, List<string> userVariables = null, ITaal taal = null)
    {

        // omzetten naar NL voor het uitvoeren van testen
        FormuleVertaling formuleVertaling = new(Formula, taal);
        m_Formule = Formula;
        // testparameters
        if (formuleVertaling.IsNL)
        {
            m_Keywords = formuleVertaling.KeywordsNL;
        }
        else if (formuleVertaling.IsDE)
        {
            m_Keywords = formuleVertaling.KeywordsDE;
        }
        else
        {
            m_Keywords = formuleVertaling.KeywordsEN;
        }
        m_FormuleNL = formuleVertaling.FormuleNL;

        m_Testparams = new();

        // Starting at index 2 leaves the first two NL keywords without a test value; the rest get
        // 0.35 × (i − 1), so index 2 gets 0.35 and index 3 gets 0.7.
        for (var i = 2; i < formuleVertaling.KeywordsNL.Length; i += 1)
        {
            m_Testparams.Add(new(formuleVertaling.KeywordsNL[i], 0.35 * (i - 1)));
        }
        if (userVariables is not null)
        {
            var keywords = m_Keywords.ToList();
            keywords.AddRange(userVariables);
            m_Keywords = keywords.ToArray();
            for (var i = 0; i < userVariables.Count; i += 1)
            {
                // With 0.1 × (i − 1), the first user variable gets −0.1, the second 0.0 and the
                // third 0.1.
                m_Testparams.Add(new(userVariables[i], 0.1 * (i - 1)));
            }
        }
        m_NonMatchingChars = new List<string>();
        m_NonMatchingCharPositions = new List<int>();

        // The single & runs both checks even when the first fails, so both flags and the error
        // lists are always filled.
        m_IsOk = ValidateBraces() & ValidateKeyWords();
        if (m_IsOk)
        {
            m_IsOk = ValidateParameters();
        }
    }

    public bool IsOK
    {
        get
        {
            return m_IsOk;
        }
    }

    public bool ValidateBraces()
    {
        // Only the counts are compared, so ")(" passes while "(()" fails.
        return m_BraceMatchOK = m_Formule.Count(a => a == '(') == m_Formule.Count(a => a == ')');
    }

    public bool BraceMatchOK
    {
        get
        {
            return m_BraceMatchOK;
        }
    }

    public bool ValidateKeyWords()
    {
        bool result;
        var masked = m_Formule;
        // A longer keyword is masked before a shorter one, so "Verkoopprijs" is not masked inside
        // "@Verkoopprijs1".
        var keywords = m_Keywords.OrderByDescending(k => k.Length).ToArray();
        for (var i = 0; i < keywords.Length; i += 1)
        {
            // Each keyword is masked with zeros of the same length, so positions in masked still match
            // positions in the original formula.
            masked = masked.Replace(keywords[i], new string('0', keywords[i].Length));
        }
        // The masked text may hold only digits, comma, dot, * ( ) + - / and spaces; an empty
        // formula fails because at least one such character is needed.
        var re = new Regex(@"^-*[0-9,\.\*\(\)\+\-\/\ ]+$");
        result = m_KeywordsOK = re.IsMatch(masked);
        if (!result)
        {
            // Starting at −2 makes position 0 count as the start of a new run. Only the start of
            // each run of bad characters is recorded, and the run itself is collected as one
            // string: for "2*ab+c" the positions are 2 and 5 and the strings are "ab" and "c".
            // Both lists grow on every call and are never cleared.
            var lastIndex = -2;
            string nonMatching = "";
            for (var i = 0; i < masked.Length; i += 1)
            {
                if (!re.IsMatch(masked[i].ToString()))
                {
                    if (lastIndex != (i - 1))
                    {
                        m_NonMatchingCharPositions.Add(i);
                    }
                    nonMatching += masked[i];
                    lastIndex = i;
                }
                else
                {
                    if (nonMatching != "")
                    {
                        m_NonMatchingChars.Add(nonMatching);
                        nonMatching = "";
                    }
                }
            }
            if (nonMatching != "")
            {
                m_NonMatchingChars.Add(nonMatching);
            }
        }
        return result;
    }

    public List<int> ErrorPositions
    {
        get
        {
            return m_NonMatchingCharPositions;
        }
    }

    public List<string> InvalidStrings
    {
        get
        {
            return m_NonMatchingChars;
        }
    }

    public bool KeywordsOK
    {
        get
        {
            return m_KeywordsOK;
        }
    }

    /// <summary>
    /// The evaluation step: false when Calculate throws because the formula does not evaluate.
    /// </summary>
    public bool ValidateParameters()
    {
        bool result = false;
        // Calculate returns 0 without throwing when an "@" is left unreplaced, so that case still
        // counts as evaluating.
        var formuleBerekening = new FormuleBerekening(m_FormuleNL, m_Testparams);
        try
        {
            formuleBerekening.Calculate();
            // The flag is only ever set to true; a later failing call does not clear it.
            result = m_EvalOK = true;
        }
        catch (Exception)
        {
        }
        return result;
    }

    public bool EvalOK
    {
        get
        {
            return m_EvalOK;
        }
    }

}
