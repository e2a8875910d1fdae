/*
 * Decides whether a DataRow passes a filter. The filter's regex is tested against the row's
 * destination column value, and Include chooses whether a match keeps or drops the row.
 */
namespace Valvabex.Portal.Runs
{
    using System.Data;
    using System.Text.RegularExpressions;

    internal class FilterCheck
    {
        private readonly Filter m_filter;
        private readonly Regex m_regex;

        public FilterCheck(Filter filter)
        {
            // The pattern is parsed once per check, and an invalid pattern throws
            // ArgumentException here.
            m_regex = new Regex(filter.Pattern);
            m_filter = filter;
        }

        public bool Include(DataRow row)
        {
            // A DBNull cell becomes an empty string, which patterns such as ^$ match.
            string value = row[m_filter.DestinationColumn].ToString();
            bool isFoundInPattern = m_regex.IsMatch(value);
            if (m_filter.Include)
            {
                return isFoundInPattern;
            }

            return !isFoundInPattern;
        }
    }
}
