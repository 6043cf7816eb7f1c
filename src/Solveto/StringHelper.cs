/*
 * Static string utilities for building messages with trailing line breaks, joining any sequence,
 * removing or replacing characters, and splitting into trimmed non-empty items. Two of them handle
 * format strings. ParseFormatString walks composite "{0}" strings and reports literal and
 * placeholder spans through callbacks. ReplaceFormat fills named "{name:options}" placeholders
 * through a regex and an evaluator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Solveto
{
    public static class StringHelper
    {
        /// <summary>
        /// A shared zero-length array; having no elements, it holds nothing a caller could change.
        /// </summary>
        public static readonly String[] EmptyArray = new String[0];

        public static void AppendNewLineIfNot(StringBuilder buffer)
        {
            Logging.ValidateArgumentIsNotNull(buffer, "buffer");

            // An empty buffer stays empty, and text already ending in '\r' or '\n' gets no second
            // line break.
            int length = buffer.Length;
            if (length > 0)
            {
                var ch = buffer[length - 1];

                switch (ch)
                {
                case '\n':
                case '\r':
                    break;

                default:
                    buffer.Append(Environment.NewLine);
                    break;
                }
            }
        }

        /// <summary>
        /// A null sequence yields an empty string. A string[] is joined directly and a
        /// List&lt;String&gt; is copied to an array. Any other sequence is converted item by item
        /// with Convert.ToString, which turns null items into empty text.
        /// </summary>
        public static String Join(String separator, IEnumerable value)
        {
            if (value == null)
                return String.Empty;

            String[] s = value as String[];
            if (s == null)
            {
                var sl = value as List<String>;
                if (sl != null)
                {
                    s = sl.ToArray();
                }
                else
                {
                    sl = new List<String>();
                    foreach (var o in value)
                        sl.Add(Convert.ToString(o));
                    s = sl.ToArray();
                }
            }
            return String.Join(separator, s);
        }

        /// <summary>
        /// Joins the items with the separator; see <see cref="Join"/>.
        /// </summary>
        public static String ToString(IEnumerable items, String separator)
        {
            return Join(separator, items);
        }

        /// <summary>
        /// Replaces every char of <paramref name="chars"/> in <paramref name="value"/> with
        /// <paramref name="replacement"/>, or removes it when the replacement is '\0'.
        /// </summary>
        public static String Replace(String value, Char[] chars, Char replacement)
        {
            // Returns the same instance when nothing matches. Example: with chars {'-', '_'},
            // "a-b_c" becomes "abc" for '\0' and "a b c" for ' '.
            if (String.IsNullOrEmpty(value) || value.IndexOfAny(chars) < 0)
                return value;

            var sb = new StringBuilder(value.Length);
            foreach (var ch in value)
            {
                if (Array.IndexOf(chars, ch) < 0)
                    sb.Append(ch);
                else if (replacement != '\0')
                    sb.Append(replacement);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses a composite format string ("text {0} text") from <paramref name="start"/>.
        /// <paramref name="onLiteral"/> gets each run of literal text, <paramref name="onPlaceholder"/>
        /// the index part of each placeholder, both as (format, index, count).
        /// "{{" and "}}" are literal braces.
        /// </summary>
        public static void ParseFormatString(String format, int start, Action<String, int, int> onLiteral, Action<String, int, int> onPlaceholder)
        {
            Logging.ValidateArgumentIsNotNull(format, "format");

            int c = format.Length;
            int head = start;
            int i = start;
            while (i < c)
            {
                var ch = format[i];
                if (ch != '{' && ch != '}')
                {
                    ++i;
                    continue;
                }

                // Example "a{{b{0,5:x}c": the literal "a", the escaped brace as the one-character
                // literal "{", the literal "b", the placeholder span "0" (cut at the comma), then
                // the literal "c".
                if (i > head)
                    onLiteral(format, head, i - head);

                if (i + 1 < c && format[i + 1] == ch)
                {
                    // escaped brace
                    onLiteral(format, i, 1);
                    i += 2;
                    head = i;
                    continue;
                }

                // A lone '}' outside a placeholder, or a '{' with no closing '}', throws
                // FormatException; the index text itself is not checked to be a number.
                if (ch == '}')
                    throw new FormatException(format);

                int end = format.IndexOf('}', i + 1);
                if (end < 0)
                    throw new FormatException(format);

                int ichIndex = i + 1;
                int cchIndex = end - ichIndex;
                int sep = format.IndexOfAny(new[] { ',', ':' }, ichIndex, cchIndex);
                if (sep >= 0)
                    cchIndex = sep - ichIndex;
                onPlaceholder(format, ichIndex, cchIndex);

                i = end + 1;
                head = i;
            }
            if (c > head)
                onLiteral(format, head, c - head);
        }

        /// <summary>
        /// name takes everything up to the first ':', and options takes the rest up to '}'; neither
        /// may contain a brace.
        /// </summary>
        static readonly Regex _reFormatPlaceholder = new Regex(@"\{(?<name>[^{}:]+)(?::(?<options>[^{}]*))?\}", RegexOptions.Compiled);

        /// <summary>
        /// Replaces the named placeholders "{name}" or "{name:options}" in <paramref name="format"/>
        /// with what <paramref name="evaluator"/> returns for (name, options).
        /// A placeholder for which the evaluator returns null is left as it is.
        /// </summary>
        public static String ReplaceFormat(String format, Func<String, String, String> evaluator)
        {
            if (String.IsNullOrEmpty(format))
                return format;

            // Example: "Hi {user:upper}" calls evaluator("user", "upper"), and "{id}" calls
            // evaluator("id", null) because the options group did not match. A null result keeps
            // the original placeholder text.
            return _reFormatPlaceholder.Replace(format, m =>
            {
                var options = m.Groups["options"];
                var value = evaluator(m.Groups["name"].Value, options.Success ? options.Value : null);
                return value ?? m.Value;
            });
        }

        /// <summary>
        /// A lazy iterator: nothing runs until enumeration, and a null value yields no items. Each
        /// item is trimmed and blank items are dropped, so " a , ,b " with ',' gives "a" and "b".
        /// </summary>
        public static IEnumerable<String> Split(String value, Char separator)
        {
            if (value != null)
            {
                int c = value.Length;
                int head = 0;
                while (head < c)
                {
                    if (Char.IsWhiteSpace(value, head))
                    {
                        ++head;
                        continue;
                    }
                    int indexOf = value.IndexOf(separator, head);
                    Logging.Assert(indexOf < 0 || (indexOf >= head && indexOf < c), "{0}-{1}-{2}", head, indexOf, c);
                    if (indexOf < 0)
                        indexOf = c;
                    // Walks back from just before the separator to the last non-whitespace
                    // character; if there is none at or after head, the item is blank and nothing
                    // is yielded.
                    int tail = indexOf - 1;
                    while (tail >= head)
                    {
                        if (!Char.IsWhiteSpace(value, tail))
                        {
                            string s = value.Substring(head, tail - head + 1);
                            Logging.Assert(Object.ReferenceEquals(s, s.Trim()), "Not trimmed properly for \"{0}\"", s);
                            yield return s;
                            break;
                        }
                        --tail;
                    }
                    head = indexOf + 1;
                }
            }
        }

        /// <summary>
        /// Returns a new list filled from one enumeration of collection.
        /// </summary>
        public static List<T> ToList<T>(IEnumerable<T> collection)
        {
            var list = new List<T>();
            list.AddRange(collection);
            return list;
        }
    }
}
