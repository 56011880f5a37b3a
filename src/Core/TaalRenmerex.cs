/*
 * Implements ITaal by passing each ID and language lookup straight to sGlobals.GetRes.
 */
using DORNEFEN.Interfaces;

namespace DORNEFEN.Core
{
    public class TaalRenmerex : ITaal
    {
        public string GetString(string ID, string Taal)
        {
            return sGlobals.GetRes(ID, Taal);
        }

        public TaalRenmerex()
        {
        }
    }
}
