namespace vStock
{
    /// <summary>The platform's language: sets the app's culture and names it.</summary>
    public interface ILocale
    {
        void SetLocale();
        string GetCurrent();
    }
}
