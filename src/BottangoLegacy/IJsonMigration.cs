/*
 * Contract for one JSON migration step between two numbered versions, given an ID supplier.
 */
using Newtonsoft.Json.Linq;
using System;

namespace BottangoLegacy
{
    public interface IJsonMigration
    {
        int FromVersion { get;}
        int ToVersion { get;}
        JObject Migrate(JObject root, System.Func<int> getNextID);
    }
}
