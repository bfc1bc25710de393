namespace SelmeZa
{
    /// <summary>
    /// Short messages shown over the screen (a toast on Android); each platform registers its own
    /// implementation with DependencyService.
    /// </summary>
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
