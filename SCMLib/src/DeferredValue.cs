/// <summary>
/// Holds a value either in memory or in a CompressedEventStream, keeping its hash code across the
/// move. The hash is computed once in the constructor, using the given comparer or else the value's
/// own GetHashCode. MoveToStore writes the value to the stream and records the returned index,
/// offset and length, then clears the in-memory copy. From then on, GetValue reads the value back
/// from the stream using those three numbers. HasValue reports only whether the value has been
/// moved. Call MoveToStore once, because a second call would write the cleared default value.
/// </summary>
internal sealed class DeferredValue<T0>
{
    private CompressedEventStream<T0> store;
    private int storeIndex;
    private int storeOffset;
    private int storeLength;
    private bool isStored;
    private int hashCode;
    private T0 value;

    public DeferredValue(T0 obj)
        : this(obj, null)
    {
    }

    public DeferredValue(T0 obj, System.Collections.Generic.IEqualityComparer<T0> eqComparer)
    {
        this.value = obj;
        if (eqComparer != null)
        {
            this.hashCode = eqComparer.GetHashCode(obj);
        }
        else
        {
            this.hashCode = obj.GetHashCode();
        }
    }

    public bool HasValue()
    {
        return this.isStored;
    }

    public void MoveToStore(CompressedEventStream<T0> targetStore)
    {
        this.store = targetStore;
        this.storeIndex = targetStore.Write(this.value, out this.storeOffset, out this.storeLength);
        this.isStored = true;
        this.value = default(T0);
    }

    public T0 GetValue()
    {
        if (this.isStored)
        {
            return this.ReadFromStore();
        }
        return this.value;
    }

    public int GetHash()
    {
        return this.hashCode;
    }

    private T0 ReadFromStore()
    {
        T0 result = this.store.Read(this.storeIndex, this.storeOffset, this.storeLength);
        return result;
    }
}
