/*
 * Serves as the base for downloaders. Subclasses decide which sources they accept and do the
 * downloading, then report through five events, which the protected On methods raise only when
 * there is a subscriber. The shared state is the file counters, the cancel flag set by Cancel, the
 * source and base paths, and an options map that stays null until a subclass assigns it.
 * SanitizeFileName turns a remote name into a relative backslash-separated path.
 */
using System;
using System.Collections.Generic;
namespace Hashing
{
	public abstract class FileDownloaderBase
	{
		public delegate void StatusHandler(string message);
		public delegate void ProgressHandler(int currentFile, int totalFiles);
		public delegate void CompletedHandler();
		public delegate void CancelledHandler();
		public delegate void ErrorHandler(string message);
		public event StatusHandler Status;
		public event ProgressHandler Progress;
		public event CompletedHandler Completed;
		public event CancelledHandler Cancelled;
		public event ErrorHandler Error;
		public abstract bool CanHandle(string sourcePath);
		public abstract void Start();
		public abstract void Start(List<DownloadItem> items);
		public abstract void Download(string source, string destination);
		protected string SanitizeFileName(string fileName)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
				// Backslashes are removed before slashes are turned into backslashes, so only '/'
				// in the input creates folders. For example, "a/..\b:c" becomes "a\..bc", and the
				// part "..bc" is kept because it is not only dots.
				fileName = fileName.Replace("\\", "");
				fileName = fileName.Replace("/", "\\");
				fileName = fileName.Replace(":", "");
				fileName = fileName.Replace("*", "");
				fileName = fileName.Replace("?", "");
				fileName = fileName.Replace("\"", "");
				fileName = fileName.Replace("<", "");
				fileName = fileName.Replace(">", "");
				fileName = fileName.Replace("|", "");
				fileName = fileName.Replace("\a", "");
				fileName = fileName.Replace("\b", "");
				fileName = fileName.Replace("\f", "");
				fileName = fileName.Replace("\n", "");
				fileName = fileName.Replace("\r", "");
				fileName = fileName.Replace("\t", "");
				fileName = fileName.Replace("\v", "");
				fileName = fileName.Replace("\0", "");
				// Folder parts that are empty or only dots are dropped, so the name stays inside the download folder.
				fileName = string.Join("\\", Array.FindAll(fileName.Split('\\'), part => part.Trim('.', ' ').Length > 0));
			}
			return fileName;
		}
		/// <summary>
		/// Returns false if either array is null or the lengths differ. Otherwise it compares byte
		/// by byte and stops at the first mismatch.
		/// </summary>
		protected bool ByteArraysEqual(byte[] first, byte[] second)
		{
			bool result;
			if (first == null || second == null)
			{
				result = false;
			}
			else
			{
				if (first.Length != second.Length)
				{
					result = false;
				}
				else
				{
					for (int i = 0; i < first.Length; i++)
					{
						if (first[i] != second[i])
						{
							return false;
						}
					}
					result = true;
				}
			}
			return result;
		}
		/// <summary>
		/// Only sets cancelRequested; nothing here stops a download or raises Cancelled.
		/// </summary>
		public void Cancel()
		{
			this.cancelRequested = true;
		}
		protected void OnProgress(int currentFile, int totalFiles)
		{
			// An event with no subscribers is null, so this check avoids a NullReferenceException.
			// The other On methods follow the same pattern.
			if (this.Progress != null)
			{
				this.Progress(currentFile, totalFiles);
			}
		}
		protected void OnCancelled()
		{
			if (this.Cancelled != null)
			{
				this.Cancelled();
			}
		}
		protected void OnCompleted()
		{
			if (this.Completed != null)
			{
				this.Completed();
			}
		}
		protected void OnStatus(string message)
		{
			if (this.Status != null)
			{
				this.Status(message);
			}
		}
		protected void OnError(string message)
		{
			if (this.Error != null)
			{
				this.Error(message);
			}
		}
		protected int currentFileIndex;
		protected int totalFileCount;
		protected bool cancelRequested;
		protected string baseUrl = "";
		protected string sourcePath = "";
		public string Name = "";
		/// <summary>
		/// Not created here, so it stays null until it is assigned.
		/// </summary>
		protected Dictionary<string, object> options;
	}
}
