/*
 * Identifies a chunk by one or two strings, compared by value so that equal keys built by
 * different points match, for example as dictionary keys.
 */
using System;
using System.Web;

namespace WcfDataService.Code.Reduction
{
	public class ChunkKey
	{
		private string _key1;

		public string Key1
		{
			get 
			{ 
				return _key1;
			}
		}

		private string _key2;

		public string Key2
		{
			get 
			{ 
				return _key2;
			}
		}

		/// <summary>
		/// Returns a fresh instance each time, which equals any other key built from an empty
		/// string alone.
		/// </summary>
		public static ChunkKey Empty
		{
			get
			{
				return new ChunkKey(String.Empty);
			}
		}

		public ChunkKey(string key)
		{
			_key1 = key;
            _key2 = String.Empty;
		}

		public ChunkKey(string key1, string key2)
		{
			_key1 = key1;
			_key2 = key2;
		}

		public override bool Equals(object obj)
		{
			ChunkKey other = obj as ChunkKey;
			if (other == null)
			{
				return false;
			}
			return _key1 == other._key1 && _key2 == other._key2;
		}

		public override int GetHashCode()
		{
			return _key1.GetHashCode() ^ _key2.GetHashCode();
		}
	}
}
