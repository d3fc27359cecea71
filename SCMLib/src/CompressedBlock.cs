/// <summary>
/// Descriptor of one compressed block of a CompressedEventStream: where the block starts in
/// the compressed stream and its length there, and the part of the raw stream used as its
/// preset dictionary.
/// </summary>
sealed class CompressedBlock
{
    public int DictionaryOffset;
    public int DictionaryLength;
    public int CompressedOffset;
    public int CompressedLength;
}
