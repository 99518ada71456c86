// Stand-in for SQL Server: runs just the T-SQL that the project uses on one SQLite database kept in memory.
// SQLite does the work; this class splits statements, keeps variables, procedures and functions, and runs IF, SET and EXEC.
namespace SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// Runs T-SQL batches on SQLite, one at a time
    /// </summary>
    public class TSql
    {
        static readonly Regex Token = new Regex(@"(?:\s|--[^\n]*)*('(?:[^']|'')*'|\[[^\]]*\]|\d+\.\d+|@?[\w#]+|[<>!]=|<>|\S)");

        static readonly HashSet<string> Starts = new HashSet<string> { "select", "insert", "update", "delete", "declare", "set", "if", "else", "begin", "end", "exec", "execute", "return", "create" };

        readonly SqliteConnection sqlite = new SqliteConnection("Data Source=:memory:");

        readonly Dictionary<string, (string[] Parameters, List<string> Body)> procedures = new Dictionary<string, (string[], List<string>)>(StringComparer.OrdinalIgnoreCase);

        public TSql()
        {
            sqlite.Open();
            // Unlike SQL Server's GETDATE, which returns a datetime, this gives local time as text
            // formatted yyyy-MM-dd HH:mm:ss.fff.
            sqlite.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // This gives 1 only for what double.TryParse accepts with invariant culture, float
            // style and thousands separators, so a lone $ gives 0 here, while SQL Server's
            // ISNUMERIC also accepts currency symbols and gives 1 for it.
            sqlite.CreateFunction("isnumeric", (object value) => double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _) ? 1 : 0);
            // This returns SQLite's last inserted rowid on the connection, from any table and any
            // scope, including inserts inside procedures or functions, and 0 when nothing was
            // inserted; SQL Server's SCOPE_IDENTITY covers only the current scope and identity
            // columns and gives NULL in that case.
            sqlite.CreateFunction("scope_identity", () => SQLitePCL.raw.sqlite3_last_insert_rowid(sqlite.Handle));
        }

        /// <summary>
        /// Runs a batch with the variables given and returns its result sets
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="variables"></param>
        /// <returns></returns>
        public List<(string[] Columns, List<string[]> Rows)> Run(string batch, Dictionary<string, object> variables = null)
        {
            List<string> tokens = Tokens(batch);
            List<(string[], List<string[]>)> results = new List<(string[], List<string[]>)>();
            variables ??= Variables();
            lock (sqlite)
            {
                for (int i = 0; i < tokens.Count;) i = Run(tokens, i, variables, results);
            }
            return results;
        }

        /// <summary>
        /// Makes a set of variables, named with their @
        /// </summary>
        public static Dictionary<string, object> Variables(params (string Name, object Value)[] values)
        {
            return values.ToDictionary(value => value.Name, value => value.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Splits T-SQL into tokens, comments left out
        /// </summary>
        static List<string> Tokens(string text)
        {
            return Token.Matches(text).Select(match => match.Groups[1].Value).ToList();
        }

        static string Word(List<string> tokens, int i)
        {
            return i < tokens.Count ? tokens[i].ToLowerInvariant() : "";
        }

        /// <summary>
        /// Passes over the ; at i
        /// </summary>
        static int Next(List<string> tokens, int i)
        {
            while (Word(tokens, i) == ";") i++;
            return i;
        }

        /// <summary>
        /// Finds where a statement that starts at from ends: at a ; or a statement keyword at bracket depth 0, CASE … END aside
        /// </summary>
        static int Scan(List<string> tokens, int from, bool update)
        {
            int depth = 0, cases = 0;
            for (int i = from; i < tokens.Count; i++)
            {
                string word = Word(tokens, i);
                if (word == "(") depth++;
                else if (word == ")") depth--;
                else if (depth > 0) continue;
                else if (word == "case") cases++;
                else if (word == "end" && cases > 0) cases--;
                else if (cases == 0 && (word == ";" || Starts.Contains(word)) && !(update && word == "set")) return i;
            }
            return tokens.Count;
        }

        /// <summary>
        /// Finds where the statement at i ends, without running it
        /// </summary>
        static int Skip(List<string> tokens, int i)
        {
            i = Next(tokens, i);
            string word = Word(tokens, i);
            if (word == "begin")
            {
                for (i = Next(tokens, i + 1); i < tokens.Count && Word(tokens, i) != "end"; i = Next(tokens, Skip(tokens, i))) ;
                return i + 1;
            }
            if (word != "if") return Scan(tokens, i + 1, word == "update");
            i = Next(tokens, Skip(tokens, Scan(tokens, i + 1, false)));
            return Word(tokens, i) == "else" ? Skip(tokens, i + 1) : i;
        }

        /// <summary>
        /// Runs the statement at i and returns where the next one starts
        /// </summary>
        int Run(List<string> tokens, int i, Dictionary<string, object> variables, List<(string[], List<string[]>)> results)
        {
            i = Next(tokens, i);
            string word = Word(tokens, i);
            int end = Scan(tokens, i + 1, word == "update");
            switch (word)
            {
                case "":
                    return i;
                case "begin":
                    for (i = Next(tokens, i + 1); i < tokens.Count && Word(tokens, i) != "end"; i = Next(tokens, Run(tokens, i, variables, results))) ;
                    return i + 1;
                case "if":
                    bool condition = Convert.ToInt64(Scalar(tokens.GetRange(i + 1, end - i - 1), variables) ?? 0L) != 0;
                    i = Next(tokens, condition ? Run(tokens, end, variables, results) : Skip(tokens, end));
                    if (Word(tokens, i) != "else") return i;
                    return condition ? Skip(tokens, i + 1) : Run(tokens, i + 1, variables, results);
                case "declare":
                    // An initial value, as in DECLARE @x int = 5, is ignored here and every
                    // declared variable starts null, while SQL Server assigns the value.
                    foreach (string name in tokens.GetRange(i + 1, end - i - 1).Where(token => token.StartsWith("@"))) variables[name] = null;
                    return end;
                case "set":
                    variables[tokens[i + 1]] = Scalar(tokens.GetRange(i + 3, end - i - 3), variables);
                    return end;
                case "exec":
                case "execute":
                    if (!procedures.TryGetValue(tokens[i + 1], out (string[] Parameters, List<string> Body) procedure)) throw new Exception("Could not find stored procedure '" + tokens[i + 1] + "'.");
                    Dictionary<string, object> arguments = Variables();
                    List<string> values = tokens.GetRange(i + 2, end - i - 2).Where(token => token != ",").ToList();
                    // Arguments bind by position only and missing ones become null; SQL Server
                    // also takes named arguments and raises an error for a missing parameter that
                    // has no default.
                    for (int k = 0; k < procedure.Parameters.Length; k++) arguments[procedure.Parameters[k]] = k < values.Count ? Value(values[k], variables) : null;
                    for (int k = 0; k < procedure.Body.Count;) k = Run(procedure.Body, k, arguments, results);
                    return end;
                case "create":
                    if (Word(tokens, i + 1) == "procedure" || Word(tokens, i + 1) == "proc")
                    {
                        int body = tokens.FindIndex(i, token => token.ToLowerInvariant() == "as");
                        procedures[tokens[i + 2]] = (tokens.GetRange(i + 3, body - i - 3).Where(token => token.StartsWith("@")).ToArray(), tokens.GetRange(body + 1, tokens.Count - body - 1));
                        return tokens.Count;
                    }
                    if (Word(tokens, i + 1) == "function")
                    {
                        int name = Word(tokens, i + 2) == "dbo" ? i + 4 : i + 2, returns = tokens.FindIndex(i, token => token.ToLowerInvariant() == "return");
                        string parameter = tokens[name + 2];
                        List<string> expression = tokens.GetRange(returns + 1, tokens.FindLastIndex(token => token.ToLowerInvariant() == "end") - returns - 1);
                        sqlite.CreateFunction(tokens[name], (object value) => Scalar(expression, Variables((parameter, value))));
                        return tokens.Count;
                    }
                    break;
            }
            Execute(tokens.GetRange(i, end - i), variables, results);
            return end;
        }

        /// <summary>
        /// A literal or a variable of an EXEC
        /// </summary>
        static object Value(string token, Dictionary<string, object> variables)
        {
            if (token.StartsWith("@")) return variables[token];
            if (token.StartsWith("'")) return token[1..^1].Replace("''", "'");
            if (token.ToLowerInvariant() == "null") return null;
            return long.TryParse(token, out long number) ? number : double.Parse(token, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value of an expression
        /// </summary>
        object Scalar(List<string> expression, Dictionary<string, object> variables)
        {
            List<string> select = new List<string> { "select", "@value", "=" };
            select.AddRange(expression);
            Dictionary<string, object> scope = new Dictionary<string, object>(variables, StringComparer.OrdinalIgnoreCase) { ["@value"] = null };
            Execute(select, scope, new List<(string[], List<string[]>)>());
            return scope["@value"];
        }

        /// <summary>
        /// Runs one statement on SQLite: TOP n becomes LIMIT n, `SELECT @a = x` assigns from the first row, and variables go in as parameters
        /// </summary>
        void Execute(List<string> statement, Dictionary<string, object> variables, List<(string[], List<string[]>)> results)
        {
            using SqliteCommand command = sqlite.CreateCommand();
            StringBuilder text = new StringBuilder();
            List<string> assigned = new List<string>();
            string limit = "";
            int depth = 0;
            bool select = statement[0].ToLowerInvariant() == "select";
            for (int i = 0; i < statement.Count; i++)
            {
                string token = statement[i], word = token.ToLowerInvariant();
                depth += word == "(" ? 1 : word == ")" ? -1 : 0;
                if (select && i == 1 && word == "top")
                {
                    limit = " limit " + statement[++i];
                    continue;
                }
                if (depth == 0 && token.StartsWith("@") && i + 1 < statement.Count && statement[i + 1] == "=" && select && (i == 1 || (i == 3 && limit != "") || (assigned.Count > 0 && statement[i - 1] == ",")))
                {
                    assigned.Add(token);
                    i++;
                    continue;
                }
                if (word == "dbo" && i + 1 < statement.Count && statement[i + 1] == ".")
                {
                    i++;
                    continue;
                }
                if (token.StartsWith("@") && !command.Parameters.Contains(token)) command.Parameters.AddWithValue(token, variables.TryGetValue(token, out object value) && value != null ? value : DBNull.Value);
                text.Append(' ').Append(token.Contains('#') && !token.StartsWith("'") && !token.StartsWith("[") ? "[" + token + "]" : token);
            }
            command.CommandText = Regex.Replace(text.ToString(), @"\w+\s+identity\s*\(\s*1\s*,\s*1\s*\)\s*primary\s+key", "integer primary key autoincrement", RegexOptions.IgnoreCase) + limit;
            using SqliteDataReader reader = command.ExecuteReader();
            if (assigned.Count > 0)
            {
                // Only the first row is read, so when the query returns several rows the variables
                // take the first row's values; SQL Server assigns from the last row returned.
                if (reader.Read()) for (int k = 0; k < assigned.Count; k++) variables[assigned[k]] = reader.IsDBNull(k) ? null : reader.GetValue(k);
                return;
            }
            if (reader.FieldCount == 0) return;
            string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            List<string[]> rows = new List<string[]>();
            while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(k => reader.IsDBNull(k) ? null : Convert.ToString(reader.GetValue(k), CultureInfo.InvariantCulture)).ToArray());
            results.Add((columns, rows));
        }
    }
}
