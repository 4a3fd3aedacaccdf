namespace AtlasGenerator.Services
{
    /// <summary>
    /// The interface languages; English comes first, so a new Lang starts in English.
    /// </summary>
    public enum Language
    {
        English,
        Persian
    }
}
