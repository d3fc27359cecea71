/// <summary>
/// Descriptor of one compressed block of a CompressedEventStream: where the block starts in
/// the compressed stream (avv) and its length there (avw), and the part of the raw stream used
/// as its preset dictionary (offset avt, length avu).
/// </summary>
sealed class ft
{
    public int avt;
    public int avu;
    public int avv;
    public int avw;
}
