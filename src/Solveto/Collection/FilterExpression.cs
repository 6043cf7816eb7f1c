/*
 * Builds boolean filters over values and parses a ';'-separated pattern string into a tree of
 * them. Leaf string filters match by exact text, prefix, suffix or substring. Or, And and Not
 * nodes combine them. Parse sorts each trimmed item into a bucket by its leading and trailing '*'
 * and by the negation character. It joins the include buckets with OR, then ANDs the result with
 * NOT of the recursively parsed excludes. ToString walks the same tree back into pattern text, and
 * each node prefixes its terms with the separators it is handed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Solveto.Collection
{
    /// <summary>
    /// In the ToString overload, separator1 is written before the first term a node emits and
    /// separator2 before each later term. Callers chain these so a whole tree prints as one
    /// separated list.
    /// </summary>
    public abstract class FilterExpression<T>
    {
        public abstract bool IsMatch(T item);

        public abstract void ToString(StringBuilder output, string separator1, string separator2);

        /// <summary>
        /// Starting with a null leading separator and ";" between terms gives text in the form the
        /// one-argument Parse reads, for example "a;-b" for a AND NOT b.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            ToString(sb, null, ";");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Parse uses this for a lone "*" item, and also when only exclude items are given, so that
    /// everything not excluded is kept.
    /// </summary>
    public class FilterTrueExpression<T> : FilterExpression<T>
    {
        /// <summary>
        /// A special expression that matches everything.
        /// </summary>
        public FilterTrueExpression()
        {
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool IsMatch(T item)
        {
            return true;
        }

        public override void ToString(StringBuilder output, string separator1, string separator2)
        {
            // StringBuilder.Append of a null string appends nothing, so at the start of the output
            // only "*" is written.
            output.Append(separator1);
            output.Append("*");
        }
    }

    /// <summary>
    /// Inverts a single inner filter. Parse wraps the excludes in this.
    /// </summary>
    public class FilterNotExpression<T> : FilterExpression<T>
    {

        private readonly FilterExpression<T> _InnerFilter;

        public FilterNotExpression(FilterExpression<T> innerFilter)
        {
            Logging.ValidateArgumentIsNotNull(innerFilter, "innerFilter");
            _InnerFilter = innerFilter;
        }

        public FilterExpression<T> InnerFilter
        {
            get { return _InnerFilter; }
        }

        public override bool IsMatch(T item)
        {
            return !InnerFilter.IsMatch(item);
        }

        public override void ToString(StringBuilder output, string separator1, string separator2)
        {
            // Writes no marker of its own; it appends "-" to both separators so that every term
            // the inner filter emits is prefixed. An inner Or of "b" and "c" reached with leading
            // ";" writes ";-b;-c".
            InnerFilter.ToString(output, separator1 + "-", separator2 + "-");
        }
    }

    /// <summary>
    /// Base class to encapsulate multiple child filters (OR and AND).
    /// </summary>
    public abstract class MultipleFilterExpression<T> : FilterExpression<T>
    {
        /// <summary>
        /// The enumerable is stored as given and enumerated again on every IsMatch and ToString
        /// call.
        /// </summary>
        private readonly IEnumerable<FilterExpression<T>> _ChildFilters;

        protected MultipleFilterExpression(IEnumerable<FilterExpression<T>> filters)
        {
            Logging.ValidateArgumentIsNotNull(filters, "filters");
            _ChildFilters = filters;
        }

        protected IEnumerable<FilterExpression<T>> ChildFilters
        {
            get { return _ChildFilters; }
        }

        public override void ToString(StringBuilder output, string separator1, string separator2)
        {
            foreach (FilterExpression<T> child in ChildFilters)
            {
                child.ToString(output, separator1, separator2);
                // Only the first child gets separator1; every later child is preceded by
                // separator2.
                separator1 = separator2;
            }
        }
    }

    /// <summary>
    /// Logical OR based on a list of other expressions.
    /// </summary>
    public class FilterOrExpression<T> : MultipleFilterExpression<T>
    {
        /// <summary>
        /// OR together the expressions.
        /// </summary>
        public FilterOrExpression(IEnumerable<FilterExpression<T>> filters) : base(filters)
        {
        }
        public FilterOrExpression(params FilterExpression<T>[] filters) : this((IEnumerable<FilterExpression<T>>)filters)
        {
        }

        /// <summary>
        /// Short-circuits on the first child that matches. With no children, the result is false.
        /// </summary>
        public override bool IsMatch(T item)
        {
            foreach (FilterExpression<T> child in ChildFilters)
            {
                if (child.IsMatch(item))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Logical AND based on a list of other expressions.
    /// </summary>
    public class FilterAndExpression<T> : MultipleFilterExpression<T>
    {
        /// <summary>
        /// AND together the expressions.
        /// </summary>
        public FilterAndExpression(IEnumerable<FilterExpression<T>> filters) : base(filters)
        {
        }
        public FilterAndExpression(params FilterExpression<T>[] filters) : this((IEnumerable<FilterExpression<T>>)filters)
        {
        }

        /// <summary>
        /// Short-circuits on the first child that fails. With no children, the result is true.
        /// </summary>
        public override bool IsMatch(T item)
        {
            foreach (FilterExpression<T> child in ChildFilters)
            {
                if (!child.IsMatch(item))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Holds a comparer, compare options and a list of plain pattern texts for the four string
    /// matchers below, and also hosts the Parse entry points that build them.
    /// </summary>
    public abstract class StringFilterExpression : FilterExpression<string>
    {
        private readonly CompareInfo _CompareInfo;
        private readonly CompareOptions _CompareOptions;
        private readonly IEnumerable<string> _Strings;

        protected StringFilterExpression(CompareInfo comparer, CompareOptions options, IEnumerable<string> list)
        {
            // A null comparer falls back to the current culture as it is when the filter is
            // constructed, not when it matches.
            if (comparer == null)
            {
                comparer = CultureInfo.CurrentCulture.CompareInfo;
                Logging.Assert(comparer != null, "comparer");
            }
            _CompareInfo = comparer;
            _CompareOptions = options;

            Logging.ValidateArgumentIsNotNull(list, "list");
            _Strings = list;
        }

        /// <summary>
        /// Keeps only strings that match in the list.
        /// Example:
        ///   text1;text2
        ///   -text;-text2
        ///   text;*text;text*;*text*
        /// </summary>
        public static FilterExpression<string> Parse(string expression)
        {
            Logging.ValidateArgumentIsNotNullNorEmpty(expression, "expression");
            // Matching is case-insensitive and '-' marks an exclude. For "*.txt;-a*", "notes.TXT"
            // matches, while "a.txt" is rejected by the exclude.
            return Parse(null, CompareOptions.IgnoreCase, '-', expression.Split(';'));
        }

        /// <summary>
        /// Given a list of ';' separated strings, create a logical filter.
        /// </summary>
        public static FilterExpression<string> Parse(CompareInfo comparer, CompareOptions options, char chNot, params string[] items)
        {
            // An empty array is rejected with the same exception as null.
            if (items == null || items.Length == 0)
            {
                throw new ArgumentNullException("items");
            }

            return Parse(comparer, options, chNot, (IEnumerable<string>)items);
        }

        /// <summary>
        /// Given a list of strings, create a logical filter.
        /// </summary>
        public static FilterExpression<string> Parse(CompareInfo comparer, CompareOptions options, char chNot, IEnumerable<string> items)
        {
            // Same fallback as the constructor; the resolved comparer is then shared by every leaf
            // filter built below, including the exclude filters.
            if (comparer == null)
            {
                comparer = CultureInfo.CurrentCulture.CompareInfo;
                Logging.Assert(comparer != null, "comparer");
            }

            Logging.ValidateArgumentIsNotNull(items, "items");

            bool match_all = false;
            List<string> list_equal = new List<string>();
            List<string> list_starts_with = new List<string>();
            List<string> list_ends_with = new List<string>();
            List<string> list_somewhere = new List<string>();
            List<string> list_excludes = new List<string>();

            foreach (string rawItem in items)
            {
                // Trimming first means " -a " still counts as an exclude and " * " as match-all.
                string item = rawItem.Trim(); // in case user spaces it out
                if (item == null)
                {
                    continue;
                }
                int item_length = item.Length;
                if (item_length == 0)
                {
                    continue;
                }
                char ch_start = item[0];

                // first character is for exclude "-"
                if (ch_start == chNot)
                {
                    // Only the negation character is stripped; any '*' in the remaining text is
                    // classified later, when the excludes are parsed again.
                    list_excludes.Add(item.Substring(1));
                    continue;
                }

                // "*" is for wildcard anywhere/everywhere

                bool ch_start_star;
                if (ch_start == '*')
                {
                    // A lone "*" only sets a flag, so later items are still read and any excludes
                    // still apply.
                    if (item_length == 1)
                    {
                        // just "*" to match everything
                        match_all = true;
                        continue;
                    }
                    ch_start_star = true;
                }
                else
                {
                    ch_start_star = false;
                }

                // For "*" itself this is never reached; for a two-character "**" both ends are
                // stars, which yields an empty contains text.
                bool ch_end_star = item[item_length-1]=='*';

                if (ch_start_star)
                {
                    // "*ab*" stores "ab" for contains and "*ab" stores "ab" for ends-with.
                    if (ch_end_star)
                    {
                        //*()* - contains somewhere
                        list_somewhere.Add(item.Substring(1, item_length - 2));
                    }
                    else
                    {
                        //*() - ends with
                        list_ends_with.Add(item.Substring(1));
                    }
                }
                else
                {
                    // "ab*" stores "ab" for starts-with, and "ab" with no star is kept for exact
                    // comparison.
                    if (ch_end_star)
                    {
                        //()* - starts with
                        list_starts_with.Add(item.Substring(0, item_length - 1));
                    }
                    else
                    {
                        //() - exact
                        list_equal.Add(item);
                    }
                }
            }

            FilterExpression<string> filter_include;

            // Match-all makes every other include bucket redundant, so they are dropped.
            if (match_all)
            {
                filter_include = new FilterTrueExpression<string>();
            }
            else
            {
                List<FilterExpression<string>> filters = new List<FilterExpression<string>>(4);
                if (list_equal.Count > 0)
                {
                    filters.Add(
                        new StringEqualsExpression(comparer,options,list_equal)
                    );
                }
                if (list_starts_with.Count > 0)
                {
                    filters.Add(
                        new StringStartsWithExpression(comparer,options,list_starts_with)
                    );
                }
                if (list_ends_with.Count > 0)
                {
                    filters.Add(
                        new StringEndsWithExpression(comparer,options,list_ends_with)
                    );
                }
                if (list_somewhere.Count > 0)
                {
                    filters.Add(
                        new StringContainsExpression(comparer,options,list_somewhere)
                    );
                }

                // The count of non-empty include kinds decides the shape: none, a single leaf used
                // as is, or an Or over several leaves.
                switch (filters.Count)
                {
                    case 0:
                        // Input with no usable items at all, such as ";" or "  ", ends up here and
                        // throws.
                        if (list_excludes.Count == 0)
                        {
                            throw new ArgumentNullException();
                        }
                        // only excludes given, so include everything else
                        filter_include = new FilterTrueExpression<string>();
                        break;
                    case 1:
                        filter_include = filters[0];
                        break;

                    default:
                        filter_include = new FilterOrExpression<string>(filters);
                        break;
                }

            }

            if (list_excludes.Count > 0)
            {
                // The excludes are parsed again with NUL as the negation character, so "--a"
                // excludes the literal text "-a". An exclude of "-*" becomes a True filter, and
                // its negation then matches nothing.
                FilterExpression<string> filter_exclude = Parse(comparer, options, '\x0', list_excludes);
                filter_exclude = new FilterNotExpression<string>(filter_exclude);
                // The result keeps an item only if it passes the includes and matches none of the
                // excludes.
                filter_include = new FilterAndExpression<string>(filter_include, filter_exclude);
            }
            return filter_include;
        }

        protected CompareInfo CompareInfo
        {
            get { return _CompareInfo; }
        }

        protected CompareOptions CompareOptions
        {
            get { return _CompareOptions; }
        }

        protected IEnumerable<string> Strings
        {
            get { return _Strings; }
        }

        //============================================================

        public class StringEqualsExpression : StringFilterExpression
        {
            /// <summary>
            /// Exact match means Compare returns 0 under the stored options, so with IgnoreCase
            /// "ABC" equals "abc".
            /// </summary>
            public StringEqualsExpression(CompareInfo comparer, CompareOptions options, IEnumerable<string> list) : base(comparer,options,list)
            {
            }

            public override bool IsMatch(string item)
            {
                CompareInfo c = CompareInfo;
                CompareOptions o = CompareOptions;

                foreach (string s in Strings)
                {
                    if (c.Compare(s, item, o) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            public override void ToString(StringBuilder output, string separator1, string separator2)
            {
                // Prints each text bare, which Parse reads back as an exact item.
                foreach (string text in Strings)
                {
                    output.Append(separator1);
                    output.Append(text);

                    separator1 = separator2;
                }
            }
        }

        //============================================================

        public class StringStartsWithExpression : StringFilterExpression
        {
            public StringStartsWithExpression(CompareInfo comparer, CompareOptions options, IEnumerable<string> list) : base(comparer,options,list)
            {
            }

            public override bool IsMatch(string item)
            {
                CompareInfo c = CompareInfo;
                CompareOptions o = CompareOptions;

                foreach (string s in Strings)
                {
                    // The candidate item is the source and the pattern is the prefix: pattern "ab"
                    // matches "abc" but not "xab".
                    if (c.IsPrefix(item, s, o))
                    {
                        return true;
                    }
                }

                return false;
            }

            public override void ToString(StringBuilder output, string separator1, string separator2)
            {
                foreach (string text in Strings)
                {
                    output.Append(separator1);
                    output.Append(text);
                    // Puts back the trailing '*' that Parse stripped, so the text parses into the
                    // same starts-with filter.
                    output.Append('*');

                    separator1 = separator2;
                }
            }
        }

        //============================================================

        public class StringEndsWithExpression : StringFilterExpression
        {
            public StringEndsWithExpression(CompareInfo comparer, CompareOptions options, IEnumerable<string> list) : base(comparer,options,list)
            {
            }

            public override bool IsMatch(string item)
            {
                CompareInfo c = CompareInfo;
                CompareOptions o = CompareOptions;

                foreach (string s in Strings)
                {
                    // Pattern "ab" matches "xab" but not "abc".
                    if (c.IsSuffix(item, s, o))
                    {
                        return true;
                    }
                }

                return false;
            }

            public override void ToString(StringBuilder output, string separator1, string separator2)
            {
                foreach (string text in Strings)
                {
                    output.Append(separator1);
                    // Puts back the leading '*' that Parse stripped.
                    output.Append('*');
                    output.Append(text);

                    separator1 = separator2;
                }
            }
        }

        //============================================================

        public class StringContainsExpression : StringFilterExpression
        {
            public StringContainsExpression(CompareInfo comparer, CompareOptions options, IEnumerable<string> list) : base(comparer,options,list)
            {
            }

            public override bool IsMatch(string item)
            {
                CompareInfo c = CompareInfo;
                CompareOptions o = CompareOptions;

                foreach (string s in Strings)
                {
                    // Any position counts as a hit, including position 0.
                    if (c.IndexOf(item, s, o) >= 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            public override void ToString(StringBuilder output, string separator1, string separator2)
            {
                foreach (string text in Strings)
                {
                    output.Append(separator1);
                    // Wraps the text in both stars, which is the form Parse reads as contains.
                    output.Append('*');
                    output.Append(text);
                    output.Append('*');

                    separator1 = separator2;
                }
            }
        }
    }
}
