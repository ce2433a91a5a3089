/*
 * Two-part string key that gives value equality for chunks, so points with equal parts land in the
 * same chunk.
 */
namespace WcfDataService.Code.Reduction
{
    public class ChunkKey
    {
        #region Attributes

        private string _key1;
        private string _key2;

        #endregion

        #region Public API

        public string Key1
        {
            get
            {
                return _key1;
            }
        }

        public string Key2
        {
            get
            {
                return _key2;
            }
        }

        /// <summary>
        /// A new instance on each read, equal by value to every other Empty.
        /// </summary>
        public static ChunkKey Empty
        {
            get
            {
                return new ChunkKey("");
            }
        }

        /// <summary>
        /// Key2 becomes the empty string, so ChunkKey("a") equals ChunkKey("a", "").
        /// </summary>
        public ChunkKey(string key)
        {
            _key1 = key;
            _key2 = "";
        }

        public ChunkKey(string key1, string key2)
        {
            _key1 = key1;
            _key2 = key2;
        }

        public override bool Equals(object obj)
        {
            ChunkKey key = obj as ChunkKey;
            if (key == null)
            {
                return false;
            }
            return _key1 == key._key1 && _key2 == key._key2;
        }
        public override int GetHashCode()
        {
            // Consistent with Equals. Both parts must be non-null here.
            return _key1.GetHashCode() ^ _key2.GetHashCode();
        } 

        #endregion


    }
}
