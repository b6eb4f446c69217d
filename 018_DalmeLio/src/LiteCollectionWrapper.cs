/*
 * Adapts a LiteDB collection of T to the storage layer's IDatabaseCollection interface; writes,
 * deletes and id lookups go straight to the typed collection. FindAll instead reads raw
 * BsonDocuments through a second handle and maps each with the supplied BsonMapper, so one
 * unmappable document is dropped rather than failing the whole read.
 */
using System.Collections.Generic;

internal sealed class LiteCollectionWrapper<T> : DalmeLio.Core.Services.Storage.IDatabaseCollection<T>
{
    private readonly LiteDB.ILiteCollection<T> _liteCollection;
    /// <summary>
    /// FindAll reads through this untyped handle so each row is mapped separately with _bsonMapper.
    /// </summary>
    private readonly LiteDB.ILiteCollection<LiteDB.BsonDocument> _liteRawCollection;
    private readonly LiteDB.BsonMapper _bsonMapper;

    public LiteCollectionWrapper(
        LiteDB.ILiteCollection<T> liteCollection,
        LiteDB.ILiteCollection<LiteDB.BsonDocument> liteRawCollection,
        LiteDB.BsonMapper bsonMapper)
    {
        _liteCollection = liteCollection;
        _liteRawCollection = liteRawCollection;
        _bsonMapper = bsonMapper;
    }


    public bool Delete(string id)
    {
        // The id becomes a string BsonValue, so it matches only documents whose _id is stored as a
        // string; numeric ids need the int overload.
        return _liteCollection.Delete(new LiteDB.BsonValue(id));
    }

    public bool Delete(int id)
    {
        return _liteCollection.Delete(new LiteDB.BsonValue(id));
    }

    public List<T> FindAll()
    {
        // Some documents (e.g. written by an older build of the app) might not
        // be deserializable into T anymore. We still want to get everything else,
        // so those rows are skipped instead of exploding this call.
        var result = new List<T>();
        foreach (LiteDB.BsonDocument doc in _liteRawCollection.FindAll())
        {
            try
            {
                T item = _bsonMapper.ToObject<T>(doc);
                result.Add(item);
            }
            catch (System.Exception)
            {
            }
        }
        return result;
    }

    public T FindById(string id)
    {
        try
        {
            return _liteCollection.FindById(new LiteDB.BsonValue(id));
        }
        catch (System.Exception)
        {
            // Any failure, including a document that cannot map to T, gives default(T), the same
            // result a missing id gives.
            return default(T);
        }
    }

    public T FindById(int id)
    {
        try
        {
            return _liteCollection.FindById(new LiteDB.BsonValue(id));
        }
        catch (System.Exception)
        {
            return default(T);
        }
    }

    public void Insert(IEnumerable<T> entities)
    {
        _liteCollection.Insert(entities);
    }

    public void Upsert(IEnumerable<T> entities)
    {
        _liteCollection.Upsert(entities);
    }

    public void Insert(T entity)
    {
        _liteCollection.Insert(entity);
    }

    public void Update(T entity)
    {
        _liteCollection.Update(entity);
    }

    public void Upsert(T entity)
    {
        // Inserts when no document has the entity's id, otherwise replaces it.
        _liteCollection.Upsert(entity);
    }
}
