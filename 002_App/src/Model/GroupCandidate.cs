/*
 * Holds a titled block of text with a start line, an end line and a pinned flag, validating the
 * title and body once at construction and exposing all values read-only afterwards.
 */
using System;
using Resources;

namespace Model
{
    public sealed class GroupCandidate
    {
        private readonly string _title;
        private readonly int _startLine;
        private readonly int _endLine;
        private readonly bool _isPinned;
        private readonly string _body;

        public GroupCandidate(string title, int startLine, int endLine, bool isPinned, string body)
        {
            // A null, empty or whitespace-only title throws before the body is checked, so when
            // both are invalid the ArgumentException is the one raised.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ArgumentException(StringTable.StringAt693(), StringTable.StringAt694());
            }

            _title = title;
            // The line numbers are stored without range or order checks, so an end line before the
            // start line is accepted; an empty body is also allowed.
            _startLine = startLine;
            _endLine = endLine;
            _isPinned = isPinned;
            _body = body ?? throw new ArgumentNullException(StringTable.StringAt695());
        }

        public string GetTitle()
        {
            return _title;
        }

        public int GetStartLine()
        {
            return _startLine;
        }

        public int GetEndLine()
        {
            return _endLine;
        }

        public bool IsPinned()
        {
            return _isPinned;
        }

        public string GetBody()
        {
            return _body;
        }
    }
}
