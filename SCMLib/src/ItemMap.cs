/*
 * Maps property names to EntryIndex nodes, with GetItem and SetItem acting as the default Item
 * member. SetItem stores null for a node that is not an EntryIndex, and GetItem throws
 * KeyNotFoundException for an unknown name.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[DefaultMember("Item")]
internal sealed class ItemMap : ConfigNode
{
    private Dictionary<string, EntryIndex> dictStrToEntryIndex = new Dictionary<string, EntryIndex>();

    public bool HasItem(string strPropName)
    {
        return dictStrToEntryIndex.ContainsKey(strPropName);
    }

    [SpecialName]
    public ConfigNode GetItem(string strPropName)
    {
        return dictStrToEntryIndex[strPropName];
    }

    [SpecialName]
    public void SetItem(string strPropName, ConfigNode value)
    {
        dictStrToEntryIndex[strPropName] = value as EntryIndex;
    }

    [SpecialName]
    public int GetCount()
    {
        return dictStrToEntryIndex.Count;
    }

    [SpecialName]
    public IEnumerable<string> GetKeys()
    {
        return dictStrToEntryIndex.Keys;
    }
}
