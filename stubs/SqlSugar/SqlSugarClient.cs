// Stand-in for the SqlSugar ORM (not served here): the members the desktop's data layer calls,
// over SQLite through Microsoft.Data.Sqlite. A table is named after its class and has a column for
// each public property; Where expressions become SQL with every value passed as a parameter.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar;

/// <summary>
/// Mimics SqlSugar's code-first SQLite access with a small reflection-based mapper. Each table is
/// named after its class, its columns are the readable and writable public properties, and every
/// command opens its own connection through Run. Unlike SqlSugar, only a narrow set of expressions
/// and column types is handled.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SugarColumn : Attribute
{
    public bool IsPrimaryKey { get; set; }
    public bool IsIdentity { get; set; }
}

public enum DbType { Sqlite }

public class ConnectionConfig
{
    public string ConnectionString { get; set; } = "";
    public DbType DbType { get; set; }
}

/// <summary>Opens a connection for each command and closes it when the command is done.</summary>
public class SqlSugarClient(ConnectionConfig config)
{
    public SugarCodeFirst CodeFirst => new(this);

    public SugarQueryable<T> Queryable<T>() where T : class, new() => new(this);

    public SugarInsertable<T> Insertable<T>(T entity) where T : class, new() => new(this, entity);

    public SugarUpdateable<T> Updateable<T>(T entity) where T : class, new() => new(this, entity);

    public SugarDeleteable<T> Deleteable<T>() where T : class, new() => new(this);

    internal TResult Run<TResult>(string sql, List<object?> values, Func<SqliteCommand, TResult> run)
    {
        using var connection = new SqliteConnection(config.ConnectionString);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < values.Count; i++)
        {
            command.Parameters.AddWithValue($"@p{i}", values[i] ?? DBNull.Value);
        }
        return run(command);
    }
}

public class SugarCodeFirst(SqlSugarClient client)
{
    /// <summary>Creates each type's table unless it exists.</summary>
    public void InitTables(params Type[] types)
    {
        foreach (var type in types)
        {
            var columns = Table.Columns(type).Select(p =>
                $"\"{p.Name}\" " + (p.GetCustomAttribute<SugarColumn>() is { IsPrimaryKey: true } key
                    ? "INTEGER PRIMARY KEY" + (key.IsIdentity ? " AUTOINCREMENT" : "")
                    : p.PropertyType == typeof(string) ? "TEXT" : "INTEGER"));
            // This only creates tables that are missing and leaves an existing table's columns as
            // they are, whereas SqlSugar's InitTables also adds columns for new properties.
            client.Run($"CREATE TABLE IF NOT EXISTS \"{type.Name}\" ({string.Join(", ", columns)})", [], c => c.ExecuteNonQuery());
        }
    }
}

public class SugarQueryable<T>(SqlSugarClient client) where T : class, new()
{
    private readonly List<string> conditions = [];
    private readonly List<object?> values = [];

    public SugarQueryable<T> Where(Expression<Func<T, bool>> expression)
    {
        conditions.Add(Table.Sql(expression.Body, values));
        return this;
    }

    public List<T> ToList() => Select("");

    /// <summary>The first matching row, or null when none matches.</summary>
    public T? First() => Select(" LIMIT 1").FirstOrDefault();

    private List<T> Select(string limit)
    {
        var where = conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "";
        return client.Run($"SELECT * FROM \"{typeof(T).Name}\"{where}{limit}", values, command =>
        {
            using var reader = command.ExecuteReader();
            var list = new List<T>();
            while (reader.Read())
            {
                var item = new T();
                foreach (var p in Table.Columns(typeof(T)))
                {
                    var value = reader[p.Name];
                    if (value is not DBNull)
                        p.SetValue(item, Convert.ChangeType(value, p.PropertyType));
                }
                list.Add(item);
            }
            return list;
        });
    }
}

public class SugarInsertable<T>(SqlSugarClient client, T entity) where T : class, new()
{
    /// <summary>Inserts the row without its identity column, then writes the new id back.</summary>
    public bool ExecuteCommandIdentityIntoEntity()
    {
        var identity = Table.Columns(typeof(T)).FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity == true);
        var columns = Table.Columns(typeof(T)).Where(p => p != identity).ToList();
        var values = columns.Select(p => p.GetValue(entity)).ToList();
        var names = string.Join(", ", columns.Select(p => $"\"{p.Name}\""));
        var parameters = string.Join(", ", columns.Select((_, i) => $"@p{i}"));
        var id = client.Run($"INSERT INTO \"{typeof(T).Name}\" ({names}) VALUES ({parameters}); SELECT last_insert_rowid()",
            values, c => (long)c.ExecuteScalar()!);
        identity?.SetValue(entity, Convert.ChangeType(id, identity.PropertyType));
        return true;
    }
}

public class SugarUpdateable<T>(SqlSugarClient client, T entity) where T : class, new()
{
    /// <summary>Writes every column of the row with the entity's primary key; returns the rows changed.</summary>
    public int ExecuteCommand()
    {
        var key = Table.Columns(typeof(T)).First(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);
        var columns = Table.Columns(typeof(T)).Where(p => p != key).ToList();
        var values = columns.Select(p => p.GetValue(entity)).Append(key.GetValue(entity)).ToList();
        var set = string.Join(", ", columns.Select((p, i) => $"\"{p.Name}\" = @p{i}"));
        return client.Run($"UPDATE \"{typeof(T).Name}\" SET {set} WHERE \"{key.Name}\" = @p{columns.Count}", values, c => c.ExecuteNonQuery());
    }
}

public class SugarDeleteable<T>(SqlSugarClient client) where T : class, new()
{
    private readonly List<object?> values = [];
    private string where = "";

    public SugarDeleteable<T> Where(Expression<Func<T, bool>> expression)
    {
        where = " WHERE " + Table.Sql(expression.Body, values);
        return this;
    }

    /// <summary>Returns the number of rows deleted.</summary>
    public int ExecuteCommand() => client.Run($"DELETE FROM \"{typeof(T).Name}\"{where}", values, c => c.ExecuteNonQuery());
}

internal static class Table
{
    public static IEnumerable<PropertyInfo> Columns(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

    /// <summary>
    /// SQL for the expressions the callers write: ==, &&, ||, Equals, the entity's properties as
    /// columns and anything else (constants, captured locals) evaluated into a parameter.
    /// </summary>
    public static string Sql(Expression e, List<object?> values)
    {
        // Only ==, &&, ||, Equals and conversions become SQL here, whereas SqlSugar translates
        // many more operators and methods.
        switch (e)
        {
            case BinaryExpression { NodeType: ExpressionType.AndAlso } b:
                return $"({Sql(b.Left, values)} AND {Sql(b.Right, values)})";
            case BinaryExpression { NodeType: ExpressionType.OrElse } b:
                return $"({Sql(b.Left, values)} OR {Sql(b.Right, values)})";
            case BinaryExpression { NodeType: ExpressionType.Equal } b:
                return $"{Sql(b.Left, values)} = {Sql(b.Right, values)}";
            case MethodCallExpression { Method.Name: nameof(Equals), Object: { } left, Arguments: [var right] }:
                return $"{Sql(left, values)} = {Sql(right, values)}";
            case MethodCallExpression { Method.Name: nameof(Equals), Object: null, Arguments: [var left, var right] }:
                return $"{Sql(left, values)} = {Sql(right, values)}";
            case UnaryExpression { NodeType: ExpressionType.Convert } u:
                return Sql(u.Operand, values);
            case MemberExpression { Expression: ParameterExpression } m:
                return $"\"{m.Member.Name}\"";
            default:
                values.Add(Expression.Lambda(e).Compile().DynamicInvoke());
                return $"@p{values.Count - 1}";
        }
    }
}
