// SQL Server 的替身 (stand-in for SQL Server): runs T-SQL batches and stored procedures on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// 变量作用域 (批处理或过程)；变量名不区分大小写
    /// </summary>
    internal sealed class Scope
    {
        private sealed class Variable
        {
            internal string Kind;
            internal object Value;
        }

        private readonly Dictionary<string, Variable> variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        internal void Declare(string name, string kind, object value)
        {
            variables[name] = new Variable { Kind = kind, Value = TSqlFunctions.To(value, kind) };
        }

        internal bool Has(string name)
        {
            return variables.ContainsKey(name);
        }

        private Variable Find(string name)
        {
            Variable v;
            if (!variables.TryGetValue(name, out v))
                throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
            return v;
        }

        internal string KindOf(string name) { return Find(name).Kind; }
        internal object Get(string name) { return Find(name).Value; }
        internal void Set(string name, object value) { Variable v = Find(name); v.Value = TSqlFunctions.To(value, v.Kind); }
    }

    /// <summary>
    /// 一次命令的执行：控制流 (DECLARE、SET、IF、WHILE、事务、过程) 由替身执行，查询与数据语句交给 SQLite
    /// </summary>
    internal sealed class Session
    {
        internal const string RowCount = "@__rowcount";

        private readonly SqliteConnection connection;
        private readonly List<string> tableVariables = new List<string>();
        private Scope scope = new Scope();
        private long rowCount;
        private int tranCount;

        /// <summary>返回的结果集</summary>
        internal readonly List<DataTable> Results = new List<DataTable>();

        /// <summary>INSERT、UPDATE、DELETE 改变的行数</summary>
        internal int Changed;

        internal Session(SqliteConnection connection)
        {
            this.connection = connection;
        }

        internal static TSqlScript Parse(string text)
        {
            IList<ParseError> errors;
            TSqlScript script = (TSqlScript)new TSql150Parser(true).Parse(new StringReader(text ?? ""), out errors);
            if (errors.Count > 0)
                throw new InvalidOperationException("Incorrect syntax (line " + errors[0].Line + "): " + errors[0].Message);
            return script;
        }

        internal void Run(string text, bool procedure, List<StandInParameter> parameters)
        {
            try
            {
                if (procedure)
                {
                    // Parameter Direction is never read and no value is written back to the
                    // command's parameters, so OUTPUT and return-value parameters stay unset here,
                    // unlike SqlClient.
                    Call(text, (name, index) =>
                    {
                        StandInParameter p = parameters.Find(x => string.Equals(x.ParameterName.TrimStart('@'), name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                        return p == null ? Missing.Value : p.Value;
                    });
                    return;
                }
                foreach (StandInParameter p in parameters)
                    scope.Declare((p.ParameterName.StartsWith("@") ? "" : "@") + p.ParameterName, KindOf(p), p.Value);
                foreach (TSqlBatch batch in Parse(text).Batches)
                    foreach (TSqlStatement statement in batch.Statements)
                        Exec(statement);
            }
            finally
            {
                foreach (string name in tableVariables)
                    NonQuery("DROP TABLE IF EXISTS temp." + Rewriter.Quote(name), null);
            }
        }

        private static string KindOf(StandInParameter p)
        {
            switch (p.DbType)
            {
                case DbType.Int64: case DbType.Int32: case DbType.Int16: case DbType.Byte: case DbType.Boolean:
                    return TSqlFunctions.Int;
                case DbType.Double: case DbType.Decimal: case DbType.Single: case DbType.Currency:
                    return TSqlFunctions.Real;
                case DbType.DateTime: case DbType.Date: case DbType.DateTime2:
                    return TSqlFunctions.Date;
                default:
                    return TSqlFunctions.Text;
            }
        }

        private sealed class Missing
        {
            internal static readonly Missing Value = new Missing();
        }

        /// <summary>
        /// 调用存储过程：实参按名称或位置绑定到声明的参数，未给的取默认值
        /// </summary>
        private void Call(string name, Func<string, int, object> argument)
        {
            object body;
            using (SqliteCommand cmd = new SqliteCommand("SELECT Body FROM __Procedures WHERE Name = @name", connection))
            {
                cmd.Parameters.Add(new SqliteParameter("@name", name));
                body = cmd.ExecuteScalar();
            }
            if (body == null || body is DBNull)
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            CreateProcedureStatement proc = (CreateProcedureStatement)Parse((string)body).Batches[0].Statements[0];
            Scope inner = new Scope();
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                ProcedureParameter p = proc.Parameters[i];
                object value = argument(p.VariableName.Value, i);
                if (value is Missing)
                    value = p.Value == null ? null : Eval(p.Value);
                inner.Declare(p.VariableName.Value, TSqlFunctions.Kind(Rewriter.TypeName(p.DataType)), value);
            }
            Scope outer = scope;
            scope = inner;
            try
            {
                foreach (TSqlStatement statement in proc.StatementList.Statements)
                    Exec(statement);
            }
            finally
            {
                scope = outer;
            }
        }

        private void Exec(TSqlStatement s)
        {
            if (s is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement e in ((DeclareVariableStatement)s).Declarations)
                {
                    // SQL Server rejects declaring the same name twice in one batch. Here a
                    // DECLARE without a value keeps an existing variable and its value, such as
                    // one bound from a command parameter, and a DECLARE with a value replaces it.
                    if (e.Value != null || !scope.Has(e.VariableName.Value))
                        scope.Declare(e.VariableName.Value, TSqlFunctions.Kind(Rewriter.TypeName(e.DataType)), e.Value == null ? null : Eval(e.Value));
                }
            }
            else if (s is DeclareTableVariableStatement)
            {
                DeclareTableVariableBody body = ((DeclareTableVariableStatement)s).Body;
                string name = body.VariableName.Value.ToLowerInvariant();
                NonQuery("DROP TABLE IF EXISTS temp." + Rewriter.Quote(name), null);
                CreateTable(name, body.Definition, true);
                tableVariables.Add(name);
            }
            else if (s is SetVariableStatement)
            {
                SetVariableStatement set = (SetVariableStatement)s;
                scope.Set(set.Variable.Name, Eval(set.Expression));
            }
            else if (s is SelectStatement)
            {
                Select((SelectStatement)s);
            }
            else if (s is IfStatement)
            {
                IfStatement i = (IfStatement)s;
                if (Test(i))
                    Exec(i.ThenStatement);
                else if (i.ElseStatement != null)
                    Exec(i.ElseStatement);
            }
            else if (s is WhileStatement)
            {
                WhileStatement w = (WhileStatement)s;
                while (Test(w))
                    Exec(w.Statement);
            }
            else if (s is BeginEndBlockStatement)
            {
                foreach (TSqlStatement statement in ((BeginEndBlockStatement)s).StatementList.Statements)
                    Exec(statement);
            }
            else if (s is BeginTransactionStatement)
            {
                // The transaction count belongs to this session, and each command makes a new
                // session, while SQL Server keeps @@TRANCOUNT per connection. Only the outermost
                // BEGIN and the matching last COMMIT reach SQLite.
                if (tranCount++ == 0) NonQuery("BEGIN", null);
            }
            else if (s is CommitTransactionStatement)
            {
                if (tranCount > 0 && --tranCount == 0) NonQuery("COMMIT", null);
            }
            else if (s is CreateProcedureStatement)
            {
                CreateProcedure((CreateProcedureStatement)s);
            }
            else if (s is ExecuteStatement)
            {
                ExecutableProcedureReference exec = (ExecutableProcedureReference)((ExecuteStatement)s).ExecuteSpecification.ExecutableEntity;
                List<object> values = new List<object>();
                foreach (ExecuteParameter p in exec.Parameters)
                    values.Add(Eval(p.ParameterValue));
                Call(exec.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, (name, index) =>
                {
                    for (int i = 0; i < exec.Parameters.Count; i++)
                    {
                        VariableReference named = exec.Parameters[i].Variable;
                        if (named == null ? i == index : string.Equals(named.Name, name, StringComparison.OrdinalIgnoreCase))
                            return values[i];
                    }
                    return Missing.Value;
                });
            }
            else if (s is CreateTableStatement)
            {
                CreateTableStatement c = (CreateTableStatement)s;
                string name = c.SchemaObjectName.BaseIdentifier.Value;
                CreateTable(name, c.Definition, name.StartsWith("#"));
            }
            else if (s is InsertStatement || s is UpdateStatement || s is DeleteStatement)
            {
                Rewriter rw = new Rewriter(s, scope);
                int n = NonQuery(rw.Sql(s), rw);
                Changed += n;
                rowCount = n;
            }
            else if (s is DropTableStatement)
            {
                Rewriter rw = new Rewriter(s, scope);
                NonQuery(rw.Sql(s), rw);
            }
            else if (!(s is PredicateSetStatement || s is CreateIndexStatement))
            {
                // Any other statement type throws here, including ROLLBACK TRANSACTION, which SQL
                // Server runs. SET options such as NOCOUNT and CREATE INDEX are passed over
                // without effect, so ExecuteNonQuery still reports row counts where SqlClient
                // gives -1 under NOCOUNT ON.
                throw new NotSupportedException("The SQL Server stand-in does not run " + s.GetType().Name + ".");
            }
        }

        /// <summary>
        /// SELECT：给变量赋值 (取最后一行；无行时不变) 或返回一个结果集
        /// </summary>
        private void Select(SelectStatement s)
        {
            Rewriter rw = new Rewriter(s, scope);
            DataTable table = Query(rw.Sql(s), rw);
            rowCount = table.Rows.Count;
            QuerySpecification q = s.QueryExpression as QuerySpecification;
            if (q == null || q.SelectElements.Count == 0 || !(q.SelectElements[0] is SelectSetVariable))
            {
                Results.Add(table);
                return;
            }
            if (table.Rows.Count == 0) return;
            DataRow last = table.Rows[table.Rows.Count - 1];
            for (int i = 0; i < q.SelectElements.Count; i++)
                scope.Set(((SelectSetVariable)q.SelectElements[i]).Variable.Name, last[i]);
        }

        private object Eval(ScalarExpression e)
        {
            Rewriter rw = new Rewriter(e, scope);
            DataTable table = Query("SELECT " + rw.Sql(e), rw);
            object value = table.Rows[0][0];
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// IF、WHILE 的条件 (自关键字之后：EXISTS 不在其片段之内)
        /// </summary>
        private bool Test(TSqlStatement s)
        {
            BooleanExpression e = s is IfStatement ? ((IfStatement)s).Predicate : ((WhileStatement)s).Predicate;
            Rewriter rw = new Rewriter(e, scope);
            return Convert.ToInt64(Query("SELECT CASE WHEN " + rw.Range(s.FirstTokenIndex + 1, e.LastTokenIndex) + " THEN 1 ELSE 0 END", rw).Rows[0][0]) == 1;
        }

        private void CreateProcedure(CreateProcedureStatement p)
        {
            StringBuilder body = new StringBuilder();
            for (int i = p.FirstTokenIndex; i <= p.LastTokenIndex; i++)
                body.Append(p.ScriptTokenStream[i].Text);
            using (SqliteCommand cmd = new SqliteCommand("INSERT INTO __Procedures (Name, Body) VALUES (@name, @body)", connection))
            {
                cmd.Parameters.Add(new SqliteParameter("@name", p.ProcedureReference.Name.BaseIdentifier.Value));
                cmd.Parameters.Add(new SqliteParameter("@body", body.ToString()));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CREATE TABLE：IDENTITY 列为 INTEGER PRIMARY KEY AUTOINCREMENT，字符列不区分大小写，日期存为文本
        /// </summary>
        private void CreateTable(string name, TableDefinition definition, bool temp)
        {
            Rewriter rw = new Rewriter(definition, scope);
            List<string> columns = new List<string>();
            foreach (ColumnDefinition c in definition.ColumnDefinitions)
            {
                string column = Rewriter.Quote(c.ColumnIdentifier.Value);
                if (c.IdentityOptions != null)
                {
                    columns.Add(column + " INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                switch (TSqlFunctions.Kind(Rewriter.TypeName(c.DataType)))
                {
                    case TSqlFunctions.Int: column += " INTEGER"; break;
                    case TSqlFunctions.Real: column += " REAL"; break;
                    case TSqlFunctions.Text: column += " TEXT COLLATE NOCASE"; break;
                    default: column += " TEXT"; break;
                }
                if (c.DefaultConstraint != null)
                    column += " DEFAULT (" + rw.Sql(c.DefaultConstraint.Expression) + ")";
                foreach (ConstraintDefinition k in c.Constraints)
                {
                    if (k is NullableConstraintDefinition && !((NullableConstraintDefinition)k).Nullable) column += " NOT NULL";
                    if (k is UniqueConstraintDefinition) column += ((UniqueConstraintDefinition)k).IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE";
                }
                columns.Add(column);
            }
            NonQuery("CREATE " + (temp ? "TEMP " : "") + "TABLE " + Rewriter.Quote(name) + " (" + string.Join(", ", columns) + ")", rw);
        }

        private SqliteCommand Command(string sql, Rewriter rw)
        {
            SqliteCommand cmd = new SqliteCommand(sql, connection);
            if (rw != null)
            {
                foreach (string name in rw.Used)
                    cmd.Parameters.Add(new SqliteParameter(name, (name == RowCount ? rowCount : scope.Get(name)) ?? DBNull.Value));
            }
            return cmd;
        }

        private int NonQuery(string sql, Rewriter rw)
        {
            using (SqliteCommand cmd = Command(sql, rw))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 读出一个结果集；列类型取各行值的类型 (不一致时为 object)
        /// </summary>
        private DataTable Query(string sql, Rewriter rw)
        {
            DataTable table = new DataTable();
            List<object[]> rows = new List<object[]>();
            using (SqliteCommand cmd = Command(sql, rw))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Type type = null;
                    foreach (object[] row in rows)
                    {
                        if (row[i] is DBNull) continue;
                        if (type == null) type = row[i].GetType();
                        else if (type != row[i].GetType()) type = typeof(object);
                    }
                    string name = reader.GetName(i), unique = name;
                    // An empty or repeated name gets a number: two columns named Id become Id and
                    // Id1, and an unnamed column becomes Column1. A SqlDataReader reports names as
                    // the server sent them, even empty or repeated ones.
                    for (int n = 1; unique.Length == 0 || table.Columns.Contains(unique); n++)
                        unique = (name.Length == 0 ? "Column" : name) + n;
                    // A column that holds only NULLs, or that belongs to a result with no rows, is
                    // typed string. A column whose values differ in type is typed object. SQL
                    // Server reports the column's declared type instead.
                    table.Columns.Add(unique, type ?? typeof(string));
                }
            }
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }
    }
}
