// SQL Server 的替身 (stand-in for SQL Server): rewrites one T-SQL statement or expression into SQLite's SQL.
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    /// <summary>
    /// 把一段 T-SQL (语句或表达式) 改写为 SQLite 的写法：照原样输出记号，只替换需要改写的片段
    /// </summary>
    internal sealed class Rewriter
    {
        private readonly IList<TSqlParserToken> tokens;
        private readonly Scope scope;
        private readonly Dictionary<int, List<TSqlFragment>> starts = new Dictionary<int, List<TSqlFragment>>();
        private readonly HashSet<TSqlFragment> active = new HashSet<TSqlFragment>();

        /// <summary>
        /// 改写结果用到的变量 (以绑定参数传给 SQLite)
        /// </summary>
        internal readonly HashSet<string> Used = new HashSet<string>();

        internal Rewriter(TSqlFragment root, Scope scope)
        {
            tokens = root.ScriptTokenStream;
            this.scope = scope;
            root.Accept(new Collector(this));
        }

        private sealed class Collector : TSqlFragmentVisitor
        {
            private readonly Rewriter owner;

            internal Collector(Rewriter owner)
            {
                this.owner = owner;
            }

            public override void Visit(TSqlFragment node)
            {
                if (node.FirstTokenIndex < 0 || !owner.HasRule(node)) return;
                List<TSqlFragment> list;
                if (!owner.starts.TryGetValue(node.FirstTokenIndex, out list))
                    owner.starts[node.FirstTokenIndex] = list = new List<TSqlFragment>();
                if (!list.Contains(node)) list.Add(node);
            }
        }

        internal static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        internal static string TypeName(DataTypeReference type)
        {
            return type.Name.BaseIdentifier.Value;
        }

        private static string Name(FunctionCall call)
        {
            return call.FunctionName.Value.ToUpperInvariant();
        }

        private bool HasRule(TSqlFragment f)
        {
            if (f is SchemaObjectName) return ((SchemaObjectName)f).BaseIdentifier.Value.StartsWith("#");
            if (f is FunctionCall)
            {
                switch (Name((FunctionCall)f))
                {
                    case "ISNULL": case "GETDATE": case "SCOPE_IDENTITY": case "DATEDIFF": case "DATEADD":
                        return true;
                }
                return false;
            }
            if (f is BinaryExpression)
            {
                BinaryExpression b = (BinaryExpression)f;
                return b.BinaryExpressionType == BinaryExpressionType.Add && (IsText(b.FirstExpression) || IsText(b.SecondExpression));
            }
            if (f is QuerySpecification) return ((QuerySpecification)f).TopRowFilter != null;
            if (f is StringLiteral) return ((StringLiteral)f).IsNational;
            return f is NamedTableReference || f is VariableTableReference || f is VariableReference
                || f is GlobalVariableExpression || f is ConvertCall || f is CastCall || f is QueryParenthesisExpression
                || f is SelectSetVariable || f is TopRowFilter || f is DeleteSpecification;
        }

        /// <summary>
        /// 字符串一侧的 + 为连接
        /// </summary>
        private bool IsText(ScalarExpression e)
        {
            if (e is StringLiteral) return true;
            if (e is ConvertCall) return TSqlFunctions.Kind(TypeName(((ConvertCall)e).DataType)) == TSqlFunctions.Text;
            if (e is CastCall) return TSqlFunctions.Kind(TypeName(((CastCall)e).DataType)) == TSqlFunctions.Text;
            if (e is VariableReference) return scope.KindOf(((VariableReference)e).Name) == TSqlFunctions.Text;
            if (e is ParenthesisExpression) return IsText(((ParenthesisExpression)e).Expression);
            if (e is BinaryExpression)
            {
                BinaryExpression b = (BinaryExpression)e;
                return b.BinaryExpressionType == BinaryExpressionType.Add && (IsText(b.FirstExpression) || IsText(b.SecondExpression));
            }
            return false;
        }

        /// <summary>
        /// 一个片段的 SQLite 写法
        /// </summary>
        internal string Sql(TSqlFragment f)
        {
            if (!HasRule(f)) return Range(f.FirstTokenIndex, f.LastTokenIndex);
            active.Add(f);
            try
            {
                return Rule(f);
            }
            finally
            {
                active.Remove(f);
            }
        }

        internal string Range(int first, int last)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = first; i <= last; )
            {
                TSqlFragment inner = null;
                List<TSqlFragment> list;
                if (starts.TryGetValue(i, out list))
                {
                    foreach (TSqlFragment f in list)
                        if (!active.Contains(f) && f.LastTokenIndex <= last && (inner == null || f.LastTokenIndex > inner.LastTokenIndex))
                            inner = f;
                }
                if (inner != null)
                {
                    sb.Append(Sql(inner));
                    i = inner.LastTokenIndex + 1;
                    continue;
                }
                TSqlParserToken token = tokens[i++];
                sb.Append(token.TokenType == TSqlTokenType.SingleLineComment || token.TokenType == TSqlTokenType.MultilineComment ? " " : token.Text);
            }
            return sb.ToString();
        }

        private string Rule(TSqlFragment f)
        {
            if (f is NamedTableReference)
            {
                NamedTableReference t = (NamedTableReference)f;
                return Sql(t.SchemaObject) + (t.Alias == null ? "" : " AS " + t.Alias.Value);
            }
            if (f is VariableTableReference)
            {
                VariableTableReference t = (VariableTableReference)f;
                return Quote(t.Variable.Name.ToLowerInvariant()) + (t.Alias == null ? "" : " AS " + t.Alias.Value);
            }
            if (f is SchemaObjectName) return Quote(((SchemaObjectName)f).BaseIdentifier.Value);
            if (f is VariableReference)
            {
                string name = ((VariableReference)f).Name.ToLowerInvariant();
                scope.KindOf(name); // 未声明的变量报错
                Used.Add(name);
                return name;
            }
            if (f is GlobalVariableExpression)
            {
                switch (((GlobalVariableExpression)f).Name.ToUpperInvariant())
                {
                    case "@@IDENTITY":
                        return "last_insert_rowid()";
                    case "@@ROWCOUNT":
                        Used.Add(Session.RowCount);
                        return Session.RowCount;
                }
                // Only @@IDENTITY and @@ROWCOUNT are mapped here; any other global variable, such
                // as @@ERROR or @@TRANCOUNT, throws NotSupportedException, whereas SQL Server
                // evaluates it.
                throw new NotSupportedException(((GlobalVariableExpression)f).Name);
            }
            if (f is ConvertCall)
            {
                ConvertCall c = (ConvertCall)f;
                return Convert(c.DataType, c.Parameter, c.Style);
            }
            if (f is CastCall) return Convert(((CastCall)f).DataType, ((CastCall)f).Parameter, null);
            if (f is QueryParenthesisExpression) return "SELECT * FROM (" + Sql(((QueryParenthesisExpression)f).QueryExpression) + ")";
            if (f is SelectSetVariable) return Sql(((SelectSetVariable)f).Expression);
            // The TOP keyword is removed and only its expression becomes a LIMIT, so PERCENT and
            // WITH TIES are ignored here, whereas SQL Server returns that percentage of rows or
            // adds rows tied with the last one.
            if (f is TopRowFilter) return " ";
            if (f is QuerySpecification)
                return Range(f.FirstTokenIndex, f.LastTokenIndex) + " LIMIT " + Sql(((QuerySpecification)f).TopRowFilter.Expression);
            if (f is StringLiteral) return "'" + ((StringLiteral)f).Value.Replace("'", "''") + "'";
            if (f is BinaryExpression)
                return Sql(((BinaryExpression)f).FirstExpression) + " || " + Sql(((BinaryExpression)f).SecondExpression);
            if (f is DeleteSpecification) return Delete((DeleteSpecification)f);
            FunctionCall call = (FunctionCall)f;
            IList<ScalarExpression> p = call.Parameters;
            switch (Name(call))
            {
                case "ISNULL":
                    return "IFNULL(" + Sql(p[0]) + ", " + Sql(p[1]) + ")";
                case "GETDATE":
                    return "tsql_getdate()";
                case "SCOPE_IDENTITY":
                    return "last_insert_rowid()";
                default:
                    return "tsql_" + Name(call).ToLowerInvariant() + "('" + tokens[p[0].FirstTokenIndex].Text + "', " + Sql(p[1]) + ", " + Sql(p[2]) + ")";
            }
        }

        private string Convert(DataTypeReference type, ScalarExpression value, ScalarExpression style)
        {
            string length = "0";
            SqlDataTypeReference sqlType = type as SqlDataTypeReference;
            if (sqlType != null && sqlType.Parameters.Count > 0 && sqlType.Parameters[0] is IntegerLiteral)
                length = sqlType.Parameters[0].Value;
            return "tsql_convert('" + TypeName(type) + "', " + length + ", " + Sql(value) + ", " + (style == null ? "NULL" : Sql(style)) + ")";
        }

        /// <summary>
        /// DELETE T WHERE ... 与 DELETE T FROM T A WHERE ... 写作 DELETE FROM T [AS A] WHERE ...
        /// </summary>
        private string Delete(DeleteSpecification d)
        {
            string target = Sql(d.Target);
            NamedTableReference t = d.Target as NamedTableReference;
            // A FROM clause that is a join, lists several tables or names another table is left
            // out of the rewritten DELETE, whereas SQL Server deletes only the target rows matched
            // through that FROM clause.
            if (t != null && d.FromClause != null && d.FromClause.TableReferences.Count == 1)
            {
                NamedTableReference from = d.FromClause.TableReferences[0] as NamedTableReference;
                if (from != null && string.Equals(from.SchemaObject.BaseIdentifier.Value, t.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase))
                    target = Sql(from);
            }
            return "DELETE FROM " + target + (d.WhereClause == null ? "" : " " + Sql(d.WhereClause));
        }
    }
}
