/*
 * Writes text to an inner writer, inserting a single space between separate writes when the
 * adjoining characters need one, and capitalising the very first letter written. The last
 * character written is kept in _chLast; '\0' means nothing has been written yet, which triggers
 * the capitalisation. Each write checks only the boundary between the previous output and its
 * first character, so the contents of a buffer are passed through unchanged. BeginFormat and
 * EndFormat add spaces around a formatted span and pass the calls on to the inner writer when it
 * also implements ITextFormatWriter.
 */
using System;
using System.IO;
using System.Globalization;
using System.Security.Permissions;

namespace Solveto.IO
{
    /// <summary>
    /// スペースを自動的に付加してテキストを書き込む。
    /// TextWriter を継承したクラス サンプル
    /// </summary>
    public class SmartTextWriter : TextWriterWrapper, ITextFormatWriter
    {
        /// <summary>Last write character.</summary>
        private char _chLast;

        public SmartTextWriter()
        {
        }
        public SmartTextWriter(TextWriter writer) : base(writer)
        {
        }
        /// <summary>
        /// With no previous character a lowercase value is written in upper case; otherwise
        /// IsSpaceRequired decides on a separating space. Writing '\0' returns the writer to its
        /// start state.
        /// </summary>
        public override void Write(char value)
        {
            var io = GetInnerWriter();
            var chLast = _chLast;
            if (chLast != '\0')
            {
                if (IsSpaceRequired(chLast, value))
                    io.Write(' ');
                io.Write(value);
            }
            else if (Char.IsLower(value))
            {
                io.Write(Char.ToUpper(value));
            }
            else
            {
                io.Write(value);
            }
            _chLast = value;
        }
        /// <summary>
        /// Write the specific characters in the buffer.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            // Rejects a null buffer, negative index or count, and a range that runs past the end
            // of the buffer.
            Logging.ValidateArgumentIsNotNull(buffer, "buffer");
            if (index < 0)
                throw new ArgumentOutOfRangeException("index");
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");
            int end = index + count;
            if (end > buffer.Length)
                throw new ArgumentException();

            // Returns before reading buffer[index], which may be past the end when count is zero,
            // and leaves _chLast unchanged.
            if (count == 0)
                return;

            var io = GetInnerWriter();
            var chLast = _chLast;
            var chFirst = buffer[index];
            if (chLast != '\0')
            {
                if (IsSpaceRequired(chLast, chFirst))
                    io.Write(' ');
            }
            else if (Char.IsLower(chFirst))
            {
                // The capitalised first character is written on its own, so index and count are
                // advanced past it before the rest of the buffer is written.
                io.Write(Char.ToUpper(chFirst));
                index++;
                count--;
            }
            io.Write(buffer, index, count);
            // Uses the end computed before the adjustment above, so it is always the last
            // character of the original range.
            _chLast = buffer[end - 1];
        }
        /// <summary>
        /// Determine whether a space is required between ch1 and ch2.
        /// </summary>
        /// <param name="ch1">first character</param>
        /// <param name="ch2">second character</param>
        internal static bool IsSpaceRequired(char ch1, char ch2)
        {
            // テキスト成形
            //   <symbol>  |<op-cl>|<cj-le>| 英単語  |
            // <symbol>    |     1 |    33 |    48   |
            // <op-cl>     |   240 |     0 |    16   |
            // <cj-le>     |     0 |     0 |     0   |
            // 英単語      |     3 |     0 |     3   |
            TypographyCategory cat1 = GetTypographyCategory(ch1);
            TypographyCategory cat2 = GetTypographyCategory(ch2);
            // A space is needed when the low nibble of cat1 and the high nibble of cat2 share a
            // bit. For two letters: (0x13 << 4) & 0x13 = 0x130 & 0x13 = 0x10, so a space is
            // written. For two CJK letters: 0x210 & 0x21 = 0, so no space. A Symbol on either side
            // gives 0, as does Letter followed by ClosePunctuation (0x130 & 0x03 = 0). Letter
            // followed by OpenPunctuation gives 0x130 & 0x30 = 0x30, so a space is written.
            int combine = ((((byte)cat1) << 4) & (byte)cat2) & 0xF0;
            return combine != 0;
        }
        /// <summary>
        /// Returns the category of the character.
        /// </summary>
        private enum TypographyCategory : int
        {
            /// <summary>ModifierLetter, NonSpacingMark, SpacingCombiningMark, EnclosingMark, OtherNumber, SpaceSeparator, LineSeparator, ParagraphSeparator, Control, Format, ConnectorPunctuation, DashPunctuation, OtherPunctuation, MathSymbol, CurrencySymbol, ModifierSymbol, OtherSymbol, OtherNotAssigned</summary>
            Symbol = 0 ,

            /// <summary>UppercaseLetter, LowercaseLetter, TitlecaseLetter, OtherLetter, DecimalDigitNumber, LetterNumber</summary>
            Letter = 19,

            /// <summary>Hiragana, Katakana and CJK ideographs</summary>
            CjkLetter = 33,

            /// <summary>OpenPunctuation, InitialQuotePunctuation</summary>
            OpenPunctuation = 48,

            /// <summary>ClosePunctuation, FinalQuotePunctuation</summary>
            ClosePunctuation = 3,
        }
        /// <summary>
        /// Maps each Unicode category to one of the enum values whose nibbles drive
        /// IsSpaceRequired.
        /// </summary>
        private static TypographyCategory GetTypographyCategory(char ch)
        {
            UnicodeCategory cat = Char.GetUnicodeCategory(ch);
            switch (cat)
            {
                case UnicodeCategory.ModifierLetter:
                case UnicodeCategory.NonSpacingMark:
                case UnicodeCategory.SpacingCombiningMark:
                case UnicodeCategory.EnclosingMark:
                case UnicodeCategory.OtherNumber:
                case UnicodeCategory.SpaceSeparator:
                case UnicodeCategory.LineSeparator:
                case UnicodeCategory.ParagraphSeparator:
                case UnicodeCategory.Control:
                case UnicodeCategory.Format:
                case UnicodeCategory.ConnectorPunctuation:
                case UnicodeCategory.DashPunctuation:
                case UnicodeCategory.OtherPunctuation:
                case UnicodeCategory.MathSymbol:
                case UnicodeCategory.CurrencySymbol:
                case UnicodeCategory.ModifierSymbol:
                case UnicodeCategory.OtherSymbol:
                case UnicodeCategory.OtherNotAssigned:
                    return TypographyCategory.Symbol;
                default:
                    // A category not listed is logged and treated as Symbol, so it never causes a
                    // space.
                    Logging.Fail("'{0}'.Category={1}", ch, cat);
                    return TypographyCategory.Symbol;

                case UnicodeCategory.OpenPunctuation:
                case UnicodeCategory.InitialQuotePunctuation:
                    return TypographyCategory.OpenPunctuation;
                case UnicodeCategory.ClosePunctuation:
                case UnicodeCategory.FinalQuotePunctuation:
                    return TypographyCategory.ClosePunctuation;
                case UnicodeCategory.UppercaseLetter:
                case UnicodeCategory.LowercaseLetter:
                case UnicodeCategory.TitlecaseLetter:
                case UnicodeCategory.OtherLetter:
                case UnicodeCategory.DecimalDigitNumber:
                case UnicodeCategory.LetterNumber:
                case UnicodeCategory.Surrogate:
                case UnicodeCategory.PrivateUse:
                    // Letter-like characters in these ranges count as CjkLetter; this includes
                    // surrogate and private-use code units that fall in them. All others count as
                    // Letter.
                    if (ch >= 0x3041 && ch <= 0x31FF || ch >= 0x3400 && ch <= 0x34FF || ch >= 0x4E00 && ch <= 0x9FFF)
                        return TypographyCategory.CjkLetter;
                    return TypographyCategory.Letter;
            }
        }
        /// <see cref="ITextFormatWriter.BeginFormat"/>
        public bool BeginFormat(TextFormatType type)
        {
            var wr = GetInnerWriter();
            // Once text has been written, a separating space is added. Setting _chLast to ' ' (a
            // Symbol) stops the next character from adding a second space or being capitalised.
            if (_chLast != '\0')
            {
                wr.Write(' ');
                _chLast = ' ';
            }
            var iw = wr as ITextFormatWriter;
            // Returns false when the inner writer cannot format, but the space above has still
            // been written.
            return iw != null && iw.BeginFormat(type);
        }
        /// <see cref="ITextFormatWriter.EndFormat"/>
        public void EndFormat()
        {
            var wr = GetInnerWriter();
            var iw = wr as ITextFormatWriter;
            if (iw != null)
                iw.EndFormat();
            // A trailing space is always written after the span, even when the inner writer has no
            // formatting support.
            wr.Write(' ');
            _chLast = ' ';
        }
    }
}
