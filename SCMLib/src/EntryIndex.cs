/*
 * Maps entry names to ElementMap nodes as a ConfigNode. SetEntry stores the node cast with as, so
 * a node of another type is stored as null: HasEntry then returns true and GetEntry returns null.
 * GetEntry throws KeyNotFoundException for a name that was never set.
 */
using System.Collections.Generic;

internal sealed class EntryIndex : ConfigNode
{
    private Dictionary<string, ElementMap> entries = new Dictionary<string, ElementMap>();

    public EntryIndex()
    {
    }

    public bool HasEntry(string name)
    {
        return this.entries.ContainsKey(name);
    }

    public ConfigNode GetEntry(string name)
    {
        return this.entries[name];
    }

    public void SetEntry(string name, ConfigNode node)
    {
        this.entries[name] = node as ElementMap;
    }

    public int GetEntryCount()
    {
        return this.entries.Count;
    }

    public IEnumerable<string> GetEntryNames()
    {
        return this.entries.Keys;
    }
}
