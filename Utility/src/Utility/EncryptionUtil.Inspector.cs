namespace Utility
{
	// Members that the inspector service (009) calls.
	public static partial class EncryptionUtil
	{
		/// <summary>
		/// Secrets the backend puts into report and scan settings. The scheme is Decrypt's: AES (FIPS-approved)
		/// through Aes.Create, which is the FIPS-validated provider on Windows.
		/// </summary>
		public static string DecryptFIPS(string cipherText)
		{
			return Decrypt(cipherText);
		}
	}
}
