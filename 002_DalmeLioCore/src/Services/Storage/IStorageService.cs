using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DalmeLio.Core.Services.Storage
{
    public interface IStorageService
    {
        /// <summary>
        /// Callers that omit the path all share the database named "user".
        /// </summary>
        IDatabase GetDatabase(string path = "user");

        /// <summary>
        /// The default drops the same "user" database that GetDatabase opens by default.
        /// </summary>
        void DropDatabase(string path = "user");
    }

    public interface IDatabase : IDisposable
    {
        IDatabaseCollection<T> GetCollection<T>();

        IDatabaseCollection<T> GetCollection<T>(string name);

        bool Exists(string name);

        bool Exists<T>();

        List<T> Execute<T>(string sql);

        void DropCollection<T>();

        void DropCollection(string name);

        bool IsEmpty();

        /// <summary>
        /// Writes the pending log into the database file, so a copy of the file holds every write.
        /// </summary>
        void Checkpoint();

        /// <summary>
        /// Names the member of T, by expression, that serves as the entity's ID.
        /// </summary>
        void ConfigureEntityId<T, TK>(Expression<Func<T, TK>> selector);
    }

    public interface IDatabaseCollection<T>
    {
        bool Delete(string id);

        bool Delete(int id);

        List<T> FindAll();

        T FindById(string id);

        T FindById(int id);

        void Insert(IEnumerable<T> items);

        void Insert(T item);

        void Update(T item);

        void Upsert(IEnumerable<T> items);

        void Upsert(T item);
    }
}
