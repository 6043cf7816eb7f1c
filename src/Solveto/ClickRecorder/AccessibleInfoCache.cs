/*
 * Keeps one static dictionary from AccessibleId to the last AccessibleInfo recorded for it, so
 * callers can look up, replace, drop or clear entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Solveto.Collection;
using Solveto.Win32;
using Solveto.Drawing;

namespace Solveto.ClickRecorder
{
  public class AccessibleInfoCache
  {
    public static AccessibleInfo Find(AccessibleId aid)
    {
      var dict = _Cache;
      AccessibleInfo value;
      if (dict.TryGetValue(aid, out value))
        return value;
      return null;
    }

    /// <summary>
    /// Stores aci under aid and returns the entry it replaced, or null when aid was new.
    /// </summary>
    public static AccessibleInfo FindAndUpdate(AccessibleId aid, AccessibleInfo aci)
    {
      Logging.ValidateArgumentIsNotNull(aci);
      var dict = _Cache;
      AccessibleInfo value;
      dict.TryGetValue(aid, out value);
      dict[aid] = aci;
      return value;
    }

    public static void Clear(AccessibleId aid)
    {
      var dict = _Cache;
      dict.Remove(aid);
    }

    public static void Clear()
    {
      var dict = _Cache;
      dict.Clear();
    }

    static readonly Dictionary<AccessibleId, AccessibleInfo> _Cache = new Dictionary<AccessibleId, AccessibleInfo>();
  }
}
