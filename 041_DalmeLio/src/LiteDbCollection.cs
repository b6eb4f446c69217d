/*
 * Wraps a LiteDB collection behind IDatabaseCollection, working with both a typed view and a raw
 * document view plus a mapper. Reads are lenient: failures are skipped or turned into default.
 * Writes pass straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Core.Services.Storage;
using LiteDB;

internal sealed class LiteDbCollection<T> :
    IDatabaseCollection<T>
{
    private readonly ILiteCollection<T> collection;
    private readonly ILiteCollection<BsonDocument> documents;
    private readonly BsonMapper mapper;


    public LiteDbCollection(ILiteCollection<T> collection, ILiteCollection<BsonDocument> documents, BsonMapper mapper)
    {
        this.collection = collection;
        this.documents = documents;
        this.mapper = mapper;
    }

    public bool Delete(string id)
    {
        return this.collection.Delete(id);
    }

    public bool Delete(int id)
    {
        return this.collection.Delete(id);
    }

    public List<T> FindAll()
    {
        var result = new List<T>();
        // Reads the raw documents and maps each one separately. A document that fails mapping is
        // skipped instead of failing the whole call.
        var allDocuments = this.documents.FindAll();
        var documentList = allDocuments.ToList();

        foreach (var document in documentList)
        {
            try
            {
                var item = this.mapper.ToObject<T>(document);
                result.Add(item);
            }
            catch (Exception)
            {
            }
        }

        return result;
    }

    public T FindById(string id)
    {
        // Lookup errors are swallowed and give default(T), the same result as finding no match.
        try
        {
            return this.collection.FindById(new BsonValue(id));
        }
        catch (Exception)
        {
            return default;
        }
    }

    public T FindById(int id)
    {
        try
        {
            return this.collection.FindById(new BsonValue(id));
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>
    /// Writes go straight to LiteDB, so their exceptions reach the caller.
    /// </summary>
    public void Insert(IEnumerable<T> items)
    {
        this.collection.Insert(items);
    }

    public void Upsert(IEnumerable<T> items)
    {
        this.collection.Upsert(items);
    }

    public void Insert(T item)
    {
        this.collection.Insert(item);
    }

    public void Update(T item)
    {
        this.collection.Update(item);
    }

    public void Upsert(T item)
    {
        this.collection.Upsert(item);
    }
}
