/*
 * Turns a number into a letter code.
 */
namespace DORNEFEN.Extensions {
  public static class IntEx {

    public static string NaarLetters(this int value, bool vanaf1 = true) {
      
      if (!vanaf1) value++;
      
      var result = string.Empty;
      // Bijective base 26: 1 gives A, 26 gives Z, 27 gives AA; with vanaf1 false, 0 gives A.
      while (--value >= 0) {
        result = (char)('A' + value % 26) + result;
        value /= 26;
      }

      return result;

    }

    public static string NaarLettersDubbel(this int value, bool vanaf1 = true) {

      if (vanaf1) value--;

      // The letter repeats once per full 26: 28 gives BB.
      var aantalKeer = value / 26;
      value = value % 26;
      var hoofdletter = (char)(65 + value);
      
      return new string(hoofdletter, aantalKeer) + hoofdletter;
    }

  }

}
