/*
 * Encodes strings as ASCII bytes through one shared Instance, and encodes null like the empty
 * string.
 */
using System.Text;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Optimizations.Transformations
{
    internal sealed class StringToAsciiStringTransformation : ValueTransformation<string, byte[]>
    {
        static StringToAsciiStringTransformation()
        {
            Instance = new StringToAsciiStringTransformation();
        }

        public static StringToAsciiStringTransformation Instance
        {
            get;
            private set;
        }

        protected override byte[] GetCore(string value)
        {
            // Encoding.ASCII replaces characters outside ASCII with '?', so GetBack cannot restore
            // them; "é" comes back as "?".
            return Encoding.ASCII.GetBytes(value ?? string.Empty);
        }

        protected override string GetBackCore(byte[] key)
        {
            return Encoding.ASCII.GetString(key);
        }

        protected override bool TryGetIndexCore(string value, out byte[] index)
        {
            index = GetCore(value);
            // Every string can be encoded, so this lookup always succeeds.
            return true;
        }
    }
}
