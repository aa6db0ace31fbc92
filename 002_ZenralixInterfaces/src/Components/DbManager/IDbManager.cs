/*
 * Contracts for local database access. Generic typed calls are limited to class types with a
 * parameterless constructor, while table-name calls return rows as object arrays. Several
 * table-name calls take a hasUserDependency flag. IDbConfig sets a user id and updates the
 * connection, and IUserDependencyDto carries a UserId.
 */
namespace Zenralix.Interfaces.Components.DbManager
{
    public interface IDaoGeneral
    {
        void Insert<T>(T data) where T : class, new();
        
        T Get<T>(int id) where T : class, new();
        System.Collections.Generic.IList<T> GetList<T>() where T : class, new();
    }
    
    
    public interface IDbManager
    {
        string DatabasePath { get; }

        void Insert<T>(T data) where T : class, new();
        /// <summary>
        /// Untyped insert: columns and values are parallel lists naming the columns and their
        /// values.
        /// </summary>
        void Insert(string tableName, System.Collections.Generic.IList<string> columns, System.Collections.Generic.IList<object> values, bool hasUserDependency);
        void InsertAll<T>(System.Collections.Generic.IList<T> data) where T : class, new();
        /// <summary>
        /// Runs the given Action inside one database transaction.
        /// </summary>
        void RunInTransaction(System.Action action);
        
        void  Update<T>(T data) where T : class, new();

        T Get<T>(int id) where T : class, new();
        System.Collections.Generic.IList<object[]> Get(string tableName, int id, bool hasUserDependency);
        System.Collections.Generic.IList<T> GetList<T>() where T : class, new();
        System.Collections.Generic.IList<object[]> GetList(string tableName, bool hasUserDependency);
        /// <summary>
        /// Same as the overload above, but ordered by the orderBy column, ascending when ascending
        /// is true.
        /// </summary>
        System.Collections.Generic.IList<object[]> GetList(string tableName, bool hasUserDependency, string orderBy, bool ascending);

        void CreateTable<T>() where T : class, new();
        /// <summary>
        /// The table-name form returns a bool, while the typed form returns nothing; structure is a
        /// string.
        /// </summary>
        bool CreateTable(string tableName, string structure, bool hasUserDependency);
        void ClearTable<T>() where T : class, new(); 
        void ClearTable(string tableName);
        void DropTable<T>() where T : class, new();
        void DropTable(string tableName);

        void Remove<T>(int id) where T : class, new();
        void Remove(string tableName, int id, bool hasUserDependency);
        
        /// <summary>
        /// Typed query with positional args passed through params.
        /// </summary>
        System.Collections.Generic.IList<T> Query<T>(string query, params object[] args) where T : class, new();
        /// <summary>
        /// Raw query without arguments, returning each row as an object array.
        /// </summary>
        System.Collections.Generic.IList<object[]> Query(string query);
        
        /// <summary>
        /// The result is a nullable decimal, so callers must handle null.
        /// </summary>
        decimal? Min<T>(string fieldName) where T : class, new();
        System.Int32 Count<T>() where T : class, new();
    }
    
    public interface IDbConfig
    { 
        void SetUserId(int id);
        
        void UpdateDbConnection(string id);
    }

    public interface IUserDependencyDto
    {
        int UserId { get; set; }
    }
}
