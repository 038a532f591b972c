/*
 * Encrypts text to Base64 and back with AES. Each call builds a new algorithm object whose key and
 * IV come from a fixed passphrase and salt, so Encrypt and Decrypt agree across runs.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Leap.Timesheet.Common
{
	/// <summary>
	/// Reversible encryption of stored passwords. The same text always gives the same cipher,
	/// because stored passwords are compared in their encrypted form.
	/// </summary>
	public static class Cryptography
	{
		private static readonly byte[] _salt = Encoding.ASCII.GetBytes("Timesheet.Client.Salt");

		public static string Encrypt(string plain)
		{
			// Null and empty give empty, and Decrypt returns empty for them too, so an unset value
			// round-trips as empty.
			if (string.IsNullOrEmpty(plain))
				return string.Empty;
			using (SymmetricAlgorithm aes = CreateAlgorithm())
			{
				byte[] data = Encoding.UTF8.GetBytes(plain);
				return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		public static string Decrypt(string cipher)
		{
			if (string.IsNullOrEmpty(cipher))
				return string.Empty;
			using (SymmetricAlgorithm aes = CreateAlgorithm())
			{
				byte[] data = Convert.FromBase64String(cipher);
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		private static SymmetricAlgorithm CreateAlgorithm()
		{
			Aes aes = Aes.Create();
			using (var derive = new Rfc2898DeriveBytes("Timesheet.Client.Key", _salt, 1000))
			{
				// Key then IV are taken in turn from one derived byte stream, so their order fixes
				// both values; 32 key bytes select AES-256.
				aes.Key = derive.GetBytes(32);
				aes.IV = derive.GetBytes(16);
			}
			return aes;
		}
	}
}
