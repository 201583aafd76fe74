namespace PortablePersonality.Protocol
{
    /// <summary>
    /// How a client's session is profiled.
    /// </summary>
    public enum PpProfilingMode
    {
        Anonymous,
        Personal
    }

    /// <summary>
    /// How the items of a list are sorted and merged.
    /// </summary>
    public enum PpMergeMode
    {
        IntegerAscending,
        IntegerDescending,
        FloatingPointAscending,
        FloatingPointDescending,
        AlphabeticalAscending,
        AlphabeticalDescending,
        BooleanAscending,
        BooleanDescending,
        Boolean
    }
}
