namespace Project.Common
{
    /// <summary>The display language of MultilingualString.</summary>
    public enum LanguageType
    {
        Japanese,
        English,
    }
}
