namespace SCMLib
{
    /// <summary>
    /// Edition of the product or of an agent; Free is the same edition as FreeEdition.
    /// </summary>
    public enum EditionType
    {
        FreeEdition = 0,
        Free = FreeEdition,
        FullEdition = 1,
        BasicEdition = 2,
        ExpressEdition = 3,
        LightEdition = 4
    }
}
