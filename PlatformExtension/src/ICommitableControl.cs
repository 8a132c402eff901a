namespace PlatformExtension
{
    /// <summary>
    /// A control whose pending changes can be committed by its host.
    /// </summary>
    public interface ICommitableControl
    {
        void CommitChanges();
    }
}
