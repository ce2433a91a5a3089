/*
 * Encrypts and decrypts strings with AES as Base64 text, and builds lowercase hex hashes of text
 * for two user types. Keys come from a Base64 key file when a path is given, otherwise from the
 * built-in key, with a fixed IV in both cases. Decrypt returns input that does not look like
 * ciphertext unchanged. Otherwise it tries the file key, then the built-in key, and finally
 * returns the input itself. CryptHash hashes with user type 1 and a fixed user id.
 */
using System.IO;
using System.Security.Cryptography;

namespace PADService
{
	public class CryptoManager
	{
		private static readonly byte[] _key = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		private static readonly byte[] _iv = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		public static string CryptHash(string source) {
			return GetHash(source, "-Administrator", 1);
		}

		/// <summary>
		/// Null or empty input returns an empty string without encrypting. A key file must hold the
		/// key as Base64 text, and reading or decoding it can throw.
		/// </summary>
		public static string Crypt(string source, string keyFile) {
			if (string.IsNullOrEmpty(source))
				return string.Empty;

			// get the key
			byte[] key = string.IsNullOrEmpty(keyFile) ? _key : System.Convert.FromBase64String(File.ReadAllText(keyFile));
			
			using (var tripleDes = new AesCryptoServiceProvider()) {
				// create the encryptor
				var encryptor = tripleDes.CreateEncryptor(key, _iv);

				//create the memory stream
				using (var memoryStream = new MemoryStream()) {
					// create the crypto stream
					using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
						//write all data to the crypto stream and flush it
						using (var writer = new StreamWriter(cryptoStream)) 
							writer.Write(source);

						// The writer's using block has ended by this point, closing the crypto
						// stream and writing the final padded block; MemoryStream.ToArray still
						// works after the stream is closed.
						return System.Convert.ToBase64String(memoryStream.ToArray()); //return the encrypted bytes from the memory stream 
					}
				}
			}
		}

		public static string Decrypt(string source, string keyFile) {
			if (string.IsNullOrEmpty(source))
				return string.Empty;
			// Text whose length is not a multiple of four, that contains a space or semicolon, or
			// that equals one fixed literal is treated as plain text and returned as is.
			if (source.Length%4 != 0 || source.Contains(" ") || source.Contains(";") || source == "password") // Plain text
				return source;

			// get the key
			byte[] fileKey = string.IsNullOrEmpty(keyFile) ? _key : System.Convert.FromBase64String(File.ReadAllText(keyFile));

			System.Func<byte[], string> f = (key) => 
			{
				using (var tripleDes = new AesCryptoServiceProvider()) {
					// create the decryptor
					var decryptor = tripleDes.CreateDecryptor(key, _iv);

					//create the memory stream
					using (var memoryStream = new MemoryStream(System.Convert.FromBase64String(source))) {
						// create the crypto stream
						using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read)) {
							// let the crypto stream read and give us back a string representation
							using (var reader = new StreamReader(cryptoStream))
								return reader.ReadToEnd();
						}
					}
				}
			};

			// Any failure here, including invalid Base64 or a wrong key, moves on to the built-in
			// key and then to returning the input unchanged. Only reading the key file above can
			// throw out of this method.
			try {
				return f(fileKey);
			} catch {
				// Try key this machine had at the time of encryption
			}
			try {
				return f(_key);
			} catch {
				// Likely, plain text
			}
			return source;
		}

		public static string GetHash(string text, System.Guid userId, int userType) {
			return GetHash(text, userId.ToString(), userType);
		}

		public static string GetHash(string text, string userId, int userType) {
			// User types other than 0 and 1 leave the hash empty, so no hex digits are produced.
			byte[] hash = new byte[0];
			switch (userType)
			{
				case 0:
					// Type 0 is a plain SHA-1 of the UTF-8 text, ignoring userId.
					hash = new SHA1CryptoServiceProvider().ComputeHash(System.Text.Encoding.UTF8.GetBytes(text));
					break;
				case 1:
					byte[] summ = System.Text.Encoding.UTF8.GetBytes(text);

					if(!string.IsNullOrEmpty(userId)) {
						// Takes userId from its last hyphen onward; an id without a hyphen makes
						// Substring throw. The fixed GUID text is cut at the same index. With
						// CryptHash's "-Administrator", the hyphen is at index 0, so all 14 bytes
						// are XORed with the first 14 characters of the GUID text and appended to
						// the text bytes before SHA-512.
						byte[] userGuidBytes = System.Text.Encoding.UTF8.GetBytes(userId.Substring(userId.LastIndexOf("-", System.StringComparison.InvariantCultureIgnoreCase)));
						string superAdmin = new System.Guid("9415B2A6-AED6-4E09-A478-9FFB3273A948").ToString();
						byte[] superAdminBytes = System.Text.Encoding.UTF8.GetBytes(superAdmin.Substring(userId.LastIndexOf("-", System.StringComparison.InvariantCultureIgnoreCase)));

						System.Collections.Generic.List<byte> newSumm = new System.Collections.Generic.List<byte>();
						newSumm.AddRange(System.Text.Encoding.UTF8.GetBytes(text));
						for (int i = 0; i < userGuidBytes.Length; i++)
						{
							byte first = userGuidBytes[i];
							byte second = superAdminBytes[i];
							newSumm.Add((byte)(first ^ second));
						}
						summ = newSumm.ToArray();
					}
					else {
						throw new System.ArgumentException("User id is not specified");
					}
					hash = new SHA512CryptoServiceProvider().ComputeHash(summ);
					break;
			}
			var sb = new System.Text.StringBuilder();
			foreach (byte b in hash)
			{
				// Each byte becomes two hex digits, high nibble first: 171 gives m = 10 and n =
				// 11, which are appended as "AB" and lowered to "ab" at the end.
				int n = b%16;
				string first = n > 9 ? ((char)(65 + n - 10)).ToString() : n.ToString();
				int m = b/16;
				string second = m > 9 ? ((char)(65 + m - 10)).ToString() : m.ToString();
				sb.AppendFormat("{0}{1}", second, first);
			}
			return sb.ToString().ToLower();
		}
	}
}
