// Stands in for Dapper.SqlBuilder: a small working replacement with the members Valvabex.Portal calls
// (AddTemplate, Select, LeftJoin, Where, OrderBy; Template.RawSql/Parameters). Each /**name**/ marker
// of a template is replaced by its clauses; markers without clauses are removed.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dapper
{
	public class SqlBuilder
	{
		private readonly Dictionary<string, List<string>> m_clauses = new Dictionary<string, List<string>>();
		private readonly DynamicParameters m_parameters = new DynamicParameters();

		private static readonly Dictionary<string, string[]> s_forms = new Dictionary<string, string[]>
		{
			// joiner, prefix, postfix
			{ "select", new[] { " , ", "", "\n" } },
			{ "leftjoin", new[] { "\nLEFT JOIN ", "\nLEFT JOIN ", "\n" } },
			{ "where", new[] { " AND ", "WHERE ", "\n" } },
			{ "orderby", new[] { " , ", "ORDER BY ", "\n" } },
		};

		public Template AddTemplate(string sql, dynamic parameters = null)
		{
			return new Template(this, sql, (object)parameters);
		}

		public SqlBuilder Select(string sql, dynamic parameters = null) { return AddClause("select", sql, (object)parameters); }
		public SqlBuilder LeftJoin(string sql, dynamic parameters = null) { return AddClause("leftjoin", sql, (object)parameters); }
		public SqlBuilder Where(string sql, dynamic parameters = null) { return AddClause("where", sql, (object)parameters); }
		public SqlBuilder OrderBy(string sql, dynamic parameters = null) { return AddClause("orderby", sql, (object)parameters); }

		private SqlBuilder AddClause(string name, string sql, object parameters)
		{
			if (!m_clauses.TryGetValue(name, out var list))
			{
				m_clauses[name] = list = new List<string>();
			}
			list.Add(sql);
			if (parameters != null)
			{
				m_parameters.AddDynamicParams(parameters);
			}
			return this;
		}

		private string Resolve(string sql)
		{
			foreach (var clause in m_clauses)
			{
				var form = s_forms[clause.Key];
				sql = sql.Replace("/**" + clause.Key + "**/", form[1] + string.Join(form[0], clause.Value) + form[2]);
			}
			return Regex.Replace(sql, @"/\*\*.+?\*\*/", "");
		}

		public class Template
		{
			private readonly SqlBuilder m_builder;
			private readonly string m_sql;
			private readonly object m_parameters;

			public Template(SqlBuilder builder, string sql, object parameters)
			{
				m_builder = builder;
				m_sql = sql;
				m_parameters = parameters;
			}

			/// <summary>The template with the clauses added so far.</summary>
			public string RawSql => m_builder.Resolve(m_sql);

			public object Parameters
			{
				get
				{
					var all = new DynamicParameters(m_parameters);
					all.AddDynamicParams(m_builder.m_parameters);
					return all;
				}
			}
		}
	}
}
