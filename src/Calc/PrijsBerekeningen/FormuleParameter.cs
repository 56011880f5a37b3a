/*
 * A field name and the double that Calculate writes over every occurrence of that name in the
 * formula text.
 */
namespace DORNEFEN.Calc.PrijsBerekeningen;

[System.Diagnostics.DebuggerDisplay("{Field} = {Value}")]
public class FormuleParameter
{
    public string Field { get; set; }
    public double Value { get; set; }

    public FormuleParameter(string Field, double value)
    {
        this.Field = Field;
        Value = value;

    }
}
