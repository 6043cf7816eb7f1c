/*
 * Reads a form value from a WinForms HtmlDocument by element id. For an INPUT it uses the value
 * attribute and for a SPAN the inner text, trimmed. It returns null when the id is missing or the
 * tag is another kind, and an empty string when the value is null.
 */
using System;
using System.Web;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    /// <summary>
    /// Dense; static methods & misc; util class for basic HTML functionality.
    /// </summary>
    public class HtmlHelper
    {
        public static string GetValueById(HtmlDocument doc, string id)
        {
            Logging.ValidateArgumentIsNotNull(doc, "doc");
            Logging.ValidateArgumentIsNotNullNorEmpty(id, "id");

            HtmlElement idBox = doc.GetElementById(id);
            if (idBox == null)
            {
                Logging.Verbose("GetElementById({0})=null", id);
                return null;
            }
            Logging.Verbose("GetElementById({0})={1}", id,idBox.OuterHtml);

            string val;
            // TagName is compared in uppercase; other tags are logged as failures and give null.
            switch (idBox.TagName)
            {
                case "INPUT":
                    val = idBox.GetAttribute("value");
                    break;
                case "SPAN":
                    val = idBox.InnerText;
                    break;
                default:
                    Logging.Fail("Unknown tag {0}", idBox.OuterHtml);
                    return null;
            }
            if (val == null)
            {
                return string.Empty;
            }
            val = val.Trim();

            Logging.Verbose("GetElementById({0}).Value=\"{1}\"", id, val);
            return val;
        }
    }
}
