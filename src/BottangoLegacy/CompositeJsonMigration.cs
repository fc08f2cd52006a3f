using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BottangoLegacy
{
    /// <summary>
    /// A migration from one save version to the next made of smaller steps, run in the order they
    /// were added. Each step works on the whole project JSON.
    /// </summary>
    public abstract class CompositeJsonMigration : IJsonMigration
    {
        private readonly List<Func<JObject, Func<int>, JObject>> steps = new List<Func<JObject, Func<int>, JObject>>();

        public int FromVersion { get; }
        public int ToVersion { get; }

        protected CompositeJsonMigration(int fromVersion, int toVersion)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
        }

        protected void AddStep(Func<JObject, Func<int>, JObject> step)
        {
            steps.Add(step);
        }

        protected void AddStep(IJsonMigration migration)
        {
            steps.Add(migration.Migrate);
        }

        public JObject Migrate(JObject root, Func<int> getNextID)
        {
            foreach (var step in steps)
            {
                root = step(root, getNextID) ?? root;
            }
            return root;
        }
    }
}
