/*
 * Adds a first-match lookup over sequences of capture items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solveto.ClickRecorder;
using Solveto.Collection;
using Solveto.Drawing;

namespace Solveto.ClickRecorder
{
    public static class CaptureItemHelper
    {
        /// <summary>
        /// Linear scan that returns the first item whose CaptureType equals type, or null when none
        /// matches or items is empty.
        /// </summary>
        public static CaptureItem CaptureTypeOrDefault(this IEnumerable<CaptureItem> items, CaptureItemType type)
        {
            foreach (var i in items)
            {
                if (i.CaptureType == type)
                    return i;
            }
            return null;
        }
    }
}
