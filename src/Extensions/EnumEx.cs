/*
 * Converts values to and from enum names via Json.NET: StringEnumConverter writes the name, whose
 * JSON quotes are then stripped; parsing adds them back.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DORNEFEN.Extensions {
  public static class EnumEx {

    public static string ToEnumString<T>(this T value) {
      return JsonConvert.SerializeObject(value, new JsonConverter[] { new StringEnumConverter() }).Replace("\"", "");
    }

    public static T ToEnum<T>(this string value) {

      return JsonConvert.DeserializeObject<T>("\"" + value + "\"");
    }

  }

}
