/*
 * Pairs a numeric id with a name for use as a dictionary or set key, where the name is compared
 * without regard to case.
 */
using System;

internal sealed class NamedIdKey {
    private uint id;
    private string name;

    public NamedIdKey(uint id, string name) {
        this.id = id;
        this.name = name;
    }

    public uint GetId() {
        return id;
    }

    public string GetName() {
        return name;
    }

    /// <summary>
    /// The name is hashed case-insensitively, so "Foo"/5 and "FOO"/5 get the same hash, matching
    /// Equals.
    /// </summary>
    public override int GetHashCode() {
        System.StringComparer comparer = System.StringComparer.OrdinalIgnoreCase;
        return comparer.GetHashCode(name) ^ id.GetHashCode();
    }

    public override bool Equals(object obj) {
        if (obj == null) {
            return false;
        }

        NamedIdKey other = obj as NamedIdKey;
        if (other == null) {
            return false;
        }

        // Both parts must match: an equal name with a different id is not equal.
        if (string.Equals(name, other.name, System.StringComparison.OrdinalIgnoreCase)) {
            return id == other.id;
        }

        return false;
    }
}
