using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DORNEFEN.Extensions {

  public static class ListEx {
		
    /// <summary>
    /// Zet de elementen om naar een kommagescheiden lijst van waarden tussen enkele quotes.
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static string ToQuotedString<T>(this List<T> source) where T : class {

      // Single quotes inside values are doubled for SQL literals; an empty or null list gives ''
      // so an IN clause still parses.
      return source == null || source.Count == 0 ? "''" : string.Join(",", source.Select(s => "'" + s.ToString().Replace("'", "''") + "'").ToArray());
    }

    public static System.ComponentModel.BindingList<T> ToBindingList<T>(this IList<T> source) {
      // BindingList wraps the source list, so changes made through it reach the source.
      return new System.ComponentModel.BindingList<T>(source);
    }

    public static void MoveElement<T>(this IList<T> list, int fromIndex, int toIndex) {

      // als indices hetzelfde is, doe niets
      if (fromIndex == toIndex) return;

      // haal object op van huidige positie
      var item = list[fromIndex];
      // Removing first keeps toIndex valid, since the item sits after the target.
      if (fromIndex > toIndex) {
        // verplaats omhoog
        list.RemoveAt(fromIndex);
        list.Insert(toIndex, item);
      } else {
        // verplaats omlaag na toegevoegd te hebben
        list.Insert(toIndex + 1, item);
        list.RemoveAt(fromIndex);
      }
    }

    /// <summary>
    /// Verplaats een element omhoog t.o.v. z'n buurelement
    /// </summary>
    /// <param name="list"></param>
    /// <param name="index"></param>

    public static void MoveElementUp(this System.Collections.IList list, int index) {

      if ((index - 1) < 0) return;
      var item = list[index];

      // voeg het object een positie hoger in en verwijder het origineel
      list.Insert(index - 1, item);
      // After the insert the original has moved to index + 1.
      list.RemoveAt(index + 1);

    }

    /// <summary>
    /// Verplaats een element omlaag t.o.v. z'n buurelement
    /// </summary>
    /// <param name="list"></param>
    /// <param name="index"></param>

    public static void MoveElementDown(this System.Collections.IList list, int index) {

      // The last element, or an index beyond it, stays where it is.
      if ((index + 1) > list.Count - 1) return;
      var item = list[index];

      // verwijder het object op de huidige positie
      list.RemoveAt(index);
      list.Insert(index + 1, item);
      
    }

    /// <summary>
    /// Filtert een deelverzameling dat een waarde uit een ander uitsluit obv een bepaalde property
    /// </summary>
    /// <typeparam name="TSource">Type van de source</typeparam>
    /// <typeparam name="T">Het type van de collectie dat het te zoeken punt bevat</typeparam>
    /// <param name="source">Collectie dat te zoeken/overeenkomsten te vinden moet hebben</param>
    /// <param name="property">selecteert de waarde waarop vergeleken wordt</param>
    /// <param name="list">collectie met waarden uitgesloten in source</param>
    /// <returns>Een collectie in <paramref name="source"/> die geen punten hebben uit <paramref name="list"/></returns>
    public static List<TSource> WhereNotContainsByHash<TSource, T>(this List<TSource> source, Func<TSource, T> property, List<T> list) {

      // The HashSet makes each lookup constant time instead of a scan of list; a null list throws.
      var hash = new HashSet<T>(list);
      return source.Where(e => !hash.Contains(property(e))).ToList();
    }

    /// <summary>
    /// Filtert een deelverzameling dat een waarde van een ander bevat obv een bepaalde property
    /// </summary>
    /// <typeparam name="TSource">Type van de source</typeparam>
    /// <typeparam name="T">Het type van de collectie dat het te zoeken punt bevat</typeparam>
    /// <param name="source">Collectie dat te zoeken/overeenkomsten te vinden moet hebben</param>
    /// <param name="property">selecteert de waarde waarop vergeleken wordt</param>
    /// <param name="list">collectie met waarden die in source moeten voorkomen</param>
    /// <returns>Een collectie in <paramref name="source"/> die wel punten hebben uit <paramref name="list"/></returns>
    public static List<TSource> WhereContainsByHash<TSource, T>(this List<TSource> source, Func<TSource, T> property, List<T> list) {

      var hash = new HashSet<T>(list);
      return source.Where(e => hash.Contains(property(e))).ToList();
    }

  }
}
