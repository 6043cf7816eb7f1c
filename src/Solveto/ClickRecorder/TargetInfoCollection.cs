/*
 * A serializable linked-list collection of TargetInfo, plus extension methods that search
 * sequences or linked chains of targets. They return the first item matching a window handle, a
 * visible top-level window, or clipped bounds that differ from a given rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Solveto.ClickRecorder
{
    [Serializable]
    public class TargetInfoCollection : Collection.DisposableLinkedListCollection<TargetInfo>
    {
        public TargetInfoCollection()
        {
        }

        public TargetInfoCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    public static class TargetInfoHelper
    {

        /// <summary>
        /// Skips hidden items and items whose clipped bounds have an empty size or equal current,
        /// so any result covers a different area; returns null when no item qualifies.
        /// </summary>
        public static TargetInfo NextByBoundsClippedByParentsOrDefault(this IEnumerable<TargetInfo> source, Rectangle current)
        {
            foreach (var item in source)
            {
                if(item.IsVisible)
                {
                    Rectangle bounds = item.BoundsClippedByParents;
                    if(!bounds.IsEmptySize() && !bounds.Equals(current))
                        return item;
                }
            }
            return null;
        }


        public static TargetInfo OfHwndFirstOrDefault(this IEnumerable<TargetInfo> source, IntPtr hWnd)
        {
            return source.FirstOrDefault((t) => t.Hwnd == hWnd);
        }

        public static T OfHwndFirstOrDefault<T>(this IEnumerable<TargetInfo> source, IntPtr hWnd) where T : TargetInfo 
        {
            return source.OfType<T>().FirstOrDefault((t) => t.Hwnd == hWnd);
        }

        /// <summary>
        /// These overloads search the chain that ItemsToLast returns for source; a null source
        /// gives null or default(T).
        /// </summary>
        public static TargetInfo OfHwndFirstOrDefault(this TargetInfo source, IntPtr hWnd)
        {
            if(source == null)
                return null;
            return source.ItemsToLast().FirstOrDefault((t) => t.Hwnd == hWnd);
        }

        public static T OfHwndFirstOrDefault<T>(this TargetInfo source, IntPtr hWnd) where T : TargetInfo
        {
            if (source == null)
                return default(T);
            return source.ItemsToLast().OfType<T>().FirstOrDefault((t) => t.Hwnd == hWnd);
        }

        /// <summary>
        /// Only the first element is used. From there the search follows Next links, so it walks
        /// the linked chain rather than the rest of source.
        /// </summary>
        public static TargetInfo FirstVisibleTopLevelWindowOrDefault(this IEnumerable<TargetInfo> source)
        {
            TargetInfo src = source.FirstOrDefault();
            if (src == null)
                return null;
            return src.FirstVisibleTopLevelWindowOrDefault();
        }


        public static TargetInfo FirstVisibleTopLevelWindowOrDefault(this TargetInfo source)
        {
            for(TargetInfo c = source; c != null; c = c.Next)
            {
                if(c.IsVisible && c.IsTopLevelWindow)
                    return c;
            }
            return null;
        }
    }


}
