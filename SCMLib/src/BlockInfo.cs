/// <summary>
/// Where one compressed block of a <see cref="CompressedBinaryStore{T}"/> batch lies in the
/// packed stream: its offset (zx) and its compressed length (zy).
/// </summary>
sealed class BlockInfo
{
    public int zx;
    public int zy;
}
