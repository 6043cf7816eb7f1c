/*
 * Compares, orders and hashes strings with one CompareInfo and a fixed set of CompareOptions, so
 * an instance can ignore case, diacritics, kana type, width and optionally symbols wherever a
 * StringComparer is accepted. Static properties hand out shared instances for the invariant
 * culture and a cached one for the current culture. Separately, NormalzieCompatibilityCharacters
 * rewrites characters of the U+FF01–U+FFEF block through the Win32 LCMapStringW call. It groups
 * neighbouring characters that need the same mapping flag into one call.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;
using System.ComponentModel;

namespace Solveto
{
    /// <summary>
    /// <see cref="StringComparer"/>
    /// を代替する同種のクラス。
    /// </summary>
    /// <remarks>
    /// 単に慣用句を追加するだけではなく、全角半角の同一視など、
    /// .NET では実装できないマッチング法があるので、自分で実装。
    /// </remarks>
    public class StringComparer2 : StringComparer
    {
        /// <summary>
        /// GetNormalizeFlags splits U+FF01..U+FFEF at these bounds. Below U+FF61, and from U+FFE0
        /// up to U+FFE7, characters get HalfWidth; from U+FF61 to U+FFDF, and from U+FFE8 up, they
        /// get FullWidth.
        /// </summary>
        const char
            FullWidthHalfWidthFirst = '！', // 0xFF01
            FullWidthFirst = '！', // 0xFF01
            HalfWidthFirst = '｡', // 0xFF61
            FullWidthFirst2 = '￠', // 0xFFE0,
            HalfWidthFirst2 = '￨', // 0xFFE8
            FullWidthHalfWidthLast = '\uFFEF'; // 0xFFEF
        
        public static readonly CompareOptions IgnoreVariants =
            CompareOptions.IgnoreCase
            | CompareOptions.IgnoreNonSpace
            | CompareOptions.IgnoreKanaType
            | CompareOptions.IgnoreWidth;

        public static readonly CompareOptions IgnoreAll =
            IgnoreVariants
            | CompareOptions.IgnoreSymbols;

        private static StringComparer2 _CurrentCultureIgnoreVariants;

        /// <summary>
        /// These initializers call Create with IgnoreVariants and IgnoreAll, which works because
        /// those fields are declared above. Static field initializers run in text order, so moving
        /// these lines up would pass CompareOptions.None.
        /// </summary>
        private static readonly StringComparer2
            _InvariantCultureIgnoreVariants = Create(CultureInfo.InvariantCulture, IgnoreVariants),
            _InvariantCultureIgnoreAll = Create(CultureInfo.InvariantCulture, IgnoreAll);
        
        private readonly CompareInfo _CompareInfo;
        private readonly CompareOptions _CompareOptions;

        [DllImport("kernel32", EntryPoint = "LCMapStringW", SetLastError = true, ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int LCMapString(int lcid, LCMapFlags dwMapFlags, string lpSrcStr, int cchSrc, [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex=3)] char[] lpDestStr, int cchDest);

        /// <summary>
        /// A null culture means the thread's current culture at construction; later culture changes
        /// don't reach the instance.
        /// </summary>
        protected StringComparer2(CultureInfo culture, CompareOptions options)
        {
            if (culture == null)
                culture = CultureInfo.CurrentCulture;
            this._CompareInfo = culture.CompareInfo;
            this._CompareOptions = options;
        }

        public static StringComparer2 Create(CultureInfo culture, CompareOptions options)
        {
            return new StringComparer2(culture, options);
        }

        /// <summary>
        /// Built on first access from the culture current at that moment and then cached, so later
        /// callers with another culture still get that first instance.
        /// </summary>
        public static StringComparer2 CurrentCultureIgnoreVariants
        {
            get
            {
                StringComparer2 current = StringComparer2._CurrentCultureIgnoreVariants;
                if (current == null)
                {
                    current = new StringComparer2(CultureInfo.CurrentCulture, IgnoreVariants);
                    StringComparer2._CurrentCultureIgnoreVariants = current;
                }
                return current;
            }
        }

        public static StringComparer2 InvariantCultureIgnoreVariants
        {
            get
            {
                return _InvariantCultureIgnoreVariants;
            }
        }

        public static StringComparer2 InvariantCultureIgnoreAll
        {
            get
            {
                return _InvariantCultureIgnoreAll;
            }
        }

        public override int Compare(string x, string y)
        {
            return _CompareInfo.Compare(x, y, _CompareOptions);
        }

        public override bool Equals(string x, string y)
        {
            return _CompareInfo.Compare(x, y, _CompareOptions) == 0;
        }

        /// <summary>
        /// Hashing the sort key under the same options keeps hashes equal for strings that Equals
        /// treats as equal, such as "ABC" and "ａｂｃ" under IgnoreVariants.
        /// </summary>
        public override int GetHashCode(string obj)
        {
            return _CompareInfo.GetSortKey(obj, _CompareOptions).GetHashCode();
        }

        public int IndexOf(string source, char value)
        {
            return _CompareInfo.IndexOf(source, value, _CompareOptions);
        }

        #region NormalzieCompatbilityCharacters

        public string NormalzieCompatibilityCharacters(string text)
        {
            /*
             * マニュアルには、以下のような記述がある:
             * 
             * FULLWIDTH, HALFWIDTH flags
             * 
             * ... KOREAN の場合は、以下のような挙動になる ...
             * 
             * FULLWIDTH ... Only widthless → FullWidth
             * HALFWIDTH ... Only FullWidth → HalfWidth
             * 
             * XP 環境で同じにように振る舞っているのか不明だが、少なくとも同じ挙動にするには、
             * 場合分けが必要だった。ここの文字コード判定は emprical なものである。
             */
            return MapString(_CompareInfo.LCID, text, GetNormalizeFlags);
        }

        /// <summary>
        /// Traced: 'Ａ' (U+FF21) is below U+FF61 and gets HalfWidth, and 'ｶ' (U+FF76) lies between
        /// U+FF61 and U+FFE0 and gets FullWidth. Anything outside U+FF01..U+FFEF gets None and is
        /// left as it is.
        /// </summary>
        private static LCMapFlags GetNormalizeFlags(char ch)
        {
            if (ch >= FullWidthHalfWidthFirst
                && ch <= FullWidthHalfWidthLast)
            {
                if (ch < HalfWidthFirst)
                    return LCMapFlags.HalfWidth;
                if (ch < FullWidthFirst2)
                    return LCMapFlags.FullWidth;
                if (ch < HalfWidthFirst2)
                    return LCMapFlags.HalfWidth;
                return LCMapFlags.FullWidth;
            }
            return LCMapFlags.None;
        }

        /// <summary>
        /// Returns the same string instance when no character needs mapping, so the common case
        /// allocates nothing; otherwise work starts at the first mapped index.
        /// </summary>
        private static string MapString(int lcid, string text, Converter<char, LCMapFlags> map)
        {
            for (int ich = 0; ich < text.Length; ++ich)
            {
                if (map(text[ich]) != LCMapFlags.None)
                    return MapStringCore(lcid, text, ich, map);
            }
            return text;
        }

        /// <summary>
        /// Splits the text into runs of equal flags and writes out each run when the flag changes.
        /// start stays 0 while scanning begins at ich, because every earlier character has flag
        /// None, like the initial current, so the first change copies that prefix unchanged.
        /// Example "aＡＢb": at index 1 "a" is copied, at 3 "ＡＢ" goes to LCMapString with HalfWidth,
        /// and the extra pass at index 4 (flag None, stays false) copies "b".
        /// </summary>
        private static string MapStringCore(int lcid, string text, int ich, Converter<char, LCMapFlags> map)
        {
            StringBuilder builder = new StringBuilder(text.Length);
            LCMapFlags current = LCMapFlags.None;
            int start = 0;
            // Twice the whole text length serves as the destination capacity for any single run
            // handed to LCMapString.
            char[] buffer = new char[text.Length * 2];
            for (bool stays = true; stays; ++ich)
            {
                LCMapFlags flags;
                if (ich >= text.Length)
                {
                    flags = LCMapFlags.None;
                    stays = false;
                }
                else
                {
                    var ch = text[ich];
                    flags = map(ch);
                    // Inside this for loop, continue still runs ++ich and moves on to the next
                    // character of the same run.
                    if (flags == current)
                        continue;
                }
                int len = ich - start;
                if (len > 0)
                {
                    switch (current)
                    {
                    case LCMapFlags.None:
                        builder.Append(text, start, len);
                        break;
                    case LCMapFlags.HalfWidth:
                    case LCMapFlags.FullWidth:
                        int ilen = LCMapString(lcid, current, text.Substring(start, len), len, buffer, buffer.Length);
                        // LCMapString returns the count of characters written, or 0 on failure.
                        // Because SetLastError is set, Win32Exception picks up that error code.
                        if (ilen == 0)
                            throw new Win32Exception();
                        builder.Append(buffer, 0, ilen);
                        break;
                    // GetNormalizeFlags only yields None, HalfWidth or FullWidth, so with that map
                    // this branch is not reached.
                    default:
                        Logging.Fail("Unexpected flags {0}", flags);
                        goto case LCMapFlags.HalfWidth;
                    }
                    start = ich;
                }
                current = flags;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Values match the Win32 LCMAP_* flags passed as dwMapFlags; only None, HalfWidth and
        /// FullWidth are used in this class.
        /// </summary>
        private enum LCMapFlags
        {
            None = 0,
            LowerCase = 0x00000100, // lower case letters
            UpperCase = 0x00000200, // upper case letters
            SortKey = 0x00000400, // WC sort key (normalize)
            ByteRev = 0x00000800, // byte reversal
            Hiragana = 0x00100000, // map katakana to hiragana
            Katakana = 0x00200000, // map hiragana to katakana
            HalfWidth = 0x00400000, // map double byte to single byte
            FullWidth = 0x00800000, // map single byte to double byte
            LinguisticCasting = 0x01000000, // use linguistic rules for casing
            SimplifiedChinese = 0x02000000, // map traditional chinese to simplified chinese
            TraditionalChinese = 0x04000000, // map simplified chinese to traditional chinese
        }

        #endregion
    }
}
