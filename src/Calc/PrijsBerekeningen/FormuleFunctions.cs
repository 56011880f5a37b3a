using System;

namespace DORNEFEN.Calc.PrijsBerekeningen;
public static class FormuleFunctions
{
    /// <summary>
    /// Rounds up to a multiple of precision. For example, 12.31 with precision 0.05 gives remain
    /// 20, so ceil(246.2)/20 = 12.35. A precision of 0 or less falls back to whole numbers.
    /// </summary>
    public static double AfrondenBoven(double number, double precision = 1)
    {
        double remain = 1;
        if (precision > 0)
        {
            remain = 1 / precision;
        }
        // In decimal, so a value already on the step (1.1 with precision 0.01) stays on it.
        return (double)(Math.Ceiling((decimal)number * (decimal)remain) / (decimal)remain);
    }

    /// <summary>
    /// Decimal version of AfrondenBoven with a default step of 0.01. For example, 1.231 becomes
    /// 1.24.
    /// </summary>
    public static decimal AfrondenBovenDecimal(decimal number, decimal precision = 0.01m)
    {
        decimal remain = 1;
        if (precision > 0)
        {
            remain = 1 / precision;
        }
        return Math.Ceiling(number * remain) / remain;
    }

    /// <summary>
    /// Rond double af op een aantal decimalen
    /// </summary>
    /// <param name="number">te Afronden Double</param>
    /// <param name="num_digits">precisie</param>
    /// <returns></returns>
    public static double Afronden(double number, Int32 num_digits)
    {
        // Goes through decimal so that midpoints round away from zero, making 2.5 round to 3
        // instead of 2. A double outside the decimal range throws here.
        return (double)decimal.Round((decimal)number, num_digits, MidpointRounding.AwayFromZero);
    }

    public static decimal AfrondenDecimal(decimal number, Int32 num_digits = 2)
    {
        return decimal.Round(number, num_digits, MidpointRounding.AwayFromZero);
    }

}
