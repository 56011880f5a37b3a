/*
 * Converts loosely typed values, such as database fields that may be DBNull, to decimal, double or
 * int with a fallback. It also finds, reads, writes or invokes public members by name through
 * reflection. When no direct type match applies, the converters parse the value's ToString() text
 * in the current culture. The reflection helpers catch exceptions and signal failure with false or
 * a default value, except the void InvokeMethod, which signals nothing.
 */
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Reflection;

namespace DORNEFEN.Core.Extensions;

[System.Diagnostics.DebuggerStepThrough()]
public static class ObjectEx
{
    /// <summary>
    /// A boxed decimal is returned directly, while any other type, a boxed int included, goes
    /// through its text with '%' removed, so "12%" gives 12. Parsing uses NumberStyles.Any in the
    /// current culture, so "1,5" gives 1.5 where the comma is the decimal separator and 15 where it
    /// groups thousands.
    /// </summary>
    public static decimal NaarDecimal(this object value, decimal standaard = 0)
    {
        if (value == null || value == DBNull.Value)
            return standaard;

        if (value.GetType() == typeof(decimal))
            return (decimal)value;

        if (decimal.TryParse(value.ToString()!.Replace("%", ""), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out decimal d))
            return d;
        return standaard;
    }

    /// <summary>
    /// Only DBNull gives null. A null reference goes on to NaarDecimal and comes back as 0.
    /// </summary>
    public static decimal? NaarDecimalNullable(this object input)
    {
        return (input is DBNull) ? null : input.NaarDecimal();
    }

    /// <summary>
    /// Follows the same steps as NaarDecimal but does not strip '%', so "12%" yields standaard.
    /// </summary>
    public static double NaarDouble(this object value, double standaard = 0)
    {
        if (value == null || value == DBNull.Value)
            return standaard;

        if (value.GetType() == typeof(double))
            return (double)value;

        if (double.TryParse(value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out double d))
            return d;

        return standaard;
    }

    /// <summary>
    /// NumberStyles.Any accepts a decimal point but fails on a nonzero fraction, so a boxed 12.5
    /// yields standaard rather than a rounded value.
    /// </summary>
    public static int NaarInt(this object value, int standaard = 0)
    {
        if (value == null || value == DBNull.Value)
            return standaard;

        if (int.TryParse(value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out int i))
            return i;

        return standaard;
    }

    /// <summary>
    /// Counts any public instance or static method with exactly this name, overloads included, and
    /// compares case-sensitively.
    /// </summary>
    public static bool HasMethod(this object obj, string methodName, bool caseSensitive = false)
    {
        if (obj == null)
            return false;

        IEnumerable<MethodInfo> methods = obj.GetType().GetMethods().Where(m => m.Name == methodName);

        return methods != null && methods.Count() > 0;
    }

    /// <summary>
    /// Among overloads, a call with no arguments runs the first overload reflection returns,
    /// whatever its parameters. A call with arguments runs only an overload taking a single object,
    /// and nothing runs if there is none. Exceptions, including those thrown by the invoked method,
    /// are caught and dropped.
    /// </summary>
    public static void InvokeMethod(this object obj, string methodName, params object[] parameters)
    {
        try
        {
            if (!obj.HasMethod(methodName))
                return;

            if (obj.GetType().GetMethods().Where(m => m.Name == methodName).Count() > 1)
            {
                if (parameters.Count() == 0)
                    obj.GetType().GetMethods().Where(m => m.Name == methodName).First().Invoke(obj, parameters);
                else
                    obj.GetType().GetMethod(methodName, [typeof(object)])?.Invoke(obj, parameters);
            }
            else
                obj.GetType().GetMethod(methodName)?.Invoke(obj, parameters);
        }
        catch (Exception ex)
        {
            string fout = ex.Message;
        }
    }

    /// <summary>
    /// example: var result = myControl.InvokeMethod<Point>("PointToScreen", new Point());   
    /// </summary>
    public static T? InvokeMethod<T>(this object obj, string methodName, params object[] parameters)
    {
        try
        {
            // With overloads, this takes the first one whose parameter count matches, without
            // checking types. If none matches, First throws and default comes back, and a result
            // that does not cast to T also ends in default.
            if (obj.GetType().GetMethods().Where(m => m.Name == methodName).Count() > 1)
            {
                return (T?)obj.GetType().GetMethods().Where(m => m.Name == methodName && m.GetParameters().Length == parameters.Length).First().Invoke(obj, parameters);
            }
            else
                return (T?)obj.GetType().GetMethod(methodName)?.Invoke(obj, parameters);
        }
        catch (Exception)
        {
            return default!;
        }
    }

    public static bool HasProperty(this object? obj, string propertyName, bool caseSensitive = false)
    {
        if (obj == null)
            return false;

        if (caseSensitive)
            return (obj.GetType().GetProperty(propertyName) == null ? false : true);

        return (obj.GetType().GetProperties().FirstOrDefault(p => p.Name.ToLower() == propertyName.ToLower()) == null ? false : true);
    }

    public static T GetPropertyValue<T>(this object obj, string propertyName, bool caseSensitive = false)
    {
        return GetPropertyValue<T>(obj, propertyName, default(T)!, caseSensitive);
    }

    /// <summary>
    /// (T)result unboxes value types, so T must be the exact property type: reading an int property
    /// as long throws and returns defaultValue, as do DBNull and null.
    /// </summary>
    public static T GetPropertyValue<T>(this object obj, string propertyName, T defaultValue, bool caseSensitive = false)
    {
        try
        {
            if (!obj.HasProperty(propertyName, caseSensitive))
                return defaultValue;

            object? result = null;

            if (caseSensitive)
            {
                result = obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);
            }
            else
            {
                result = obj.GetType().GetProperties().FirstOrDefault(p => p.Name.ToLower() == propertyName.ToLower())?.GetValue(obj, null);
            }

            if (result == DBNull.Value)
                return defaultValue;

            if (result == null)
                return defaultValue;

            return (T)result;
        }
        catch (Exception ex)
        {
            string fout = ex.Message;
            return defaultValue;
        }


    }

    /// <summary>
    /// Set property value. Not Case Specified
    /// Source: https://stackoverflow.com/questions/1087775/how-to-set-a-value-to-an-object-property-using-reflection
    /// </summary>
    public static bool SetPropertyValue(this object obj, string propertyName, string? value, bool caseSensitive = false)
    {
        try
        {
            // Converts the text with the property's TypeConverter in the invariant culture, so
            // "1.5" sets a decimal property to 1.5 on any machine. A failed conversion or
            // assignment returns false.
            PropertyDescriptor? prop = TypeDescriptor.GetProperties(obj).Find(propertyName, !caseSensitive);
            if (prop == null)
            {
                return false;
            }

            if (value == null)
            {
                prop.SetValue(obj, null);
            }
            else
            {
                prop.SetValue(obj, prop.Converter.ConvertFromInvariantString(value));
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Source https://stackoverflow.com/questions/1196991/get-property-value-from-string-using-reflection/17034148#17034148
    /// </summary>
    public static bool SetPropertyValue(this object? obj, string propertyName, object? value, bool caseSensitive = false)
    {
        try
        {
            // This check always ignores case, so with caseSensitive true a name that differs only
            // in case passes, GetProperty returns null and the resulting exception returns false.
            // A value of an unassignable type also ends in false.
            if (!obj.HasProperty(propertyName))
                return false;

            if (caseSensitive)
                obj!.GetType().GetProperty(propertyName)!.SetValue(obj, value);
            else
                obj!.GetType().GetProperties().FirstOrDefault(p => p.Name.ToLower() == propertyName.ToLower())!.SetValue(obj, value);

            return true;
        }
        catch (Exception ex)
        {
            string fout = ex.Message;

            return false;
        }
    }
}
