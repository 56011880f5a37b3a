/*
 * Appends a check digit to a 12-digit string. Digits get alternating weights 1 and 3, and the
 * check digit brings the weighted sum up to a multiple of ten.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace DORNEFEN.Core.Helpers;

public class Ean13
{
    public static string GetEan13(string value)
    {
        if (value.Length != 12) return null;
        else
            return value + CalcParity(value).ToString();
    }
    private static int CalcParity(string value)
    {
        int sum = 0;
        int result;
        int[] weights = new int[] { 1, 3, 1, 3, 1, 3, 1, 3, 1, 3, 1, 3 };
        for (int i = 0; i < 12; i++)
        {
            sum += Convert.ToInt32(value[i].ToString()) * weights[i];
        }

        // A sum of 89 gives 10 - 9 = 1, and a sum ending in 0 gives 10, which is mapped to 0.
        result = 10 - (sum % 10);
        if (result == 10)
        {
            result = 0;
        }

        return result;
    }

}
