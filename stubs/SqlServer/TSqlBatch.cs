// Stand-in for SQL Server: runs one T-SQL batch on SQLite. DECLARE, SET, SELECT @v = ..., IF/ELSE,
// BEGIN/END, EXEC (of a stored procedure, or EXEC(expr) of dynamic SQL) and CREATE PROCEDURE are
// carried out here; every other statement goes to SQLite through TSqlToSqlite.
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SqlServerStandIn
{
    internal sealed class TSqlBatch
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DECLARE", "SET", "SELECT", "IF", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE", "WITH", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP"
        };

        private readonly SqliteConnection connection;
        private readonly string text;
        private readonly List<Token> tokens;
        private readonly Dictionary<string, Variable> variables;
        private readonly List<DataTable> results;
        private int pos;

        private TSqlBatch(SqliteConnection connection, string text, Dictionary<string, Variable> variables, List<DataTable> results)
        {
            this.connection = connection;
            this.text = text;
            tokens = Token.Read(text);
            this.variables = variables;
            this.results = results;
        }

        /// <summary>
        /// Runs the batch text with these variables; its result sets are added to results.
        /// </summary>
        public static void Run(SqliteConnection connection, string text, Dictionary<string, Variable> variables, List<DataTable> results)
        {
            var batch = new TSqlBatch(connection, text, variables, results);
            while (batch.pos < batch.tokens.Count)
                batch.RunStatement(true);
        }

        /// <summary>
        /// Reads one statement and, when execute is set, carries it out.
        /// </summary>
        private void RunStatement(bool execute)
        {
            Token first = tokens[pos];
            if (first.Is(";"))
            {
                pos++;
                return;
            }
            if (first.Is("BEGIN"))
            {
                pos++;
                while (!Peek(0).Is("END"))
                {
                    ExpectMore();
                    RunStatement(execute);
                }
                pos++;
                return;
            }
            if (first.Is("IF"))
            {
                pos++;
                List<Token> condition = ReadClause(null);
                bool holds = execute && Convert.ToInt64(Scalar("SELECT CASE WHEN ", condition, " THEN 1 ELSE 0 END")) == 1;
                RunStatement(holds);
                if (Peek(0).Is("ELSE"))
                {
                    pos++;
                    RunStatement(execute && !holds);
                }
                return;
            }
            if (first.Is("DECLARE"))
            {
                pos++;
                string name = tokens[pos++].Text;
                if (Peek(0).Is("AS"))
                    pos++;
                var variable = new Variable(ReadType(), null);
                // Declaring a name again replaces the variable without error, unlike SQL Server,
                // which rejects a second DECLARE of the same variable in one batch.
                variables[name] = variable;
                if (Peek(0).Is("="))
                {
                    pos++;
                    List<Token> value = ReadClause(null);
                    if (execute)
                        variable.Set(Scalar("SELECT ", value, ""));
                }
                return;
            }
            if (first.Is("SET") && Peek(1).Kind == TokenKind.Variable)
            {
                string name = tokens[pos + 1].Text;
                pos += 3;
                List<Token> value = ReadClause(null);
                if (execute)
                    Find(name).Set(Scalar("SELECT ", value, ""));
                return;
            }
            if (first.Is("SELECT") && Peek(1).Kind == TokenKind.Variable && Peek(2).Is("="))
            {
                pos++;
                List<Token> assignments = ReadClause("SELECT");
                if (execute)
                    SelectIntoVariables(assignments);
                return;
            }
            if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                pos++;
                Exec(execute);
                return;
            }
            // CREATE PROCEDURE is accepted anywhere in the batch, after other statements or inside
            // IF, unlike SQL Server, which requires it to be the first statement of its batch.
            if (first.Is("CREATE") && (Peek(1).Is("PROC") || Peek(1).Is("PROCEDURE")))
            {
                // A procedure takes the rest of its batch, as in SQL Server.
                if (execute)
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // INSERT OR REPLACE lets a procedure be created again under a stored name,
                        // replacing it, whereas SQL Server fails because an object of that name
                        // already exists.
                        command.CommandText = "INSERT OR REPLACE INTO StandInProcedure (Name, Definition) VALUES (@name, @definition)";
                        command.Parameters.Add(new SqliteParameter("@name", Peek(2).Name));
                        command.Parameters.Add(new SqliteParameter("@definition", text.Substring(first.Start)));
                        command.ExecuteNonQuery();
                    }
                }
                pos = tokens.Count;
                return;
            }
            pos++;
            List<Token> statement = ReadClause(first.Text);
            statement.Insert(0, first);
            if (execute)
                Query(statement);
        }

        /// <summary>
        /// The token offset places ahead; past the end of the batch, an empty one.
        /// </summary>
        private Token Peek(int offset)
        {
            return pos + offset < tokens.Count ? tokens[pos + offset] : new Token(TokenKind.Symbol, "");
        }

        private void ExpectMore()
        {
            if (pos >= tokens.Count)
                throw new InvalidOperationException("Incorrect syntax near the end of the batch.");
        }

        /// <summary>
        /// Reads up to the end of the statement that started with the keyword first (null for an
        /// expression): a ';', the end of the batch, a ')' that closes what it did not open, or a
        /// keyword that starts the next statement outside parentheses and CASE.
        /// </summary>
        private List<Token> ReadClause(string first)
        {
            var clause = new List<Token>();
            int depth = 0;
            int cases = 0;
            bool selectSeen = !"WITH".Equals(first, StringComparison.OrdinalIgnoreCase);
            bool setSeen = !"UPDATE".Equals(first, StringComparison.OrdinalIgnoreCase);
            while (pos < tokens.Count)
            {
                Token token = tokens[pos];
                if (depth == 0 && token.Is(";"))
                {
                    pos++;
                    break;
                }
                if (depth == 0 && cases == 0 && token.Kind == TokenKind.Word && StatementStarts.Contains(token.Text))
                {
                    Token previous = clause.LastOrDefault();
                    bool continues = token.Is("SELECT") && (!selectSeen || "INSERT".Equals(first, StringComparison.OrdinalIgnoreCase)
                        || (previous != null && (previous.Is("UNION") || previous.Is("ALL") || previous.Is("EXCEPT") || previous.Is("INTERSECT"))));
                    continues = continues || (token.Is("SET") && !setSeen);
                    if (!continues)
                        break;
                    selectSeen = selectSeen || token.Is("SELECT");
                    setSeen = setSeen || token.Is("SET");
                }
                if (token.Is("("))
                    depth++;
                else if (token.Is(")") && --depth < 0)
                    break;
                else if (token.Is("CASE"))
                    cases++;
                else if (token.Is("END") && cases > 0)
                    cases--;
                clause.Add(token);
                pos++;
            }
            return clause;
        }

        /// <summary>
        /// A type name such as INT or VARCHAR(8).
        /// </summary>
        private string ReadType()
        {
            string type = tokens[pos++].Text;
            if (pos < tokens.Count && tokens[pos].Is("("))
            {
                while (!tokens[pos - 1].Is(")"))
                    type += tokens[pos++].Text;
            }
            return type;
        }

        private Variable Find(string name)
        {
            Variable variable;
            if (!variables.TryGetValue(name, out variable))
                throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
            return variable;
        }

        /// <summary>
        /// SELECT @a = x, @b = y FROM ...: the variables take the values of the last row; with no
        /// row they keep theirs.
        /// </summary>
        private void SelectIntoVariables(List<Token> assignments)
        {
            var targets = new List<string>();
            var select = new List<Token>();
            int depth = 0;
            bool inList = true;
            for (int i = 0; i < assignments.Count; i++)
            {
                Token token = assignments[i];
                if (inList && (i == 0 || (depth == 0 && token.Is(","))))
                {
                    if (i > 0)
                        select.Add(token);
                    int at = i == 0 ? 0 : i + 1;
                    targets.Add(assignments[at].Text);
                    i = at + 1;
                    continue;
                }
                if (token.Is("("))
                    depth++;
                else if (token.Is(")"))
                    depth--;
                else if (depth == 0 && token.Is("FROM"))
                    inList = false;
                select.Add(token);
            }
            object[] last = null;
            using (SqliteCommand command = Prepare("SELECT ", select, ""))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    last = new object[reader.FieldCount];
                    reader.GetValues(last);
                }
            }
            if (last != null)
            {
                for (int i = 0; i < targets.Count; i++)
                    Find(targets[i]).Set(last[i]);
            }
        }

        /// <summary>
        /// EXEC(expr) runs the text of expr as a batch of its own. EXEC name args runs the stored
        /// procedure with its arguments given by position or as @param = value.
        /// </summary>
        private void Exec(bool execute)
        {
            if (Peek(0).Is("("))
            {
                List<Token> expression = ReadClause("EXEC");
                if (execute)
                    Run(connection, Convert.ToString(Scalar("SELECT ", expression, "")),
                        new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), results);
                return;
            }
            string name = tokens[pos++].Name;
            List<List<Token>> arguments = TSqlToSqlite.SplitOnCommas(ReadClause("EXEC"));
            if (!execute)
                return;
            var positional = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (List<Token> argument in arguments.Where(a => a.Count > 0))
            {
                if (argument.Count > 2 && argument[0].Kind == TokenKind.Variable && argument[1].Is("="))
                    named[argument[0].Text] = Scalar("SELECT ", argument.Skip(2).ToList(), "");
                else
                    positional.Add(Scalar("SELECT ", argument, ""));
            }
            string definition;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT Definition FROM StandInProcedure WHERE Name = @name";
                command.Parameters.Add(new SqliteParameter("@name", name));
                definition = command.ExecuteScalar() as string;
            }
            if (definition == null)
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            var procedure = new TSqlBatch(connection, definition, new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase), results);
            procedure.RunProcedure(positional, named);
        }

        /// <summary>
        /// Reads CREATE PROCEDURE name @p type [= default], ... AS, binds the arguments to the
        /// parameters, and runs the body.
        /// </summary>
        private void RunProcedure(List<object> positional, Dictionary<string, object> named)
        {
            string name = tokens[2].Name;
            pos = 3;
            int index = 0;
            while (!Peek(0).Is("AS"))
            {
                ExpectMore();
                // Tokens between parameters that are not variables, OUTPUT among them, are
                // skipped, so an OUTPUT parameter passes no value back to the caller, unlike SQL
                // Server.
                if (tokens[pos].Kind != TokenKind.Variable)
                {
                    pos++;
                    continue;
                }
                string parameter = tokens[pos++].Text;
                var variable = new Variable(ReadType(), null);
                object value;
                // Positional arguments beyond the parameter list and named arguments that match no
                // parameter are ignored, whereas SQL Server reports too many arguments or an
                // unknown parameter.
                if (named.TryGetValue(parameter, out value) || index < positional.Count)
                    variable.Set(value ?? positional[index]);
                else if (Peek(0).Is("="))
                    variable.Set(Scalar("SELECT ", new List<Token> { tokens[pos + 1] }, ""));
                else
                    throw new InvalidOperationException("Procedure or function '" + name + "' expects parameter '" + parameter + "', which was not supplied.");
                if (Peek(0).Is("="))
                    pos += 2;
                variables[parameter] = variable;
                index++;
            }
            pos++;
            while (pos < tokens.Count)
                RunStatement(true);
        }

        private object Scalar(string prefix, List<Token> expression, string suffix)
        {
            using (SqliteCommand command = Prepare(prefix, expression, suffix))
                return command.ExecuteScalar() ?? DBNull.Value;
        }

        private void Query(List<Token> statement)
        {
            using (SqliteCommand command = Prepare("", statement, ""))
                Load(command);
        }

        /// <summary>
        /// Runs the command; what it returns, if it returns columns, is the next result set.
        /// </summary>
        private void Load(SqliteCommand command)
        {
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                    return;
                var table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string column = reader.GetName(i);
                    for (int n = 1; table.Columns.Contains(column); n++)
                        column = reader.GetName(i) + n;
                    table.Columns.Add(column, typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                results.Add(table);
            }
        }

        /// <summary>
        /// A SQLite command for the statement in SQLite's words, with every variable it names
        /// bound as a parameter.
        /// </summary>
        private SqliteCommand Prepare(string prefix, List<Token> statement, string suffix)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = prefix + TSqlToSqlite.Translate(statement, names) + suffix;
            foreach (string name in names)
                command.Parameters.Add(new SqliteParameter(TSqlToSqlite.ParameterName(name), Find(name).Value));
            return command;
        }
    }
}
