/*
 * Merges several script collections into one list and stamps each script's RunGroupOrder with the
 * index of the collection it came from. DbUp orders by RunGroupOrder before name, so whole
 * collections run in the order given.
 */
using DbUp.Engine;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.SchemaManager.DbUpEngine
{
    internal class CompositeScriptCollection : ScriptCollection
    {
        private readonly ICollection<ScriptCollection> scriptCollections;

        public CompositeScriptCollection(IEnumerable<ScriptCollection> scriptCollections)
        {
            this.scriptCollections = new List<ScriptCollection>(scriptCollections);
        }

        public void Add(ScriptCollection scriptCollection)
        {
            // Adding a collection that is already present is ignored, so it keeps its original
            // index.
            if (scriptCollections.Contains(scriptCollection)) return;

            scriptCollections.Add(scriptCollection);
        }

        public override IEnumerable<SqlScript> GetScripts()
        {
            var allScripts = new List<SqlScript>();

            for (var i = 0; i < scriptCollections.Count; i++)
            {
                var scriptCollection = scriptCollections.ElementAt(i);
                // Collections A then B give A's scripts group 0 and B's scripts group 1, even when
                // a name in B sorts before a name in A.
                var groupId = i;
                var withGroupOrder = scriptCollection.GetScripts()
                    .Select(s => AssignGroupId(s, groupId));

                allScripts.AddRange(withGroupOrder);
            }

            return allScripts;
        }

        private SqlScript AssignGroupId(SqlScript script, int groupId)
        {
            script.SqlScriptOptions.RunGroupOrder = groupId;

            return script;
        }
    }
}
