/*
 * Dictionary lookups that return a fallback instead of throwing: a default string for an absent
 * key, or false for a null key.
 */
using Microsoft.Extensions.Primitives;

using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DORNEFEN.Extensions {

  public static class DictionaryEx {

    public static string Waarde(this IDictionary<string, StringValues> dictionary, string key, string standaard = "") {

      if (dictionary.TryGetValue(key, out StringValues value)) {
        return value;
      }

      return standaard;
    }

    public static bool GetWaarde<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value) {
      
      // TryGetValue would throw on a null key, so it is answered here.
      if (key == null) {
        value = default(TValue);
        return false;
      }
      return dictionary.TryGetValue(key, out value);
    }

  }
}
