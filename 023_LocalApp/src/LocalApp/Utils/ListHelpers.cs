/*
 * List extensions that silently skip a null collection or a null item; value-type items are always
 * added.
 */
using System.Collections.Generic;

namespace LocalApp.Utils
{
  public static class ListHelpers
  {
    public static void AddRangeIfNotNull<T>(this List<T> list, IEnumerable<T> collection)
    {
      if(collection != null)
        list.AddRange(collection);
    }

    public static void AddIfNotNull<T>(this List<T> list, T val)
    {
      if(val != null)
        list.Add(val);
    }
  }
}
