/*
 * Maps property names to ElementItem nodes, with GetItem and SetItem acting as the default Item
 * member. SetItem stores null for a node that is not an ElementItem, and GetItem throws
 * KeyNotFoundException for an unknown name.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

[DefaultMember("Item")]
internal sealed class ElementMap : ConfigNode
{
    private Dictionary<string, ElementItem> dictStrToElementItem = new Dictionary<string, ElementItem>();

    public bool HasItem(string strPropName)
    {
        return dictStrToElementItem.ContainsKey(strPropName);
    }

    [SpecialName]
    public ConfigNode GetItem(string strPropName)
    {
        return dictStrToElementItem[strPropName];
    }

    [SpecialName]
    public void SetItem(string strPropName, ConfigNode value)
    {
        dictStrToElementItem[strPropName] = value as ElementItem;
    }

    [SpecialName]
    public int GetCount()
    {
        return dictStrToElementItem.Count;
    }

    [SpecialName]
    public IEnumerable<string> GetKeys()
    {
        return dictStrToElementItem.Keys;
    }
}
