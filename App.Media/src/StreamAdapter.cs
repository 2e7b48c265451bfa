/*
 * Adapts an ordinary .NET Stream to the AfcFile contract. Every operation catches exceptions from
 * the wrapped stream and reports failure as false or -1 instead of throwing. Reads and writes
 * first move to the requested position when the stream can seek and is not already there. Closing
 * marks the adapter closed and closes the stream unless _leaveOpen is set.
 */
using System;
using System.IO;

namespace App.Media
{
   public sealed class StreamAdapter : AfcFile
   {
      private Stream _stream;
      private bool _leaveOpen;

      #region Properties

      public Stream UnderlyingStream
      {
         get { return _stream; }
      }

      /// <summary>
      /// Reflects only the adapter's closed flag, not the wrapped stream's own CanRead.
      /// </summary>
      public override bool CanRead
      {
         get { return !_isClosed; }
      }

      #endregion
      #region AfcFile Members

      public override Stream GetBaseStream()
      {
         return _stream;
      }

      /// <summary>
      /// Returns -1 when the stream cannot report a position, for example a stream that throws
      /// because it does not support seeking.
      /// </summary>
      public override Int64 Position()
      {
         try
         {
            return _stream.Position;
         }
         catch
         {
            return -1;
         }
      }

      public override bool TrySeek(Int64 offset, SeekOrigin origin)
      {
         try
         {
            if (_stream.CanSeek)
            {
               _stream.Seek(offset, origin);
               return true;
            }

            return false;
         }
         catch
         {
            return false;
         }
      }

      public override bool SetLength(UInt64 sizeInBytes)
      {
         try
         {
            // The cast is unchecked by default, so a size above Int64.MaxValue turns negative.
            // SetLength then throws, and the method returns false.
            _stream.SetLength((Int64) sizeInBytes);
            return true;
         }
         catch
         {
            return false;
         }
      }

      public override Int64 Length()
      {
         try
         {
            return _stream.Length;
         }
         catch
         {
            return -1;
         }
      }

      public override bool TryRead(Int64 position, UInt32 countOfBytesToRead, out Byte[] buffer)
      {
         try
         {
            Byte[] internalBuffer = new Byte[countOfBytesToRead];

            // Seeks only when needed. A non-seekable stream reads from wherever it currently is,
            // whatever position was requested.
            if (_stream.CanSeek && (Position() != position) && !TrySeek(position, SeekOrigin.Begin))
            {
               buffer = null;
               return false;
            }

            // A single Read may return fewer bytes than asked. For example, asking for 4096 with
            // 1000 left gives a 1000-byte buffer, and at end of stream it gives an empty buffer;
            // both cases return true.
            Int32 countOfBytesRead = _stream.Read(internalBuffer, 0, internalBuffer.Length);

            buffer = new Byte[countOfBytesRead];
            Array.Copy(internalBuffer, buffer, countOfBytesRead);

            return true;
         }
         catch
         {
            buffer = null;
            return false;
         }
      }

      public override bool TryWrite(Byte[] buffer, Int64 position, UInt32 countOfBytesToWrite)
      {
         try
         {
            if (_stream.CanSeek && (Position() != position) && !TrySeek(position, SeekOrigin.Begin))
            {
               return false;
            }            

            // Writes from offset 0 of buffer. A count larger than buffer.Length, or one above
            // Int32.MaxValue that the cast makes negative, makes Write throw and the method return
            // false.
            _stream.Write(buffer, 0, (Int32) countOfBytesToWrite);
            return true;
         }
         catch
         {
            return false;
         }
      }

      public override bool TryFlush()
      {
         try
         {
            _stream.Flush();
            return true;
         }
         catch
         {
            return false;
         }
      }

      public override bool TryDispose(bool commitFlags = true)
      {
         // not applicable to ordinary .NET streams (there operation is executed on each write operation, unlike with COM IStream instances)
         return false;
      }

      public override bool IsNotSeekable()
      {
         return false;
      }

      #endregion
      #region IDisposable Members

      internal override void CloseStream()
      {
         if (!_isClosed)
         {
            try
            {
               // The flag is set before Close, so a throwing Close still leaves the adapter closed
               // and later calls do nothing.
               _isClosed = true;
               if (!_leaveOpen)
               {
                  _stream.Close();
               }
            }
            catch
            {
            }
         }
      }

      #endregion
      #region Constructors

      public StreamAdapter(Stream stream)
      {
         // _leaveOpen stays false here, so CloseStream closes the given stream.
         _stream = stream;
      }

      #endregion
   }
}
