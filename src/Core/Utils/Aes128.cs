using System;
using System.Security.Cryptography;
using System.Text;

namespace Core.Utils
{
	/// <summary>
	/// AES-128 CBC with PKCS7 padding; plain text is UTF-8, cipher text is base64.
	/// The key and IV strings become 16 bytes: their UTF-8 bytes, cut at 16 or padded with zeros.
	/// The 2-argument forms use the key as the IV.
	/// </summary>
	public class Aes128 : Singleton<Aes128>
	{
		public string EncryptText(string plain, string key)
		{
			return EncryptText(plain, key, key);
		}

		public string EncryptText(string plain, string key, string iv)
		{
			byte[] data = Encoding.UTF8.GetBytes(plain);
			using (Aes aes = Create(key, iv))
			using (ICryptoTransform enc = aes.CreateEncryptor())
				return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
		}

		public string DecryptText(string cipher, string key)
		{
			return DecryptText(cipher, key, key);
		}

		public string DecryptText(string cipher, string key, string iv)
		{
			byte[] data = Convert.FromBase64String(cipher.Trim());
			using (Aes aes = Create(key, iv))
			using (ICryptoTransform dec = aes.CreateDecryptor())
				return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
		}

		private static Aes Create(string key, string iv)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = ToBytes16(key);
			aes.IV = ToBytes16(iv);
			return aes;
		}

		private static byte[] ToBytes16(string text)
		{
			byte[] bytes = new byte[16];
			if (text != null)
			{
				byte[] src = Encoding.UTF8.GetBytes(text);
				Array.Copy(src, bytes, Math.Min(src.Length, bytes.Length));
			}
			return bytes;
		}
	}
}
