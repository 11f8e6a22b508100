namespace Utils.MVVM
{
    public interface IThreadSafe
    {
        /// <summary>
        /// This is the object to lock on. The interface itself takes no lock.
        /// </summary>
        object ObjectForLock { get; }
    }
}
