using System;
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Core.Services.Storage;
using LiteDB;

internal sealed class LiteDatabaseWrapper : IDatabase
{
    private readonly LiteDatabase m_Database;

    public LiteDatabaseWrapper(LiteDatabase database)
    {
        m_Database = database;
        try
        {
            m_Database.Checkpoint();
            // The checkpoint, rebuild and pragma are best-effort. A LiteException leaves the
            // database open without them and does not fail construction. The pragma comes last:
            // LiteDB 5.0 has no SAFE pragma and refuses it with a LiteException.
            m_Database.Rebuild();
            m_Database.Pragma("SAFE", true);
        }
        catch (LiteException)
        {
        }
    }

    public IDatabaseCollection<T> GetCollection<T>()
    {
        // Only the short type name is used, so same-named types in different namespaces share one
        // collection.
        string name = typeof(T).Name;
        var liteCollection = m_Database.GetCollection<T>(name, BsonAutoId.ObjectId);
        // Both views use ObjectId auto ids for documents stored without one.
        return new LiteDbCollection<T>(liteCollection, m_Database.GetCollection(name, BsonAutoId.ObjectId), m_Database.Mapper);
    }

    public bool Exists(string name)
    {
        return m_Database.CollectionExists(name);
    }

    public List<T> Execute<T>(string sql)
    {
        using (var reader = m_Database.Execute(sql))
        {
            var results = new List<T>();
            while (reader.Read())
            {
                // Each result row is mapped into T by the database's mapper. An empty result gives
                // an empty list, and the reader is disposed even if mapping throws.
                results.Add(m_Database.Mapper.Deserialize<T>(reader.Current));
            }
            return results;
        }
    }

    public bool Exists<T>()
    {
        return m_Database.CollectionExists(typeof(T).Name);
    }

    public IDatabaseCollection<T> GetCollection<T>(string name)
    {
        var liteCollection = m_Database.GetCollection<T>(name, BsonAutoId.ObjectId);
        return new LiteDbCollection<T>(liteCollection, m_Database.GetCollection(name, BsonAutoId.ObjectId), m_Database.Mapper);
    }

    public void DropCollection<T>()
    {
        m_Database.DropCollection(typeof(T).Name);
    }

    public void DropCollection(string name)
    {
        m_Database.DropCollection(name);
    }

    public void Dispose()
    {
        m_Database.Dispose();
    }

    public void Checkpoint()
    {
        m_Database.Checkpoint();
    }

    public bool IsEmpty()
    {
        // An existing collection with no documents still makes this false.
        return !m_Database.GetCollectionNames().Any();
    }

    public void ConfigureEntityId<T, TK>(System.Linq.Expressions.Expression<Func<T, TK>> selector)
    {
        // Marks the selected member as T's id with auto-id on, for documents mapped after this
        // call.
        m_Database.Mapper.Entity<T>().Id(selector, autoId: true);
    }
}
