namespace Common.WinInterop.Synchronization
{
    /// <summary>
    /// The framework's reader-writer lock without recursion, under the name the programs use.
    /// </summary>
    public class ReaderWriterLockSlim : System.Threading.ReaderWriterLockSlim
    {
    }
}
