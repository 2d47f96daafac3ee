// Stand-in for a MongoDB server, which can't be had here: it speaks MongoDB's wire protocol on
// 127.0.0.1 and keeps its databases in memory, for what this project's calls send.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    /// <summary>
    /// The databases in memory and the commands that read and write them.
    /// </summary>
    public class Store
    {
        private readonly Dictionary<string, Dictionary<string, List<BsonDocument>>> databases =
            new Dictionary<string, Dictionary<string, List<BsonDocument>>>();
        private int connectionId;

        /// <summary>
        /// Runs one command; a failing or unknown command answers ok 0 with a message.
        /// </summary>
        public BsonDocument Run(BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            string db = command.GetValue("$db", "admin").AsString;
            try
            {
                lock (databases)
                {
                    switch (name)
                    {
                        case "hello":
                        case "isMaster":
                        case "ismaster":
                            return Hello();
                        case "ping":
                        case "endSessions":
                            return Ok();
                        case "listDatabases":
                            return ListDatabases(command);
                        case "listCollections":
                            return ListCollections(db, command);
                        case "createIndexes":
                            // In this stub createIndexes only makes sure the collection exists and
                            // ignores the index specifications, unlike MongoDB, which builds the
                            // indexes and, for a unique index, rejects duplicate keys.
                            Collection(db, command[name].AsString);
                            return Ok();
                        case "insert":
                            return Insert(Collection(db, command[name].AsString), command["documents"].AsBsonArray);
                        case "update":
                            return Update(Collection(db, command[name].AsString), command["updates"].AsBsonArray);
                        case "delete":
                            return Delete(Collection(db, command[name].AsString), command["deletes"].AsBsonArray);
                        case "find":
                            return Cursor(db, command[name].AsString, Find(db, command));
                        case "aggregate":
                            return Cursor(db, command[name].AsString, Aggregate(db, command));
                        default:
                            return Error(59, $"no such command: '{name}'");
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(2, ex.Message);
            }
        }

        private static BsonDocument Ok() => new BsonDocument("ok", 1.0);

        private static BsonDocument Error(int code, string message) =>
            new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };

        /// <summary>
        /// A standalone, writable server.
        /// </summary>
        private BsonDocument Hello() => new BsonDocument
        {
            { "helloOk", true },
            { "ismaster", true },
            { "isWritablePrimary", true },
            { "maxBsonObjectSize", 16 * 1024 * 1024 },
            { "maxMessageSizeBytes", 48000000 },
            { "maxWriteBatchSize", 100000 },
            { "localTime", DateTime.UtcNow },
            { "logicalSessionTimeoutMinutes", 30 },
            { "connectionId", ++connectionId },
            { "minWireVersion", 0 },
            { "maxWireVersion", 21 },
            { "readOnly", false },
            { "ok", 1.0 },
        };

        private BsonDocument ListDatabases(BsonDocument command)
        {
            var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            var list = new BsonArray(databases.Keys
                .Select(x => new BsonDocument("name", x))
                .Where(x => Query.Matches(x, filter)));
            // Each entry carries only its name, whereas MongoDB's listDatabases also reports
            // sizeOnDisk and empty for each database and a totalSize.
            return new BsonDocument { { "databases", list }, { "ok", 1.0 } };
        }

        private BsonDocument ListCollections(string db, BsonDocument command)
        {
            var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            databases.TryGetValue(db, out var collections);
            var list = (collections?.Keys ?? Enumerable.Empty<string>())
                .Select(x => new BsonDocument { { "name", x }, { "type", "collection" }, { "options", new BsonDocument() } })
                .Where(x => Query.Matches(x, filter));
            return Cursor(db, "$cmd.listCollections", list);
        }

        /// <summary>
        /// The collection, created with its database on first use.
        /// </summary>
        private List<BsonDocument> Collection(string db, string name)
        {
            if (!databases.TryGetValue(db, out var collections))
                databases[db] = collections = new Dictionary<string, List<BsonDocument>>();
            if (!collections.TryGetValue(name, out var documents))
                collections[name] = documents = new List<BsonDocument>();
            return documents;
        }

        private static BsonDocument Insert(List<BsonDocument> collection, BsonArray documents)
        {
            foreach (BsonDocument document in documents)
            {
                if (!document.Contains("_id"))
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                // An _id already present in the collection is added again by this stub, whereas
                // MongoDB rejects such an insert with a duplicate key error.
                collection.Add(document);
            }
            return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };
        }

        /// <summary>
        /// Each update changes its first match, or all with multi; an upsert that matches nothing
        /// inserts a document built from the filter's equality fields.
        /// </summary>
        private static BsonDocument Update(List<BsonDocument> collection, BsonArray updates)
        {
            int matched = 0, modified = 0;
            var upserted = new BsonArray();
            for (int i = 0; i < updates.Count; i++)
            {
                var update = updates[i].AsBsonDocument;
                var filter = update["q"].AsBsonDocument;
                var operators = update["u"].AsBsonDocument;
                var targets = Matching(collection, filter, !update.GetValue("multi", false).ToBoolean());
                if (targets.Count == 0 && update.GetValue("upsert", false).ToBoolean())
                {
                    var document = Query.EqualityFields(filter);
                    Query.ApplyUpdate(document, operators, true);
                    if (!document.Contains("_id"))
                        document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                    collection.Add(document);
                    upserted.Add(new BsonDocument { { "index", i }, { "_id", document["_id"] } });
                    continue;
                }
                foreach (var target in targets)
                {
                    var before = target.DeepClone();
                    Query.ApplyUpdate(target, operators, false);
                    matched++;
                    if (!before.Equals(target))
                        modified++;
                }
            }
            var answer = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", modified } };
            if (upserted.Count > 0)
                answer["upserted"] = upserted;
            answer["ok"] = 1.0;
            return answer;
        }

        /// <summary>
        /// A limit of 0 deletes every match, 1 the first.
        /// </summary>
        private static BsonDocument Delete(List<BsonDocument> collection, BsonArray deletes)
        {
            int n = 0;
            foreach (BsonDocument delete in deletes)
            {
                var filter = delete["q"].AsBsonDocument;
                var targets = Matching(collection, filter, delete.GetValue("limit", 0).ToInt32() == 1);
                foreach (var target in targets)
                    collection.Remove(target);
                n += targets.Count;
            }
            return new BsonDocument { { "n", n }, { "ok", 1.0 } };
        }

        /// <summary>
        /// The documents that match the filter, or only the first of them.
        /// </summary>
        private static List<BsonDocument> Matching(List<BsonDocument> collection, BsonDocument filter, bool firstOnly)
        {
            var matches = collection.Where(x => Query.Matches(x, filter));
            return (firstOnly ? matches.Take(1) : matches).ToList();
        }

        private IEnumerable<BsonDocument> Documents(string db, string name) =>
            databases.TryGetValue(db, out var collections) && collections.TryGetValue(name, out var documents)
                ? documents : Enumerable.Empty<BsonDocument>();

        private IEnumerable<BsonDocument> Find(string db, BsonDocument command)
        {
            var result = Documents(db, command["find"].AsString)
                .Where(x => Query.Matches(x, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
            if (command.Contains("sort"))
                result = Query.Sort(result, command["sort"].AsBsonDocument);
            if (command.Contains("skip"))
                result = result.Skip(command["skip"].ToInt32());
            int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
            if (limit > 0)
                result = result.Take(limit);
            if (command.Contains("projection"))
            {
                var projection = command["projection"].AsBsonDocument;
                result = result.Select(x => Query.Project(x, projection));
            }
            return result.Select(x => x.DeepClone().AsBsonDocument).ToList();
        }

        /// <summary>
        /// $match, $skip, $limit and a $group whose fields $sum a number, as counting sends them.
        /// </summary>
        private IEnumerable<BsonDocument> Aggregate(string db, BsonDocument command)
        {
            var result = Documents(db, command["aggregate"].AsString);
            foreach (BsonDocument stage in command["pipeline"].AsBsonArray)
            {
                var element = stage.GetElement(0);
                switch (element.Name)
                {
                    case "$match":
                        result = result.Where(x => Query.Matches(x, element.Value.AsBsonDocument));
                        break;
                    case "$skip":
                        result = result.Skip(element.Value.ToInt32());
                        break;
                    case "$limit":
                        result = result.Take(element.Value.ToInt32());
                        break;
                    case "$group":
                        result = Group(result, element.Value.AsBsonDocument);
                        break;
                    default:
                        // Any stage other than these four throws, and Run turns that into an ok 0
                        // reply with code 2, whereas MongoDB supports many more stages.
                        throw new NotSupportedException($"unsupported pipeline stage {element.Name}");
                }
            }
            return result.ToList();
        }

        private static List<BsonDocument> Group(IEnumerable<BsonDocument> documents, BsonDocument group)
        {
            var id = group["_id"];
            var groups = documents
                .GroupBy(x => id.IsString && id.AsString.StartsWith("$") ? Query.Field(x, id.AsString.Substring(1)) : id)
                .Select(g =>
                {
                    var answer = new BsonDocument("_id", g.Key ?? BsonNull.Value);
                    foreach (var field in group.Elements.Where(x => x.Name != "_id"))
                    {
                        var sum = field.Value.AsBsonDocument.GetElement(0);
                        if (sum.Name != "$sum")
                            throw new NotSupportedException($"unsupported accumulator {sum.Name}");
                        // Here $sum is taken as a constant times the group size, so { $sum: 1 }
                        // counts. MongoDB also accepts a field path and adds up that field's
                        // values, which this stub does not do.
                        answer[field.Name] = g.Count() * sum.Value.ToInt32();
                    }
                    return answer;
                });
            return groups.ToList();
        }

        /// <summary>
        /// Every result goes into firstBatch with cursor id 0, so the driver never needs getMore.
        /// MongoDB instead caps the first batch (101 documents by default for find) and returns a
        /// live cursor id for the rest.
        /// </summary>
        private static BsonDocument Cursor(string db, string collection, IEnumerable<BsonDocument> batch) => new BsonDocument
        {
            { "cursor", new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", 0L }, { "ns", db + "." + collection } } },
            { "ok", 1.0 },
        };
    }
}
