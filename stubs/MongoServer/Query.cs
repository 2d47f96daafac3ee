// Stand-in for a MongoDB server, which can't be had here: it speaks MongoDB's wire protocol on
// 127.0.0.1 and keeps its databases in memory, for what this project's calls send.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    /// <summary>
    /// Filters, updates, sorts and projections on documents, with values compared in MongoDB's
    /// order: numbers with numbers across int, long and double, strings with strings, dates with
    /// dates.
    /// </summary>
    public static class Query
    {
        /// <summary>
        /// The value at a dotted path, or null when it is missing.
        /// </summary>
        public static BsonValue Field(BsonDocument document, string path)
        {
            BsonValue value = document;
            foreach (var name in path.Split('.'))
            {
                // A path through an array gives null here, unlike MongoDB, which looks into the
                // array's elements.
                if (!(value is BsonDocument inner) || !inner.TryGetValue(name, out value))
                    return null;
            }
            return value;
        }

        public static bool Matches(BsonDocument document, BsonDocument filter)
        {
            foreach (var element in filter)
            {
                switch (element.Name)
                {
                    case "$and":
                        if (!element.Value.AsBsonArray.All(x => Matches(document, x.AsBsonDocument))) return false;
                        break;
                    case "$or":
                        if (!element.Value.AsBsonArray.Any(x => Matches(document, x.AsBsonDocument))) return false;
                        break;
                    default:
                        // $nor, $expr and other top-level operators throw here; MongoDB runs them.
                        if (element.Name.StartsWith("$"))
                            throw new NotSupportedException($"unknown top level operator: {element.Name}");
                        var value = Field(document, element.Name);
                        if (IsOperators(element.Value))
                        {
                            if (!element.Value.AsBsonDocument.All(x => Test(x.Name, value, x.Value))) return false;
                        }
                        else if (!Test("$eq", value, element.Value)) return false;
                        break;
                }
            }
            return true;
        }

        private static bool IsOperators(BsonValue value) =>
            value is BsonDocument document && document.ElementCount > 0 && document.GetElement(0).Name.StartsWith("$");

        /// <summary>
        /// One operator against a field's value; a missing field equals null, and an order
        /// comparison only matches values of one kind.
        /// </summary>
        private static bool Test(string op, BsonValue value, BsonValue operand)
        {
            value = value ?? BsonNull.Value;
            bool sameKind = Rank(value) == Rank(operand);
            switch (op)
            {
                // An array field never equals a single value here, unlike MongoDB, where one
                // matching element is enough.
                case "$eq": return sameKind && Compare(value, operand) == 0;
                case "$lt": return sameKind && Compare(value, operand) < 0;
                case "$lte": return sameKind && Compare(value, operand) <= 0;
                case "$gt": return sameKind && Compare(value, operand) > 0;
                case "$gte": return sameKind && Compare(value, operand) >= 0;
                // $ne, $in, $exists and further query operators throw here, though MongoDB has
                // them.
                default: throw new NotSupportedException($"unknown operator: {op}");
            }
        }

        /// <summary>
        /// MongoDB's order of kinds: null, numbers, strings, documents, arrays, binary data,
        /// object ids, booleans, dates.
        /// </summary>
        private static int Rank(BsonValue value)
        {
            switch (value.BsonType)
            {
                case BsonType.MinKey: return 0;
                case BsonType.Null:
                case BsonType.Undefined: return 1;
                case BsonType.Int32:
                case BsonType.Int64:
                case BsonType.Double:
                case BsonType.Decimal128: return 2;
                case BsonType.Symbol:
                case BsonType.String: return 3;
                case BsonType.Document: return 4;
                case BsonType.Array: return 5;
                case BsonType.Binary: return 6;
                case BsonType.ObjectId: return 7;
                case BsonType.Boolean: return 8;
                case BsonType.DateTime: return 9;
                case BsonType.Timestamp: return 10;
                case BsonType.RegularExpression: return 11;
                default: return 12;
            }
        }

        public static int Compare(BsonValue a, BsonValue b)
        {
            a = a ?? BsonNull.Value;
            b = b ?? BsonNull.Value;
            int rank = Rank(a).CompareTo(Rank(b));
            if (rank != 0) return rank;
            switch (Rank(a))
            {
                case 2: return a.ToDouble().CompareTo(b.ToDouble());
                case 3: return string.CompareOrdinal(a.ToString(), b.ToString());
                case 4:
                case 5:
                case 6: return a.CompareTo(b);
                case 7: return a.AsObjectId.CompareTo(b.AsObjectId);
                case 8: return a.AsBoolean.CompareTo(b.AsBoolean);
                case 9: return a.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b.AsBsonDateTime.MillisecondsSinceEpoch);
                // Timestamps all compare equal here, while MongoDB orders them by value.
                default: return 0;
            }
        }

        public static IEnumerable<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument sort)
        {
            var list = documents.ToList();
            var keys = sort.Elements.ToList();
            list.Sort((x, y) =>
            {
                foreach (var key in keys)
                {
                    int c = Compare(Field(x, key.Name), Field(y, key.Name));
                    if (c != 0) return key.Value.ToInt32() < 0 ? -c : c;
                }
                return 0;
            });
            return list;
        }

        /// <summary>
        /// An inclusion projection: _id, unless it is left out, and the named top-level fields.
        /// </summary>
        public static BsonDocument Project(BsonDocument document, BsonDocument projection)
        {
            var result = new BsonDocument();
            bool withId = !projection.Contains("_id") || projection["_id"].ToBoolean();
            foreach (var element in document)
            {
                // An exclusion such as { a: 0 } keeps only _id here, where MongoDB returns every
                // field but a.
                if ((element.Name == "_id" && withId) || (projection.Contains(element.Name) && element.Name != "_id" && projection[element.Name].ToBoolean()))
                    result.Add(element);
            }
            return result;
        }

        /// <summary>
        /// The document an upsert starts from: the filter's fields that name one value.
        /// </summary>
        public static BsonDocument EqualityFields(BsonDocument filter)
        {
            var document = new BsonDocument();
            foreach (var element in filter)
            {
                if (element.Name == "$and")
                {
                    foreach (BsonDocument part in element.Value.AsBsonArray)
                        document.Merge(EqualityFields(part), true);
                }
                else if (!element.Name.StartsWith("$"))
                {
                    if (!IsOperators(element.Value))
                        document[element.Name] = element.Value;
                    else if (element.Value.AsBsonDocument.Contains("$eq"))
                        document[element.Name] = element.Value["$eq"];
                }
            }
            return document;
        }

        /// <summary>
        /// $set, $push, and $setOnInsert when the update inserts.
        /// </summary>
        public static void ApplyUpdate(BsonDocument document, BsonDocument update, bool inserting)
        {
            foreach (var op in update)
            {
                foreach (var field in op.Value.AsBsonDocument)
                {
                    switch (op.Name)
                    {
                        case "$set":
                            // A dotted name becomes one top-level field of that name, not a nested
                            // one as in MongoDB.
                            document[field.Name] = field.Value;
                            break;
                        case "$setOnInsert":
                            if (inserting) document[field.Name] = field.Value;
                            break;
                        case "$push":
                            if (!document.Contains(field.Name))
                                document[field.Name] = new BsonArray();
                            // A modifier such as $each is pushed as one document, where MongoDB
                            // adds each listed value.
                            document[field.Name].AsBsonArray.Add(field.Value);
                            break;
                        default:
                            // $inc, $unset and other update operators throw, though MongoDB has
                            // them.
                            throw new NotSupportedException($"unknown update operator: {op.Name}");
                    }
                }
            }
        }
    }
}
