using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
	/// <summary>
	/// Secrets kept in settings: AES-256-CBC under a key derived from the application's own passphrase
	/// (PBKDF2), stored as Base64 of a random 16-byte IV followed by the cipher text.
	/// </summary>
	public static partial class EncryptionUtil
	{
		private const string passphrase = "Security.Utility.EncryptionUtil";
		private static readonly byte[] salt = Encoding.ASCII.GetBytes("Utility-Salt-2024");
		private const int iterations = 10000;

		public static string Encrypt(string plainText)
		{
			using (Aes aes = CreateAes())
			{
				aes.GenerateIV();
				using (MemoryStream ms = new MemoryStream())
				{
					ms.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] data = Encoding.UTF8.GetBytes(plainText);
						cs.Write(data, 0, data.Length);
					}
					return Convert.ToBase64String(ms.ToArray());
				}
			}
		}

		/// <summary>Throws FormatException or CryptographicException when the text is not one Encrypt produced.</summary>
		public static string Decrypt(string cipherText)
		{
			byte[] data = Convert.FromBase64String(cipherText);
			using (Aes aes = CreateAes())
			{
				byte[] iv = new byte[16];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
			}
		}

		private static Aes CreateAes()
		{
			Aes aes = Aes.Create();
			using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(passphrase, salt, iterations))
				aes.Key = kdf.GetBytes(32);
			return aes;
		}
	}
}
