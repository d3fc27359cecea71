/// <summary>
/// Treats two objects as equal only when they are the same instance, while the hash comes from each
/// object's own GetHashCode.
/// </summary>
internal sealed class ReferenceComparer : System.Collections.Generic.IEqualityComparer<object> {
    public bool Equals(object x, object y) {
        return object.ReferenceEquals(x, y);
    }

    public int GetHashCode(object obj) {
        return obj.GetHashCode();
    }
}
