using System;
using System.IO;
using System.Threading;
using quavaRen;

namespace zalmeTro.Core
{
	/// <summary>
	/// Copies one stream to another
	/// </summary>
	public class AsyncCopy
	{
		public event ProgressDelegate Progress;
		public event DoneDelegate Done;

		/// <summary>
		/// A delegate to allow us to update our progress
		/// </summary>
		public delegate void ProgressDelegate(int progress);
	
		/// <summary>
		/// A delegate to notify us that we are done
		/// </summary>
		public delegate void DoneDelegate();

		private string	_fromName;
		private string	_toName;
		private bool	_overwrite;
		private Stream	_fromStream;
		private Stream _toStream;
		private bool _forceEnd = false;

		public AsyncCopy(string from, string to) : this(from, to, false)
		{
			
		}

		private bool _disposeStreams = true;
		public AsyncCopy(string from, string to, bool overwrite)
		{
			_fromName = from;
			_toName = to;
			_overwrite = overwrite;
		}

		public AsyncCopy()
		{
			
		}

		/// <summary>
		/// Initializes a new instance of the AsyncCopy class setting streams,
		/// Allows copying of streams to/from non standard stream types.
		/// 
		/// </summary>
		/// <param name="from">A stream that we are copying from</param>
		/// <param name="to">A stream that we are copying to</param>
		/// <param name="disposeStreams">Set wether streams are to be closed
		/// after a copy</param>
		public AsyncCopy(Stream from, Stream to, bool disposeStreams)
		{
			_disposeStreams = disposeStreams;
			_fromStream = from;
			_toStream = to;
		}

		/// <summary>
		/// Create source and destination streams
		/// </summary>
		private void CreateStreams()
		{
			// Streams given to the constructor are used as they are; files are opened only when
			// either stream is missing.
			if(_fromStream == null || _toStream == null)
			{
				
				_fromStream = File.OpenRead(_fromName);
				
				try
				{
					if(File.Exists(_toName))
					{
						if(_overwrite)
						{
							File.Delete(_toName);
						}
						else
						{
							// The source is already open here; it is closed again below, and no
							// copy takes place.
							throw new ApplicationException(_toName 
								+ " may not be overwritten.");
						}
					}

					_toStream = File.Create(_toName);
				}
				catch
				{
					_fromStream.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Perform the copy operation
		/// </summary>
		/// <param name="from">The file to copy from</param>
		/// <param name="to">The file to copy to</param>
		/// <param name="overwrite">True to allow overwrites, 
		/// False to prevent it</param>
		/// <param name="block">Boolean to prevent copy thread
		/// from returning until done copying</param>
		public void Copy(string from, string to, bool overwrite, bool block)
		{
			_fromStream = null;
			_toStream = null;
			_fromName = from;
			_toName = to;
			_overwrite = overwrite;
			Copy(block);
		}

		/// <summary>
		/// Perform the copy on the thread
		/// </summary>
		/// <param name="block">Boolean to prevent copy thread
		/// from returning until done copying</param>
		public void Copy(bool block)
		{
			// a stop request ends only the copy that it was made for
			_forceEnd = false;
			// first create the streams
			CreateStreams();
			
			if(block)
			{
				DoCopy();
				return;
			}

			// No caller is there to catch a failure on this thread, so it is logged, and Done does
			// not fire.
			ThreadStart ts = delegate { try { DoCopy(); } catch (Exception ex) { Log.Msg(ex.ToString()); } };
			Thread t = new Thread(ts);
			// When not blocking, Progress and Done are raised on this new thread rather than on
			// the caller's.
			t.Start();
		}

		private void DoCopy()
		{
			// set up our buffer.  This buffer will be
			// the max we will copy at any one time.
			// if our file is smaller than this size, we
			// will copy the file using just this buffer.
			int bufsize = 262144 /* 256k */;
			byte[] buffer = new byte[bufsize];

			// read the buffer from the source stream into
			// our buffer, and then write our buffer to the
			// destination file
			int bytesRead = 1;
			long trans_size = 0;
			try
			{
				// A stream that cannot seek has no Length; its copy then counts as done after each
				// chunk.
				long totalsize = _fromStream.CanSeek ? _fromStream.Length : 0;
				while(bytesRead > 0)
				{
					// Read returns 0 only at end of stream, which ends the loop; a shorter read still
					// writes just bytesRead bytes.
					bytesRead = _fromStream.Read(buffer, 0, bufsize);
					trans_size += bytesRead;
					_toStream.Write(buffer, 0, bytesRead);

					if(Progress != null)
					{
						if(totalsize == 0)	// avoid divide by zero
							Progress(100);
						else
							Progress((int)((trans_size * 100) / totalsize));
					}
					// Checked after each chunk, so a stop request still lets the current 256 KB chunk
					// be written, and the streams are still disposed and Done still fires.
					if(_forceEnd)
						break;
				}
			}
			finally
			{
				// make sure we are done and all bytes are flushed to the
				// destination file
				if(_disposeStreams)
				{
					_fromStream.Dispose();
					_toStream.Dispose();
				}
			}

			// notify the user if necessary
			if(Done != null)
			{
				Done();
			}

		}

		public void ForceEnd()
		{
			_forceEnd = true;
		}
	}
}
