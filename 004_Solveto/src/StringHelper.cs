using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Solveto
{
    public static class StringHelper
    {
        public static readonly String[] EmptyArray = new String[0];

        public static void AppendNewLineIfNot(StringBuilder buffer)
        {
            Logging.ValidateArgumentIsNotNull(buffer, "buffer");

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

        public static List<T> ToList<T>(IEnumerable<T> collection)
        {
            var list = new List<T>();
            list.AddRange(collection);
            return list;
        }
    }
}
