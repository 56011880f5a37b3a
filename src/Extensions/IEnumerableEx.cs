/*
 * Sequence helpers: an eager ForEach that runs an action on each item, and an ordering by a
 * selected key using AlphanumComparator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DORNEFEN.Core.Helpers;

namespace DORNEFEN.Extensions {
  public static class IEnumerableEx {
		
		public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action) {
      foreach (T item in enumeration) {
        action(item);
      }
    }

    public static IEnumerable<T> OrderByMember<T,TKey>(this IEnumerable<T> coll, Func<T,TKey> keySelector){
      // OrderBy is deferred, so sorting happens only when the result is enumerated.
      return coll.OrderBy(keySelector, new AlphanumComparator<TKey>());
    }



  }

}
