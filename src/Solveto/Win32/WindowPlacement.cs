using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Solveto.Win32
{
    /// <summary>
    /// The normal bounds and the state of a window, kept in the settings as "left,top,width,height,state"
    /// (the form of <see cref="Solveto.Windows.Forms.FormState.Value"/>).
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(WindowPlacement.Converter))]
    public class WindowPlacement
    {
        public Rectangle NormalBounds { get; set; }

        public FormWindowState WindowState { get; set; }

        public bool IsEmpty
        {
            get { return NormalBounds.Width <= 0 || NormalBounds.Height <= 0; }
        }

        public override string ToString()
        {
            var r = NormalBounds;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", r.Left, r.Top, r.Width, r.Height, WindowState);
        }

        public static WindowPlacement Parse(string value)
        {
            Logging.ValidateArgumentIsNotNull(value, "value");
            string[] parts = value.Split(',');
            if (parts.Length < 4)
                throw new FormatException(value);
            var ci = CultureInfo.InvariantCulture;
            var placement = new WindowPlacement
            {
                NormalBounds = new Rectangle(int.Parse(parts[0], ci), int.Parse(parts[1], ci), int.Parse(parts[2], ci), int.Parse(parts[3], ci)),
            };
            if (parts.Length > 4)
                placement.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), parts[4].Trim());
            return placement;
        }

        /// <summary>
        /// Converts to and from the string form, so that the settings keep a placement as a string.
        /// </summary>
        public class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
            }

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                var s = value as string;
                if (s != null)
                    return string.IsNullOrEmpty(s) ? null : Parse(s);
                return base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                    return value != null ? value.ToString() : string.Empty;
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }
}
