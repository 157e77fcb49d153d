using UnityEngine;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

public static class gEncrypt
{
	// PlayerPrefs key the store key is kept under
	const string keyName = "sys_acc";
	
	// Store key (Base64), made once on the first read and kept
	public static string ACCAH
	{
		get
		{
			if(!PlayerPrefs.HasKey(keyName))
			{
				byte[] key = new byte[32];
				using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(key);
				}
				PlayerPrefs.SetString(keyName, Convert.ToBase64String(key));
			}
			return PlayerPrefs.GetString(keyName);
		}
	}
	
	// Stored text back to cipher bytes
	public static byte[] FromDB(string stored)
	{
		return Convert.FromBase64String(stored);
	}
	
	// Cipher bytes (IV first 16 bytes, then AES-CBC data) back to the stored int
	public static int DecryptINT(byte[] data)
	{
		byte[] iv = new byte[16];
		Array.Copy(data, iv, 16);
		using(Aes aes = Aes.Create())
		{
			using(ICryptoTransform decryptor = aes.CreateDecryptor(Convert.FromBase64String(ACCAH), iv))
			{
				byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
				return int.Parse(Encoding.UTF8.GetString(plain), CultureInfo.InvariantCulture);
			}
		}
	}
}
