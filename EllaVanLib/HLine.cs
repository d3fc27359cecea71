namespace EllaVanLib
{
    /// <summary>
    /// The separator line of the products' windows (the line base the separators share).
    /// </summary>
    public class rcb : Controls.HorizLine
    {
    }

    /// <summary>
    /// A horizontal separator line.
    /// </summary>
    public class HLine : rcb
    {
    }
}
