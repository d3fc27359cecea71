/// <summary>
/// A node of a parsed configuration tree: an index of entries, a map of items or one element.
/// </summary>
internal abstract class ConfigNode
{
}
