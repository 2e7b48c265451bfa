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
		public event FileDownloaderBase.StatusHandler Status;
		public event FileDownloaderBase.ProgressHandler Progress;
		public event FileDownloaderBase.CompletedHandler Completed;
		public event FileDownloaderBase.CancelledHandler Cancelled;
		public event FileDownloaderBase.ErrorHandler Error;
		public abstract bool CanHandle(string sourcePath);
		public abstract void Start();
		public abstract void Start(List<DownloadItem> items);
		public abstract void Download(string source, string destination);
		protected string SanitizeFileName(string fileName)
		{
			if (!string.IsNullOrEmpty(fileName))
			{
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
							result = false;
							return result;
						}
					}
					result = true;
				}
			}
			return result;
		}
		public void Cancel()
		{
			this.cancelRequested = true;
		}
		protected void OnProgress(int currentFile, int totalFiles)
		{
			bool flag = this.Progress != null;
			if (flag)
			{
				this.Progress(currentFile, totalFiles);
			}
		}
		protected void OnCancelled()
		{
			bool flag = this.Cancelled != null;
			if (flag)
			{
				this.Cancelled();
			}
		}
		protected void OnCompleted()
		{
			bool flag = this.Completed != null;
			if (flag)
			{
				this.Completed();
			}
		}
		protected void OnStatus(string message)
		{
			bool flag = this.Status != null;
			if (flag)
			{
				this.Status(message);
			}
		}
		protected void OnError(string message)
		{
			bool flag = this.Error != null;
			if (flag)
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
		protected Dictionary<string, object> options;
	}
}
