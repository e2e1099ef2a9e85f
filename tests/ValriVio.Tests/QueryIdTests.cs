/*
 * Tests how an addresses query's UniqueId is derived: an MD5 hash of its keys and values,
 * concatenated in key order, read as a Guid. Separately built factory queries with equal content
 * share an id, while different content gives a different id. A batch therefore keeps one task per
 * id.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ValriVio.Core.Models.API.Addresses.Queries;
using ValriVio.Core.Services.Addresses;
using Xunit;

namespace ValriVio.Tests;

// Answers, live and cached, are matched to their queries by UniqueId.
public class QueryIdTests
{
    private readonly AddressesQueryFactory _factory = new();

    [Fact]
    public void IdIsMd5OfKeysAndValuesInKeyOrder()
    {
        // Entries are added Where then Path, but the expected hash input puts Path first, so the
        // concatenation is sorted by key. The "Ä" checks that the text is UTF-8 encoded, and
        // "GetRecords" is not part of the hashed string.
        var query = new SeldenorDatabaseMultiItemQuery("GetRecords") { { "Where", "{\"PRJKEY\":\"Ä-1\"}" }, { "Path", "'x'" } };
        Assert.Equal(new Guid(MD5.HashData(Encoding.UTF8.GetBytes("Path'x'Where{\"PRJKEY\":\"Ä-1\"}"))), query.UniqueId);
    }

    [Fact]
    public void AnyDifferentEntryGivesAnotherId()
    {
        var ids = new[]
        {
            _factory.GetQAddressDbfQuery().UniqueId,
            _factory.GetQAddressAqbezQuery().UniqueId,
            _factory.GetDomPersDbQuery().UniqueId,
            _factory.GetQAddressDbfDetailsQuery(1).UniqueId,
            _factory.GetQAddressDbfDetailsQuery(2).UniqueId,
        };
        // The distinct count equals the length only if none of the five ids collide, including two
        // detail queries that differ only in 1 versus 2.
        Assert.Equal(ids.Length, ids.Distinct().Count());
    }

    // A fresh factory query finds the answer stored under an earlier one's id.
    [Fact]
    public void BatchKeepsOneTaskPerId()
    {
        // The third AddTask repeats the first query with the same id, so Keys still holds just the
        // first two ids, in the order they were added.
        var batch = new SeldenorDatabaseMultiQuery()
            .AddTask(_factory.GetQAddressDbfQuery()).AddTask(_factory.GetQAddressAqbezQuery()).AddTask(_factory.GetQAddressDbfQuery());
        Assert.Equal(new[] { _factory.GetQAddressDbfQuery().UniqueId, _factory.GetQAddressAqbezQuery().UniqueId }, batch.Queries.Keys);
    }
}
