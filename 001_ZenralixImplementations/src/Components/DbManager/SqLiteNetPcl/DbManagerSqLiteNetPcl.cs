/*
 * Wraps one sqlite-net SQLiteConnection and serializes all access through a ReaderWriterLockSlim.
 * Reads take the read lock, while writes and schema changes take the write lock. RunInTransaction
 * holds the write lock for the whole transaction, and a thread-local flag tells nested calls on
 * that thread to skip locking. Typed methods create their table on first use and remember its name
 * in a cache. For DTOs implementing IUserDependencyDto, typed methods stamp and filter rows by the
 * current user id once it is positive. Raw-table methods build SQL text and return rows as object
 * arrays with a leading header row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using SQLite;
using SQLitePCL;

namespace Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;

/// <summary>
/// SQLite database manager built on top of SQLite-net PCL.
/// Adds synchronized access to the underlying SQLite connection and thread-safe CRUD operations.
/// </summary>
public class DbManagerSqLiteNetPcl : IDbManager, IDbConfig, IDisposable
{
    /// <summary>
    /// Without an explicit path, the database lives in the user's documents folder as temp.db3.
    /// </summary>
    public DbManagerSqLiteNetPcl() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "temp.db3"))
    {
    }

    #region Synchronization

    // Разделяемый замок с учётом доступа из транзакций,
    // чтобы не получить деадлок при попытке взять блокировку
    // того же RwLock, что мы уже держим в текущем потоке.
    private readonly ReaderWriterLockSlim RwLock = new ReaderWriterLockSlim();

    // флаг "мы уже в транзакции в этом потоке".
    private readonly ThreadLocal<bool> _inTransaction = new ThreadLocal<bool>(() => false);

    #endregion

    /// <summary>
    /// Names of tables already created on this connection, so CreateTableIfNotCreated can skip the
    /// CREATE call. It has to be cleared whenever the connection moves to another file.
    /// </summary>
    private readonly HashSet<string> _tablesTypes = new HashSet<string>();
    private SQLiteConnection _connection;
    /// <summary>
    /// Current user id. While it is zero, typed methods neither stamp nor filter by user; the
    /// raw-table methods use it whenever hasUserDependency is true.
    /// </summary>
    private int _userId;

    public DbManagerSqLiteNetPcl(string dbPath)
    {
        // Создать каталог по пути файла, если его ещё нет
        var dir = Path.GetDirectoryName(dbPath);
        // A bare file name has no directory part, so nothing is created in that case.
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        InitDbConnection(dbPath);
    }

    /// <summary>
    /// Обновление БД для нового пользователя с идентификатором id.
    /// </summary>
    public void UpdateDbConnection(string id)
    {
        // For example, the identifier "User-42.A" becomes "user_42_a.db3".
        var dbName = Normalize(id) + ".db3";
        var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), dbName);

        InitDbConnection(dbPath);

        // Cleared after reconnecting because the new file may not contain the tables that were
        // created in the old one.
        _tablesTypes.Clear();

        Logger.Debug("Update DB connection for identifier: " + id);
    }

    public void SetUserId(int id)
    {
        _userId = id;

        Logger.Debug($"Set user Id: {id}");
    }

    public string DatabasePath => _connection.DatabasePath;

    public void Insert<T>(T data) where T : class, new()
    {
        // Called before taking the write lock because it takes locks itself. ReaderWriterLockSlim
        // without recursion throws when a thread that already holds a lock tries to enter it
        // again.
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            // Stamping happens only for user-dependent DTOs and only after SetUserId has set a
            // positive id; otherwise the object's own UserId is written unchanged.
            if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
            {
                if (data is IUserDependencyDto userDependencyDto)
                    userDependencyDto.UserId = _userId;
            }

            _connection.Insert(data);
        }
        catch (Exception e)
        {
            // If the plain insert fails, for example on a key conflict, the code falls back to
            // replacing the existing row.
            Logger.Warn("Insert failed, retrying with InsertOrReplace: " + e.Message + "  " + e.StackTrace, e);
            try
            {
                _connection.InsertOrReplace(data);
            }
            catch (Exception ez)
            {
                // A second failure is only logged, so the caller is not told that nothing was
                // stored.
                Logger.Error("InsertOrReplace: " + ez.Message + " " + ez.StackTrace, ez);
                Logger.Error("InsertOrReplace: data = " + data.Stringify());
            }
        }
        finally
        {
            ExitWrite();
        }
    }

    public void InsertAll<T>(IList<T> data) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
            {
                foreach (var l in data)
                {
                    if (l is IUserDependencyDto dependencyDto)
                        dependencyDto.UserId = _userId;
                }
            }

            // Passing true makes sqlite-net wrap the whole batch in one transaction.
            _connection.InsertAll(data, true);
        }
        catch (Exception)
        {
            // After a batch failure, every item is written again one by one with InsertOrReplace.
            // One bad item then no longer blocks the others; each failing item is logged and
            // skipped.
            foreach (var l in data)
                try
                {
                    _connection.InsertOrReplace(l);
                }
                catch (Exception ez)
                {
                    Logger.Error("InsertOrReplace: " + ez.Message + " " + ez.StackTrace, ez);
                    Logger.Error("InsertOrReplace: item = " + l.Stringify());
                }
        }
        finally
        {
            ExitWrite();
        }
    }

    public void RunInTransaction(Action action)
    {
        // A null action does nothing and takes no lock.
        if (action == null) return;

        // Inside a transaction on this thread the write lock is already held, so the action runs
        // directly as part of the outer SQLite transaction.
        if (_inTransaction.Value)
        {
            // мы уже внутри транзакции — даём коду сделать несколько операций
            action();
        }
        else
        {
            // The lock is taken directly here because EnterWrite would try to take it too. The
            // flag is set only after the lock is held and cleared before it is released, so nested
            // calls on this thread skip locking while other threads wait.
            RwLock.EnterWriteLock();
            _inTransaction.Value = true;
            try
            {
                _connection.RunInTransaction(action);
            }
            finally
            {
                _inTransaction.Value = false;
                RwLock.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// Вставляет или заменяет строку таблицы самописным SQL запросом.
    /// </summary>
    /// <param name="tableName">Имя таблица</param>
    /// <param name="columns">Список колонок</param>
    /// <param name="values">Значения соответствующие колонкам</param>
    /// <param name="hasUserDependency">Добавлять ли идентификатор пользователя</param>
    public void Insert(string tableName, IList<string> columns, IList<object> values, bool hasUserDependency)
    {
        EnterWrite();
        try
        {
            var joinedColumns = string.Join(",", columns);
            // FormatValue turns each value into an SQL literal, one per column, in the same order
            // as the columns.
            var formattedValues = string.Join(",", values.Select(FormatValue));
            var strUserId = $",{_userId}";

            // With columns [Id, Name], values [5, "x"], hasUserDependency true and user id 7, the
            // command is: insert or replace into T (Id,Name,UserId) values (5,'x',7).
            var command = $"insert or replace into {tableName} " +
                          $"({joinedColumns}{(hasUserDependency ? ",UserId" : string.Empty)}) " +
                          $"values ({formattedValues}{(hasUserDependency ? strUserId : string.Empty)})";

            // RunSql logs and swallows errors, so a failed statement still returns normally here.
            RunSql(command);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void Update<T>(T data) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
            {
                if (data is IUserDependencyDto userDependencyDto)
                    userDependencyDto.UserId = _userId;
            }

            // sqlite-net updates the row by primary key. Errors are logged below and not rethrown.
            _connection.Update(data);
        }
        catch (Exception e)
        {
            Logger.Error("Update: " + e.Message + " " + e.StackTrace, e);
        }
        finally
        {
            ExitWrite();
        }
    }

    public T Get<T>(int id) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterRead();
        try
        {
            // GetUnlock is used because the read lock is already held at this point.
            return GetUnlock<T>(id);
        }
        finally
        {
            ExitRead();
        }
    }

    private T GetUnlock<T>(int id) where T : class, new()
    {
        if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
        {
            // Find looks the row up by primary key. A row that belongs to another user is returned
            // as null, exactly like a missing row.
            var obj = _connection.Find<T>(id);
            return (obj as IUserDependencyDto)?.UserId == _userId ? obj : null;
        }

        return _connection.Find<T>(id);
    }

    public IList<object[]> Get(string tableName, int id, bool hasUserDependency)
    {
        EnterRead();
        try
        {
            // The result starts with a header row of column names, so even a missing id yields one
            // row.
            var query = $"SELECT * FROM {tableName} WHERE id = {id}";
            if (hasUserDependency)
            {
                query += $" AND UserId = {_userId}";
            }

            return RunSql(query);
        }
        finally
        {
            ExitRead();
        }
    }

    public IList<T> GetList<T>() where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterRead();
        try
        {
            if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
            {
                // The whole table is loaded first and then filtered in memory by UserId.
                return _connection.Table<T>().ToList().Where(x => (x as IUserDependencyDto)?.UserId == _userId)
                    .ToList();
            }

            return _connection.Table<T>().ToList();
        }
        finally
        {
            ExitRead();
        }
    }

    public IList<object[]> GetList(string tableName, bool hasUserDependency)
    {
        EnterRead();
        try
        {
            var query = "SELECT * FROM " + tableName;
            if (hasUserDependency)
            {
                query += $" WHERE UserId = {_userId}";
            }

            return RunSql(query);
        }
        finally
        {
            ExitRead();
        }
    }

    public IList<object[]> GetList(string tableName, bool hasUserDependency, string orderBy, bool ascending)
    {
        EnterRead();
        try
        {
            var query = "SELECT * FROM " + tableName;
            if (hasUserDependency)
            {
                query += $" WHERE UserId = {_userId}";
            }

            // orderBy is inserted as raw text. For example, "Name" with ascending false gives
            // ORDER BY Name DESC.
            query += "\nORDER BY\n" + orderBy + " " + (ascending ? "ASC" : "DESC");

            return RunSql(query);
        }
        finally
        {
            ExitRead();
        }
    }

    public void CreateTable<T>() where T : class, new()
    {
        // The typed methods otherwise create tables lazily, so this call only forces creation
        // ahead of time.
        CreateTableIfNotCreated<T>();
    }

    public bool CreateTable(string tableName, string structure, bool hasUserDependency)
    {
        EnterWrite();
        try
        {
            var createCmd = "create table if not exists " + tableName + " " + structure;
            if (hasUserDependency)
            {
                // structure must end with a closing parenthesis, which is cut off so the column
                // can be appended. For example, "(Id INTEGER, Name TEXT)" becomes "(Id INTEGER,
                // Name TEXT, UserId INTEGER)".
                createCmd = createCmd.Substring(0, createCmd.Length - 1);
                createCmd += ", UserId INTEGER)";
            }

            // A failure is reported only through the false return value, after it is logged.
            var cmd = new SQLiteCommand(_connection) { CommandText = createCmd };
            cmd.ExecuteNonQuery();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            return false;
        }
        finally
        {
            ExitWrite();
        }
    }

    public void ClearTable<T>() where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            // DeleteAll removes every row, including rows stamped with other users' ids.
            _connection.DeleteAll<T>();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void ClearTable(string tableName)
    {
        EnterWrite();
        try
        {
            var clearCmd = "delete from " + tableName;
            var cmd = new SQLiteCommand(_connection) { CommandText = clearCmd };
            cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void DropTable<T>() where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            _connection.DropTable<T>();
            // Removing the name from the cache makes the next typed call create the table again.
            _tablesTypes.Remove(GetTableName<T>());
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void DropTable(string tableName)
    {
        EnterWrite();
        try
        {
            var clearCmd = "drop table if exists " + tableName;
            var cmd = new SQLiteCommand(_connection) { CommandText = clearCmd };
            cmd.ExecuteNonQuery();
            // The raw name is removed from the same cache. It matches a typed table only when it
            // equals that type's Table attribute name or class name.
            _tablesTypes.Remove(tableName);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void Remove<T>(int id) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterWrite();
        try
        {
            // GetUnlock is used because the write lock is already held. It returns null for rows
            // of other users, so those rows are not deleted.
            var obj = GetUnlock<T>(id);
            if (obj != null) _connection.Delete<T>(id);
        }
        catch (Exception e)
        {
            Logger.Error($"Remove '{typeof(T)}' throw '{e.Message} {e.StackTrace}'", e);
        }
        finally
        {
            ExitWrite();
        }
    }

    public void Remove(string tableName, int id, bool hasUserDependency)
    {
        EnterWrite();
        try
        {
            // Unlike the typed Remove, the user condition here depends only on hasUserDependency
            // and is added even when the user id is zero.
            var command = $"DELETE FROM {tableName} WHERE id = {id}";
            if (hasUserDependency)
            {
                command += $" AND UserId = {_userId}";
            }

            RunSql(command);
        }
        finally
        {
            ExitWrite();
        }
    }

    public IList<T> Query<T>(string query, params object[] args) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterRead();
        try
        {
            if (typeof(IUserDependencyDto).IsAssignableFrom(typeof(T)) && _userId > 0)
            {
                // The query must already have a WHERE clause, since the user condition is appended
                // with AND and the user id becomes the last parameter. For example, "SELECT * FROM
                // T WHERE Id IS ?" with args [3] runs as "... WHERE Id IS ? AND UserId IS ?" with
                // [3, 7].
                return _connection.Query<T>(query + " AND UserId IS ?", Add(args, _userId));
            }

            return _connection.Query<T>(query, args);
        }
        finally
        {
            ExitRead();
        }
    }

    public IList<object[]> Query(string query)
    {
        EnterRead();
        try
        {
            // Returns the header row plus the data rows, or an empty list if the statement fails.
            return RunSql(query);
        }
        finally
        {
            ExitRead();
        }
    }

    public decimal? Min<T>(string fieldName) where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterRead();
        try
        {
            var tableName = _connection.Table<T>().Table.TableName;
            var sql = "SELECT MIN(" + fieldName + ") FROM " + tableName;
            // Errors are logged and reported as null instead of being thrown.
            var result = _connection.ExecuteScalar<decimal>(sql);

            return result;
        }
        catch (Exception ex)
        {
            Logger.Error($"Min '{typeof(T)}' throw '{ex.Message} {ex.StackTrace}'", ex);
            return null;
        }
        finally
        {
            ExitRead();
        }
    }

    public int Count<T>() where T : class, new()
    {
        CreateTableIfNotCreated<T>();

        EnterRead();
        try
        {
            // Counts all rows in the table, with no filter by user.
            return _connection.Table<T>().Count();
        }
        finally
        {
            ExitRead();
        }
    }

    public void Dispose()
    {
        EnterWrite();
        try
        {
            // After this the connection is null, so the manager must not be used again.
            _connection?.Close();
            _connection?.Dispose();
            _connection = null;
        }
        finally
        {
            ExitWrite();
        }
    }

    /// <summary>
    /// Применяется для текста из нашего программного
    /// интерфейса. Не путать с общей криптографией.
    /// </summary>
    private static string Encrypt(string src)
    {
        // Applies the per-character transform below to every character. Its result, computed from
        // the file name, is used as the connection key.
        return new string(src.ToCharArray().Select(Encrypt).ToArray());
    }

    /// <summary>
    /// Применяется для текста из нашего программного
    /// интерфейса. Не путать с общей криптографией.
    /// </summary>
    private static char Encrypt(char ch)
    {
        // Побитовое отрицание символа; если результат выходит
        // за допустимый диапазон символов, исходный символ сохраняется.
        var encrypted = (char)~ch;
        // For example, 'a' (0x61) becomes 0xFF9E, which is inside the upper allowed range, so it
        // is kept. 0x2000 becomes 0xDFFF, a surrogate, so the original character is returned
        // instead.
        if (encrypted >= ' ' && encrypted <= 0xD7FF || encrypted >= 0xE000 && encrypted <= 0xFFFD ||
            encrypted is '\t' or '\n' or '\r')
        {
            return encrypted;
        }

        return ch;
    }

    #region SYNCHRONIZATION (Внешние методы)

    private void EnterWrite()
    {
        // On a thread running RunInTransaction the write lock is already held and entering it
        // again would throw, so the flag turns these helpers into no-ops there.
        if (!_inTransaction.Value)
        {
            RwLock.EnterWriteLock();
        }
    }

    private void ExitWrite()
    {
        // Must mirror EnterWrite: the flag has to have the same value at exit as at entry, or the
        // lock count gets out of balance.
        if (!_inTransaction.Value)
        {
            RwLock.ExitWriteLock();
        }
    }

    private void EnterRead()
    {
        if (!_inTransaction.Value)
        {
            // Reads inside a transaction are likewise covered by the write lock that is already
            // held.
            RwLock.EnterReadLock();
        }
    }

    private void ExitRead()
    {
        if (!_inTransaction.Value)
        {
            RwLock.ExitReadLock();
        }
    }

    #endregion

    #region Вспомогательные методы

    private void CreateTableIfNotCreated<T>()
    {
        var tableName = GetTableName<T>();

        // Полное разделение чтения и записи только приведёт к увеличению вероятности DEADLOCK.
        // Пока хватит разделения проверки и вставки таблицы, т.к. создание происходит достаточно редко.
        // Плюс сохранение кэша таблиц _tablesTypes пока ситуативно. 

        // Проверка с блокировкой на чтение
        EnterRead();
        try
        {
            // Returning inside try still runs the finally block. The read lock is therefore
            // released before the write lock is requested, since ReaderWriterLockSlim cannot
            // upgrade a read lock to a write lock.
            if (_tablesTypes.Contains(tableName)) return;
        }
        finally
        {
            ExitRead();
        }

        // Создание и вставка таблицы с блокировкой на запись
        EnterWrite();
        try
        {
            // Вторая проверка (Double-Checked Locking), т.к.
            // другой поток мог только что создать эту таблицу,
            // пока мы ждали на EnterWrite().
            if (_tablesTypes.Contains(tableName)) return;

            // If creation throws, the name is not cached and the next call tries again; the error
            // itself is only logged.
            _connection.CreateTable<T>();
            _tablesTypes.Add(tableName);
        }
        catch (Exception e)
        {
            Logger.Error($"CreateTableIfNotCreated '{typeof(T)}' throw '{e.Message} {e.StackTrace}'", e);
        }
        finally
        {
            ExitWrite();
        }
    }

    private static string GetTableName<T>()
    {
        var type = typeof(T);
        // Uses the Table attribute name when present, otherwise the class name. For example,
        // CustomViewDto maps to CustomViewsTable.
        var attribute = type.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault() as TableAttribute;
        return attribute == null ? type.Name : attribute.Name;
    }

    protected void InitDbConnection(string dbPath)
    {
        EnterWrite();
        try
        {
            // The old connection is closed under the write lock so that no other thread is using
            // it while it is replaced.
            _connection?.Close();

            var encrypt = Encrypt(Path.GetFileName(dbPath));
            // The transformed file name is passed as the key, so the same file name always yields
            // the same key. The true argument stores DateTime values as ticks, and FullMutex asks
            // SQLite to serialize use of the connection on top of the lock here.
            var connectionString = new SQLiteConnectionString(dbPath,
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, true, encrypt);
            _connection = new SQLiteConnection(connectionString);
        }
        finally
        {
            ExitWrite();
        }
    }

    private static string Normalize(string id)
    {
        // Заменяет все символы кроме букв и цифр на заданный
        var normalize = new Regex("[^a-zA-Z0-9]");
        // Every character other than an ASCII letter or digit becomes an underscore, and the whole
        // name is then lowercased.
        return normalize.Replace(id, "_").ToLower();
    }

    private static object[] Add(IReadOnlyList<object> array, object newValue)
    {
        // Copies args into a new array one element longer and puts the new value last, leaving the
        // caller's array unchanged.
        var arrayLength = array.Count + 1;
        var newArray = new object[arrayLength];
        for (var i = 0; i < array.Count; i++) newArray[i] = array[i];
        newArray[arrayLength - 1] = newValue;
        return newArray;
    }

    #endregion

    #region RunSql

    private List<object[]> RunSql(string sqlString, bool includeColumnNamesAsFirstRow = true)
    {
        var result = new List<object[]>();
        sqlite3_stmt stat = null;
        try
        {
            // Prepare2 compiles the statement; the finally block finalizes it on every path.
            stat = SQLite3.Prepare2(_connection.Handle, sqlString);
            var cols = SQLite3.ColumnCount(stat);
            // The header row is added first and filled in place. With the default flag, row 0
            // therefore always holds column names, even when no data rows follow.
            if (includeColumnNamesAsFirstRow)
            {
                var columnsNames = new object[cols];
                result.Add(columnsNames);
                for (var i = 0; i < cols; i++)
                    columnsNames[i] = SQLite3.ColumnName16(stat, i); // Маршалинг заголовков
            }

            // Each cell is read with the accessor for its own storage class, so a column's value
            // type can differ from row to row.
            while (SQLite3.Step(stat) == SQLite3.Result.Row)
            {
                var row = new object[cols];
                result.Add(row);
                for (var i = 0; i < cols; i++)
                {
                    var type = SQLite3.ColumnType(stat, i);
                    switch (type)
                    {
                        case SQLite3.ColType.Blob:
                            row[i] = SQLite3.ColumnBlob(stat, i);
                            break;
                        case SQLite3.ColType.Float:
                            row[i] = SQLite3.ColumnDouble(stat, i);
                            break;
                        case SQLite3.ColType.Integer:
                            // SQLite integers are read as 64-bit, so callers see long values even
                            // for int columns.
                            row[i] = SQLite3.ColumnInt64(stat, i);
                            break;
                        case SQLite3.ColType.Null:
                            row[i] = null;
                            break;
                        case SQLite3.ColType.Text:
                            row[i] = SQLite3.ColumnString(stat, i);
                            break;
                        default:
                            throw new Exception("Unrecognized data type in DbManagerSqLiteNet.cs RunSql()");
                    }
                }
            }

            return result;
        }
        catch (Exception e)
        {
            Logger.Error($"RunSql [{sqlString}] throw '{e.Message} {e.StackTrace}'", e);
            // On error the partial result is dropped, and an empty list with no header row is
            // returned.
            return new List<object[]>();
        }
        finally
        {
            if (stat != null) SQLite3.Finalize(stat);
        }
    }

    private static string FormatValue(object value)
    {
        switch (value)
        {
            case null:
                return "NULL";
            case string s:
                // Single quotes are doubled, so it's becomes 'it''s'.
                return "'" + s.Replace("'", "''") + "'";
            case double d:
                // Invariant culture keeps a decimal point, so 1.5 is written as 1.5 even where the
                // current culture uses a comma.
                return d.ToString(CultureInfo.InvariantCulture);
            case float f:
                return f.ToString(CultureInfo.InvariantCulture);
            case decimal m:
                return m.ToString(CultureInfo.InvariantCulture);
            default:
                // Any other value, integers included, is written using its ToString text in the
                // current culture.
                return $"{value}"; // Числа и прочее
        }
    }

    #endregion

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<DbManagerSqLiteNetPcl>();
}
