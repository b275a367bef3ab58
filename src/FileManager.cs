/*
 * Reads and writes text files in the app's persistent data folder, either as plain text or through
 * AES encryption. The encrypted pair hides the file name by Base64-encoding it behind a leading
 * dot and uses that hidden name as the password, so SaveFileEncrypt and LoadFileDecrypt must
 * receive the same plain name to meet. Each encrypted file is a random 16-byte IV followed by the
 * ciphertext, and a missing file reads back as an empty string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

public class FileManager
{
	private FileManager ()
	{}
	
	private static FileManager instance = new FileManager ();
	public static FileManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// One shared AES object; each encrypt or decrypt call overwrites its Key and IV before use.
	/// </summary>
	Encryption encryption = new Encryption();

	//ファイルに保存
	public void SaveFile(string fileName,string data)
	{
		File.WriteAllText(UnityEngine.Application.persistentDataPath +"/"+ fileName,data);
	}

	//暗号化、ファイル名を隠し、ファイルに保存
	public void SaveFileEncrypt(string fileName, string data) {
		// e.g. "Coin" becomes ".Q29pbg==", which is both the file name and the password.
		fileName = "." + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
		byte[] encData = encryption.encrypt(Encoding.UTF8.GetBytes(data),fileName);
		File.WriteAllBytes(UnityEngine.Application.persistentDataPath + "/" + fileName,encData);
	}

	//ファイルから読み込み
	public string LoadFile(string fileName)
	{
		// An empty string is returned both for a missing file and for an empty one.
		if (File.Exists (UnityEngine.Application.persistentDataPath + "/" + fileName))
		{
			return File.ReadAllText(UnityEngine.Application.persistentDataPath + "/" + fileName);
		}else
		{
			return string.Empty;
		}	
	}
	
	//復号化、ファイル名を隠し、ファイルから読み込み
	public string LoadFileDecrypt(string fileName)
	{
		fileName = "." + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
		if (File.Exists (UnityEngine.Application.persistentDataPath + "/" + fileName))
		{
			// A damaged or truncated file reads as a missing one, so callers fall back to defaults.
			try {
				byte[] encData = encryption.decrypt(File.ReadAllBytes(UnityEngine.Application.persistentDataPath + "/" + fileName),fileName);
				return Encoding.UTF8.GetString(encData);
			} catch {
				return string.Empty;
			}
		}else
		{
			return string.Empty;
		}	
	}

	//暗号化クラス
	class Encryption {
		AesManaged aes;

		public Encryption()
		{
			aes = new AesManaged();
			aes.BlockSize = 128;
			aes.KeySize = 128;
			aes.Mode = System.Security.Cryptography.CipherMode.CBC;
			aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
		}

		public byte[] encrypt (byte[] data, string password)
		{
			// The key is the first 16 bytes of the password's UTF-8 form, padded with zeros when
			// shorter, and decrypt derives it the same way; ".Q29pbg==" fills 9 bytes and is
			// followed by 7 zero bytes.
			byte[] pass = new byte[16];
			byte[] org = Encoding.UTF8.GetBytes(password);
			
			for(int i=0; i<pass.Length; i++)
			{
				if(i < org.Length)
				{
					pass[i] = org[i];
				}
				else
				{
					pass[i] = 0;	
				}
			}
			aes.Key = pass;
						
			byte[] iv = new byte[16];
			System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
			// A fresh IV per save means the same data encrypts differently each time; it is
			// written in front of the ciphertext so decrypt can recover it.
			rng.GetNonZeroBytes(iv);
			aes.IV = iv;
			
			System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
	        System.IO.MemoryStream ms = new System.IO.MemoryStream();
	        System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(
	        ms,
	        encryptor,
	        System.Security.Cryptography.CryptoStreamMode.Write);
	        cs.Write(data, 0, data.Length);
	        // Flushing adds the PKCS7 padding block before the bytes are read from the stream.
	        cs.FlushFinalBlock();
	        byte[] enc = ms.ToArray();

			
	        ms.Close();
	        cs.Close();

	        encryptor.Dispose();

	        // Output layout: 16 IV bytes, then the ciphertext.
	        return iv.Concat(enc).ToArray();
		}
		
		public byte[] decrypt (byte[] data, string password)
		{
			byte[] pass = new byte[16];
			byte[] org = Encoding.UTF8.GetBytes(password);
			
			for(int i=0; i<pass.Length; i++)
			{
				if(i < org.Length)
				{
					pass[i] = org[i];
				}
				else
				{
					pass[i] = 0;	
				}
			}
			aes.Key = pass;
			
			byte[] iv = new byte[16];
			// Input shorter than 16 bytes gives a negative array length and throws here.
			byte[] source = new byte[data.Length - 16];
			// Splits the stored layout back into the IV and the ciphertext.
			System.Array.Copy(data,0,iv,0,16);
			aes.IV = iv;
			System.Array.Copy(data,16,source,0,data.Length - 16);
						
			System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
	        System.IO.MemoryStream ms = new System.IO.MemoryStream();
	        System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(
	        ms,
	        decryptor,
	        System.Security.Cryptography.CryptoStreamMode.Write);
	        cs.Write(source, 0, source.Length);
	        // FlushFinalBlock checks and strips the padding, so a wrong key or damaged data
	        // usually throws here.
	        cs.FlushFinalBlock();
	        byte[] dec = ms.ToArray();
			
	        ms.Close();
	        cs.Close();
			
			decryptor.Dispose();
			return dec;
		}
	}
}
