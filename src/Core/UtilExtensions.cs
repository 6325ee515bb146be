namespace Core
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// The Util JSON helpers as extension methods, and null-safe ToString for logs.
  /// </summary>
  public static class UtilExtensions
  {
    public static T JSON_Deserialize<T>(this string json)
    {
      return Util.JSON_Deserialize<T>(json);
    }

    public static string JSON_Serialize<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
      return Util.JSON_Serialize(dictionary);
    }

    /// <summary>
    /// "null" for a null object.
    /// </summary>
    public static string ToStringNullOk(this object value)
    {
      return value == null ? "null" : value.ToString();
    }
  }
}
