namespace Hashing
{
	/// <summary>
	/// One file of a download that FileDownloaderBase.Start(List&lt;DownloadItem&gt;) is handed.
	/// </summary>
	public class DownloadItem
	{
	}
}
