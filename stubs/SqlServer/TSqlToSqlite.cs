// Stand-in for SQL Server: puts a T-SQL statement in SQLite's words. TOP (n) becomes LIMIT n at
// the end of its SELECT, + beside a string literal becomes ||, ISNULL becomes IFNULL, CONVERT
// becomes CAST (style 120 becomes strftime), DATEDIFF's unit becomes text, CURRENT_TIMESTAMP
// becomes GETDATE(), and each variable becomes a SQLite parameter.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    internal static class TSqlToSqlite
    {
        /// <summary>
        /// The statement as SQLite text; the variables it names are added to variables.
        /// </summary>
        public static string Translate(List<Token> statement, ISet<string> variables)
        {
            var list = new List<Token>(statement);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Token token = list[i];
                if (token.Is("TOP") && i > 0 && (list[i - 1].Is("SELECT") || list[i - 1].Is("DISTINCT")))
                {
                    bool parenthesized = list[i + 1].Is("(");
                    Token count = list[i + (parenthesized ? 2 : 1)];
                    list.RemoveRange(i, parenthesized ? 4 : 2);
                    list.InsertRange(Closing(list, i - 1), new[] { new Token(TokenKind.Word, "LIMIT"), count });
                }
                else if (token.Is("CONVERT") && i + 1 < list.Count && list[i + 1].Is("("))
                {
                    int close = Closing(list, i + 1);
                    List<List<Token>> arguments = SplitOnCommas(list.GetRange(i + 2, close - i - 2));
                    var replacement = new List<Token>();
                    if (arguments.Count > 2 && arguments[2][0].Text == "120")
                    {
                        replacement.AddRange(Words("strftime ("));
                        replacement.Add(new Token(TokenKind.String, "'%Y-%m-%d %H:%M:%S'"));
                        replacement.AddRange(Words(","));
                        replacement.AddRange(arguments[1]);
                        replacement.AddRange(Words(")"));
                    }
                    else
                    {
                        replacement.AddRange(Words("CAST ("));
                        replacement.AddRange(arguments[1]);
                        replacement.AddRange(Words("AS " + SqliteType(arguments[0][0].Text) + " )"));
                    }
                    list.RemoveRange(i, close - i + 1);
                    list.InsertRange(i, replacement);
                }
                else if (token.Is("DATEDIFF") && i + 2 < list.Count && list[i + 1].Is("(") && list[i + 2].Kind == TokenKind.Word)
                    list[i + 2] = new Token(TokenKind.String, "'" + list[i + 2].Text + "'");
                else if (token.Is("ISNULL"))
                    list[i] = new Token(TokenKind.Word, "IFNULL");
                else if (token.Is("CURRENT_TIMESTAMP"))
                {
                    list.RemoveAt(i);
                    list.InsertRange(i, Words("GETDATE ( )"));
                }
                else if (token.Kind == TokenKind.Variable)
                {
                    variables.Add(token.Text);
                    list[i] = new Token(TokenKind.Variable, ParameterName(token.Text));
                }
            }
            var sql = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                bool concatenates = list[i].Is("+") && ((i > 0 && list[i - 1].Kind == TokenKind.String)
                    || (i + 1 < list.Count && list[i + 1].Kind == TokenKind.String));
                if (i > 0 && !list[i].Is(".") && !list[i - 1].Is("."))
                    sql.Append(' ');
                sql.Append(concatenates ? "||" : list[i].Text);
            }
            return sql.ToString();
        }

        /// <summary>
        /// The SQLite parameter of a variable: SQLite's names are case-sensitive, T-SQL's are not.
        /// </summary>
        public static string ParameterName(string variable)
        {
            return variable.ToLowerInvariant();
        }

        /// <summary>
        /// The parts of a list between its commas outside parentheses.
        /// </summary>
        public static List<List<Token>> SplitOnCommas(List<Token> list)
        {
            var parts = new List<List<Token>> { new List<Token>() };
            int depth = 0;
            foreach (Token token in list)
            {
                if (token.Is("("))
                    depth++;
                else if (token.Is(")"))
                    depth--;
                if (depth == 0 && token.Is(","))
                    parts.Add(new List<Token>());
                else
                    parts[parts.Count - 1].Add(token);
            }
            return parts;
        }

        /// <summary>
        /// The index of the ')' that closes the parenthesis opened at open, or the end of the list.
        /// </summary>
        private static int Closing(List<Token> list, int open)
        {
            int depth = 0;
            for (int i = open + 1; i < list.Count; i++)
            {
                if (list[i].Is("("))
                    depth++;
                else if (list[i].Is(")") && depth-- == 0)
                    return i;
            }
            return list.Count;
        }

        private static IEnumerable<Token> Words(string text)
        {
            return text.Split(' ').Select(word => new Token(char.IsLetter(word[0]) ? TokenKind.Word : TokenKind.Symbol, word));
        }

        private static string SqliteType(string type)
        {
            type = type.ToUpperInvariant();
            if (type.Contains("INT"))
                return "INTEGER";
            if (type == "FLOAT")
                return "REAL";
            return "TEXT";
        }
    }
}
