/// <summary>
/// One leaf value of a parsed configuration tree.
/// </summary>
internal sealed class ElementItem : ConfigNode
{
    private string value;

    public ElementItem()
    {
    }

    public ElementItem(string value)
    {
        this.value = value;
    }

    public string GetValue()
    {
        return value;
    }

    public void SetValue(string newValue)
    {
        value = newValue;
    }
}
