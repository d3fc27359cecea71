/*
 * Holds a pair of strings and writes them out as one key=value line.
 */
using System.IO;

#region Private Sub-classes
internal sealed class StringPair
{
    protected string leftValue;
    protected string rightValue;

    public StringPair(string newkey, string newval)
    {
        leftValue = newkey;
        rightValue = newval;
    }

    /// <summary>
    /// Copies both fields from source.
    /// </summary>
    public StringPair(StringPair source)
    {
        leftValue = source.leftValue;
        rightValue = source.rightValue;
    }

    public string GetLeft()
    {
        return leftValue;
    }

    public string GetRight()
    {
        return rightValue;
    }

    /// <summary>
    /// For example, the pair "a" and "b" writes "a=b" followed by a line end. A null side is
    /// written as empty text, because string concatenation treats null as empty.
    /// </summary>
    public void WriteTo(StreamWriter writer)
    {
        writer.WriteLine(leftValue + "=" + rightValue);
    }
}

#endregion
