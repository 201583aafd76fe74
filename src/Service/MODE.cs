namespace PortablePersonality.Service
{
    /// <summary>
    /// DEFAULT is pinned to zero, which is also the enum's default value.
    /// </summary>
    internal enum MODE { DEFAULT = 0, ACTIVE };
}
