// Stand-in for SQL Server: a token of T-SQL text, and the lexer that reads them.
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    internal enum TokenKind
    {
        Word,
        Quoted,
        Variable,
        String,
        Number,
        Symbol
    }

    internal sealed class Token
    {
        public Token(TokenKind kind, string text, int start = 0)
        {
            Kind = kind;
            Text = text;
            Start = start;
        }

        public TokenKind Kind { get; private set; }
        public string Text { get; private set; }
        public int Start { get; private set; }

        /// <summary>
        /// The name without its brackets, for a word or a [quoted] name.
        /// </summary>
        public string Name
        {
            get { return Kind == TokenKind.Quoted ? Text.Substring(1, Text.Length - 2).Replace("]]", "]") : Text; }
        }

        public bool Is(string text)
        {
            return (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads T-SQL text into tokens. Comments and white space are dropped, N'..' becomes '..',
        /// and the hints WITH (NOLOCK) and the schema prefixes dbo. and [dbo]. are left out.
        /// </summary>
        public static List<Token> Read(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && At(text, i + 1) == '-')
                {
                    while (i < text.Length && text[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && At(text, i + 1) == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? text.Length : end + 2;
                    continue;
                }
                TokenKind kind;
                if ((c == 'N' || c == 'n') && At(text, i + 1) == '\'')
                {
                    start = ++i;
                    i = Closing(text, i, '\'');
                    kind = TokenKind.String;
                }
                else if (c == '\'')
                {
                    i = Closing(text, i, '\'');
                    kind = TokenKind.String;
                }
                else if (c == '[')
                {
                    i = Closing(text, i, ']');
                    kind = TokenKind.Quoted;
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '#' || text[i] == '$' || text[i] == '@'))
                        i++;
                    kind = c == '@' ? TokenKind.Variable : TokenKind.Word;
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(At(text, i + 1))))
                {
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                        i++;
                    if ((At(text, i) == 'e' || At(text, i) == 'E') && (char.IsDigit(At(text, i + 1)) || At(text, i + 1) == '-'))
                        for (i += 2; i < text.Length && char.IsDigit(text[i]); i++) { }
                    kind = TokenKind.Number;
                }
                else
                {
                    // A double quote lands here as a one-character symbol, so "name" is not read
                    // as one identifier, unlike SQL Server with QUOTED_IDENTIFIER ON.
                    string pair = text.Substring(i, Math.Min(2, text.Length - i));
                    i += pair == "<=" || pair == ">=" || pair == "<>" || pair == "!=" || pair == "||" ? 2 : 1;
                    kind = TokenKind.Symbol;
                }
                tokens.Add(new Token(kind, text.Substring(start, i - start), start));
            }
            return LeaveOutHintsAndSchema(tokens);
        }

        private static List<Token> LeaveOutHintsAndSchema(List<Token> tokens)
        {
            var kept = new List<Token>();
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Is("WITH") && i + 3 < tokens.Count && tokens[i + 1].Is("(") && tokens[i + 2].Is("NOLOCK") && tokens[i + 3].Is(")"))
                    i += 3;
                else if ((tokens[i].Is("dbo") || tokens[i].Text.Equals("[dbo]", StringComparison.OrdinalIgnoreCase)) && i + 1 < tokens.Count && tokens[i + 1].Is("."))
                    i += 1;
                else
                    kept.Add(tokens[i]);
            }
            return kept;
        }

        private static char At(string text, int index)
        {
            return index < text.Length ? text[index] : '\0';
        }

        /// <summary>
        /// The index after the quote that closes the one at start; a doubled quote stays inside.
        /// </summary>
        private static int Closing(string text, int start, char quote)
        {
            int i = start + 1;
            while (i < text.Length)
            {
                if (text[i] == quote)
                {
                    if (At(text, i + 1) != quote)
                        return i + 1;
                    i++;
                }
                i++;
            }
            throw new InvalidOperationException("Unclosed quotation mark after the character string '" + text.Substring(start) + "'.");
        }
    }
}
