/*
 * Returns the value only when it is a boxed decimal; null, int or anything else gives the default.
 */
namespace DORNEFEN.Core.Helpers
{
    public static class DecimalHelper
    {
        public static decimal VanObject(object value, decimal standaard = 0)
        {
            if (value is decimal dec) return dec;
            else return standaard;
        }

    }
}
