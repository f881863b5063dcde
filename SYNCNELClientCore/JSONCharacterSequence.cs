/*
 * Turns JSON-style escaped text back into plain characters and re-indents compact JSON text for
 * display. Unescape works on the string given to the constructor and walks it one character at a
 * time, with a flag marking the character that follows a backslash. Prettify is static and needs
 * no instance: it inserts line breaks and indentation around structural characters, and tracks
 * whether the scan is inside a quoted string so that brackets, commas and colons inside strings
 * are left alone. The ForEach extension lets Prettify write one indent unit per element of an
 * integer range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SYNCNELClientCore {
    public class JSONCharacterSequence {
        private readonly string _rawBuffer;

        public JSONCharacterSequence(string rawBuffer) {
            _rawBuffer = rawBuffer;
        }

        /// <summary>
        /// unescaping ascii extension characters from _rawBuffer into utf-8 characters
        /// </summary>
        public string Unescape() {
            // The reader returns -1 at the end of the buffer, and that value ends the loop below.
            var stringReader = new StringReader(_rawBuffer);
            var extendedCharacters = new StringBuilder(32);
            // This flag is true only for the one character right after a backslash and is reset
            // once that character is handled. So a doubled backslash yields one backslash, and the
            // next backslash starts a new escape.
            var extendedMode = false;
            while (true) {
                var rawChar = stringReader.Read();
                if (rawChar == -1) break;
                var inputChar = (char) rawChar;
                if (!extendedMode) {
                    if (inputChar == '\\') {
                        extendedMode = true;
                    } else {
                        extendedCharacters.Append(inputChar);
                    }
                } else {
                    if (inputChar == 'U' || inputChar == 'u') {
                        var buffer = new char[4];
                        stringReader.Read(buffer, 0, 4);
                        inputChar = (char) Convert.ToInt32(new string(buffer), 16);
                        extendedCharacters.Append(inputChar);
                    } else {
                        // \b \f \n \r \t stand for their control characters; \" \\ \/ for themselves.
                        var escapeIndex = "bfnrt".IndexOf(inputChar);
                        // For "\t", 't' is at index 4 in "bfnrt", so the tab at index 4 of the
                        // second string is appended. A character not in that list, such as a quote
                        // or slash, is appended as it is.
                        extendedCharacters.Append(escapeIndex < 0 ? inputChar : "\b\f\n\r\t"[escapeIndex]);
                    }
                    extendedMode = false;
                }
            }
            return extendedCharacters.ToString();
        }

        #region reformating json string

        /// <summary>
        /// Example: {"a":1} becomes "{", a newline, four spaces, "\"a\": 1", a newline and "}".
        /// Whitespace already in the input is copied unchanged, so input that is already indented
        /// gains extra spaces.
        /// </summary>
        public static string Prettify(string uglyJsonText) {
            var indentation = 0;
            var quoted = false;
            var sb = new StringBuilder();
            for (var i = 0; i < uglyJsonText.Length; i++) {
                var ch = uglyJsonText[i];
                switch (ch) {
                    case '{':
                    case '[':
                        sb.Append(ch);
                        if (!quoted) {
                            sb.AppendLine();
                            // The depth is raised before the range is built, so the first line
                            // inside a bracket is indented one level deeper than the bracket.
                            Enumerable.Range(0, ++indentation).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case '}':
                    case ']':
                        if (!quoted) {
                            sb.AppendLine();
                            // The depth is lowered before indenting, so the closing bracket lines
                            // up with the line that holds its opener.
                            Enumerable.Range(0, --indentation).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        var escaped = false;
                        var index = i;
                        // This walks back over the backslashes just before the quote, flipping the
                        // flag once for each. An odd count means the quote is escaped and leaves
                        // quoted unchanged. In a\"b one backslash marks the quote as escaped; in
                        // a\\"b two backslashes let the quote end the string.
                        while (index > 0 && uglyJsonText[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if (!quoted) {
                            sb.AppendLine();
                            Enumerable.Range(0, indentation).ForEach(item => sb.Append(INDENT_STRING));
                        }
                        break;
                    case ':':
                        sb.Append(ch);
                        if (!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        private const string INDENT_STRING = "    ";

        #endregion reformating json string
    }

    internal static class Extensions {
        public static void ForEach<T>(this IEnumerable<T> ie,
            Action<T> action) {
            foreach (var i in ie) {
                action.Invoke(i);
            }
        }
    }
}
