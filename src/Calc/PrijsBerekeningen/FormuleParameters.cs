/*
 * Parameter list whose string indexer returns the first entry with exactly that Field, or null.
 */
using System.Collections.Generic;
using System.Linq;

namespace DORNEFEN.Calc.PrijsBerekeningen;

public class FormuleParameters : List<FormuleParameter>
{
    public FormuleParameter this[string name] { get { return this.FirstOrDefault(x => x.Field == name); } }

}
