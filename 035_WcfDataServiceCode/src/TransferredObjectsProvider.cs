using System;
using System.IO;
using System.ServiceModel;
using System.Timers;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using log4net;

namespace WcfDataService.Code
{
	/// <summary>
	/// Intermediate cache over object browse.
	/// </summary>
	public class TransferredObjectsProvider
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(TransferredObjectsProvider));
		private static readonly Object _instanceLockObj = new object();
		private static TransferredObjectsProvider _instance;
		
		/// <summary>
		/// Instance;
		/// </summary>
		public static TransferredObjectsProvider GetInstance()
		{
			// Double-checked lock: the inner check keeps two threads that both saw null from
			// creating two instances.
			if (_instance == null)
				lock (_instanceLockObj)
					if (_instance == null)
						_instance = new TransferredObjectsProvider();

			return _instance;

		}

		/// <summary>
		/// Private ctor
		/// </summary>
		private TransferredObjectsProvider()
		{
			// Stored streams expire after one minute.
			_storedStreams = new Cache<Stream>(new TimeSpan(0, 1, 0), _logger);
		}

		private readonly Cache<Stream> _storedStreams;
		
		
		public Guid SaveDataStream(Stream stream)
		{
			var guid = Guid.NewGuid();
			Stream tempStream = new MemoryStream();
            //client disconnects before the stream is complete and the number of bytes moved equals the content header, no exception is thrown, 
            // but the length of the returned stream is less than 4096 - hence the stream is inconsistent
			Copy(stream, tempStream);
			_storedStreams.Add(guid,tempStream );
			
			return guid;

		}
		
		public T GetStoredObject<T>(Guid id)
		{
			// Extract removes the entry, so each id can be read only once.
			var fs = _storedStreams.Extract(id);
			var obj = StreamedObjectUtils.Deserialize<T>(fs);

			try
			{
				// Dispose failures are ignored because the object is already deserialized.
				fs.Dispose();
			}
			catch 
			{

			}
			return obj;
		}
		
		
		//Copy stream without bugs
		private static void Copy (Stream fromS, Stream toS)
		{
			var buf = new byte[4096]; ; //it will copy in 4K chunks. You can change that value to copy it in more bigger chunks
			// Reads until a zero-length read marks the end of the source.
			while (fromS.CanRead)
			{
				var sz = fromS.Read(buf, 0, buf.Length);
				if (sz == 0) break;
				toS.Write(buf, 0, sz);
			}
			toS.Flush();
			// Rewinds so the cached copy is read from its start later.
			toS.Position = 0;
		}
		
	}
}
