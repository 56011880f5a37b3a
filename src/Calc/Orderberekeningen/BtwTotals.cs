/*
 * Gives typed access to a HashList of BtwTotal entries: indexers by string key and by int index
 * hide the base ones and cast each entry they read to BtwTotal, while Keys passes the base keys
 * through unchanged.
 */
using DORNEFEN.Core.Helpers;
using System.Collections;

namespace DORNEFEN.Calc.Orderberekeningen;

public class BtwTotals : HashList
{
    public new BtwTotal this[string key]
    {
        get
        {
            return (BtwTotal)base[key];
        }
        set
        {

            base[key] = value;

        }
    }

    public new BtwTotal this[int index]
    {
        get
        {
            return (BtwTotal)base[index];
        }
        set
        {
            base[index] = value;

        }
    }

    public new ICollection Keys
    {
        get { return base.Keys; }
    }
}
