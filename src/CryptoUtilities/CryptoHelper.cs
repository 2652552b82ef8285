/*
 * Wraps the .NET RSA, DES and MD5 primitives in string and byte-array helpers, converting between
 * text, bytes and Base64 at each boundary. No state is shared between calls. Each method builds
 * its own provider, loads a key from XML, a fixed key container or a string, and returns the
 * result or writes it through a ref or out parameter. Keys from ExportKeyPair feed the XML-key
 * methods: the full XML for decryption and signing, and the public XML for encryption and
 * verification. Every signature is PKCS#1 v1.5 over an MD5 digest, so it verifies only when the
 * verifier hashes exactly the same bytes. The static methods take object arguments and cast them
 * to string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptoUtilities
{

	/// <summary>
	/// RSA、DES 加解密以及 MD5 摘要与签名
	/// </summary>
	internal class CryptoHelper
	{
		#region 密钥容器的 RSA 加解密

		/// <summary>
		/// 使用本机密钥容器中的 RSA 密钥加密
		/// </summary>
		/// <param name="strEncryptString">被加密的字符串</param>
		/// <returns></returns>
		public static string RsaEncryptString(object strEncryptString)
		{
			System.Security.Cryptography.CspParameters param = new System.Security.Cryptography.CspParameters();
			// Both container methods name the same container, so a value encrypted here decrypts
			// only where the key store holds that container's key. If the container does not
			// exist, the provider creates and persists a new key under this name.
			param.KeyContainerName = "oa_erp_dowork";
			using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(param))
			{
				// Encoding.Default is used on both sides, so the round trip holds only where the
				// default encoding is the same. With false the padding is PKCS#1 v1.5, which
				// limits the input to the modulus size minus 11 bytes, e.g. 117 bytes for a
				// 1024-bit key.
				byte[] rgb = System.Text.Encoding.Default.GetBytes((string)strEncryptString);
				byte[] result = rsa.Encrypt(rgb, false);
				return Convert.ToBase64String(result);
			}
		}

		/// <summary>
		/// 使用本机密钥容器中的 RSA 密钥解密
		/// </summary>
		/// <param name="strDecryptString">加密后的字符串</param>
		/// <returns></returns>
		public static string RsaDecryptString(object strDecryptString)
		{
			System.Security.Cryptography.CspParameters param = new System.Security.Cryptography.CspParameters();
			param.KeyContainerName = "oa_erp_dowork";
			using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(param))
			{
				byte[] rgb = Convert.FromBase64String((string)strDecryptString);
				// Decrypt throws CryptographicException when the ciphertext was made with another
				// key or has the wrong length.
				byte[] result = rsa.Decrypt(rgb, false);
				return System.Text.Encoding.Default.GetString(result);
			}
		}

		#endregion

		#region RSA的签名

		/// <summary>
		/// RSA的签名（先计算原文的 MD5）
		/// </summary>
		/// <param name="privateKey">私钥</param>
		/// <param name="text">被签名的文本</param>
		/// <returns></returns>
		public static string RsaSignString(object privateKey, object text)
		{
			// The text is hashed as UTF-8, unlike ComputeMd5Bytes, which uses GB2312, so for
			// non-ASCII text the two digests differ. To check this signature, pass the UTF-8 bytes
			// and the returned string to VerifyBase64Signature.
			byte[] Data = Encoding.UTF8.GetBytes((string)text);
			byte[] hash = MD5.Create().ComputeHash(Data);
			RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
			// The XML must carry the private parameters, such as the first output of
			// ExportKeyPair; with only the public part, CreateSignature throws.
			RSA.FromXmlString((string)privateKey);
			RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(RSA);
			RSAFormatter.SetHashAlgorithm("MD5");
			// The signature is as long as the modulus, e.g. 128 bytes for a 1024-bit key, which
			// Base64 turns into 172 characters.
			byte[] RSAText = RSAFormatter.CreateSignature(hash);
			return System.Convert.ToBase64String(RSAText);
		}

		#endregion

		#region RSA的密钥产生 

		/// <summary>
		/// RSA的密钥产生
		/// RSA的密钥产生。产生的密钥是以XML格式存储的。
		/// </summary>
		/// <param name="xmlKeys">返回的密钥</param>
		/// <param name="xmlPublicKey">返回公用密钥</param>
		public static void ExportKeyPair(out string xmlKeys, out string xmlPublicKey)
		{
			try
			{
				// A provider created with no key source generates a fresh random pair. Both
				// exports read this one instance, so the public XML always matches the full XML
				// from the same call.
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				xmlKeys = rsa.ToXmlString(true);
				xmlPublicKey = rsa.ToXmlString(false);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

				#endregion 

		#region RSA的加密函数 

		/// <summary>
		/// RSA加密
		/// </summary>
		/// <param name="xmlPublicKey">公共密钥　</param>
		/// <param name="strEncryptString">被加密的字符串</param>
		/// <returns></returns>
		public static string RsaEncryptWithKey(object xmlPublicKey, object strEncryptString)
		{
			try
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsa.FromXmlString((string)xmlPublicKey);
				// UnicodeEncoding gives two bytes per char, so with a 1024-bit key at most 58
				// characters fit under the 117-byte limit. RsaDecryptWithKey decodes with the same
				// encoding.
				byte[] rgb = (new System.Text.UnicodeEncoding()).GetBytes((string)strEncryptString);
				byte[] result = rsa.Encrypt(rgb, false);
				return Convert.ToBase64String(result);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// RSA加密
		/// </summary>
		/// <param name="xmlPublicKey">公共密钥　</param>
		/// <param name="rgb">被加密的数据</param>
		/// <returns></returns>
		public string EncryptToBase64(string xmlPublicKey, byte[] rgb)
		{
			try
			{
				// Raw bytes are encrypted with no text encoding. DecryptToString reverses this but
				// decodes the result as UTF-16, so feed it bytes from UnicodeEncoding if a string
				// is expected back.
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsa.FromXmlString(xmlPublicKey);
				byte[] result = rsa.Encrypt(rgb, false);
				return Convert.ToBase64String(result);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region RSA的解密函数 

		/// <summary> RSA解密
		/// 
		/// </summary>
		/// <param name="xmlPrivateKey">私钥</param>
		/// <param name="strDecryptString">加密后的字符串</param>
		/// <returns></returns>
		public static string RsaDecryptWithKey(object xmlPrivateKey, object strDecryptString)
		{
			try
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				// This needs the private XML; with a public-only key the provider throws on
				// Decrypt.
				rsa.FromXmlString((string)xmlPrivateKey);
				byte[] rgb = Convert.FromBase64String((string)strDecryptString);
				byte[] result = rsa.Decrypt(rgb, false);
				return (new System.Text.UnicodeEncoding()).GetString(result);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary> RSA解密
		/// 
		/// </summary>
		/// <param name="xmlPrivateKey">私钥</param>
		/// <param name="rgb">加密后的数据</param>
		/// <returns></returns>
		public string DecryptToString(string xmlPrivateKey, byte[] rgb)
		{
			try
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsa.FromXmlString(xmlPrivateKey);
				byte[] result = rsa.Decrypt(rgb, false);
				return (new System.Text.UnicodeEncoding()).GetString(result);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		#endregion 

		#region MD5加密

		/// <summary>
		/// MD5加密
		/// </summary>
		/// <param name="strText">原文</param>
		/// <param name="strResultText">Hash码</param>
		public bool ComputeMd5Bytes(string strText,ref byte[] strResultText)
		{

			System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
			// The text is encoded as GB2312 before hashing, and GetEncoding throws if that code
			// page is not available. The ref parameter receives the 16-byte digest, and the return
			// value is always true, so failures show only as exceptions.
			byte[] md5FromText = Encoding.GetEncoding("GB2312").GetBytes(strText);
			strResultText = md5.ComputeHash(md5FromText);
			return true;
		}
		/// <summary>
		/// MD5加密
		/// </summary>
		/// <param name="strText">原文</param>
		/// <param name="strResultText">Hash码</param>
		public bool ComputeMd5Base64(string strText,ref string strResultText)
		{
			System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
			byte[] md5FromText = md5.ComputeHash(Encoding.GetEncoding("GB2312").GetBytes(strText));
			// Sixteen digest bytes always give 24 Base64 characters, the last two being '='.
			strResultText = System.Convert.ToBase64String(md5FromText);
			return true;
		}


		/// <summary>
		/// MD5加密
		/// </summary>
		/// <param name="strText">原文</param>
		/// <param name="strResultText">Hash码</param>
		public bool ComputeFileMd5Base64(FileStream  strText,ref string strResultText)
		{
			System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
			// ComputeHash reads from the stream's current position to its end, so a stream that
			// was already partly read hashes only the remainder.
			byte[] md5FromText = md5.ComputeHash(strText);
			strResultText  = System.Convert.ToBase64String(md5FromText);
			// The caller's stream is closed here and cannot be reused after the call.
			strText.Close();
			return true;
		}

		/// <summary>
		/// MD5加密
		/// </summary>
		/// <param name="strText">原文</param>
		/// <param name="strResultText">Hash码</param>
		public bool ComputeFileMd5Bytes(FileStream  strText,ref byte[] strResultText)
		{
			System.Security.Cryptography.HashAlgorithm md5 = System.Security.Cryptography.HashAlgorithm.Create("MD5");
			strResultText = md5.ComputeHash(strText);
			strText.Close();
			return true;
		}

		#endregion 

		#region MD5签名

		/// <summary>
		/// MD5签名
		/// </summary>
		/// <param name="xmlkey">Key</param>
		/// <param name="text">签名原文</param>
		/// <param name="SignatureData">签名后返回的MD5的HASH码</param>
		/// <returns></returns>
		public bool SignBytesWithKey(string xmlkey,byte[] text,ref byte[] SignatureData)
		{
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();

			RSA.FromXmlString(xmlkey);
			RSAPKCS1SignatureFormatter rsaFormatter=new RSAPKCS1SignatureFormatter(RSA);
			rsaFormatter.SetHashAlgorithm("MD5");
	
			// The formatter takes the 16-byte MD5 digest, not the data itself. The matching check
			// is VerifySignatureWithKey.
			SignatureData = rsaFormatter.CreateSignature(MD5.Create().ComputeHash(text));

			return true;
		}

		/// <summary>
		/// MD5签名
		/// </summary>
		/// <param name="xmlkey">Key</param>
		/// <param name="text">签名原文</param>
		/// <param name="SignatureData">签名后返回的MD5的HASH码</param>
		/// <returns></returns>
		public bool SignToBase64(string xmlkey,byte[] text,ref string SignatureData)
		{
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			RSA.FromXmlString(xmlkey);
			RSAPKCS1SignatureFormatter rsaFormatter=new RSAPKCS1SignatureFormatter(RSA);
			rsaFormatter.SetHashAlgorithm("MD5");

			// Same as SignBytesWithKey with a Base64 result; VerifyBase64Signature checks it.
			SignatureData =System.Convert.ToBase64String(rsaFormatter.CreateSignature(MD5.Create().ComputeHash(text)));

			return true;
		}

		/// <summary>
		/// MD5签名
		/// </summary>
		/// <param name="xmlkey">Key</param>
		/// <param name="text">签名原文（Base64）</param>
		/// <param name="SignatureData">签名后返回的MD5的HASH码</param>
		/// <returns></returns>
		public bool SignBase64Data(string xmlkey,string text,ref byte[] SignatureData)
		{
			// The text is Base64-decoded and the decoded bytes are signed, so pair this with
			// VerifyBase64Data. A malformed string throws FormatException before any key is
			// loaded.
			byte[] data = System.Convert.FromBase64String(text);
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			RSA.FromXmlString(xmlkey);
			RSAPKCS1SignatureFormatter rsaFormatter=new RSAPKCS1SignatureFormatter(RSA);
			rsaFormatter.SetHashAlgorithm("MD5");

			SignatureData = rsaFormatter.CreateSignature(MD5.Create().ComputeHash(data));

			return true;
		}

		/// <summary>
		/// MD5签名
		/// </summary>
		/// <param name="xmlkey">Key</param>
		/// <param name="text">签名原文（Base64）</param>
		/// <param name="SignatureData">签名后返回的MD5的HASH码</param>
		/// <returns></returns>
		public bool SignBase64ToBase64(string xmlkey,string text,ref string SignatureData)
		{
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			// Both input and output are Base64; VerifyBase64Pair checks the result.
			byte[] data = System.Convert.FromBase64String(text);
			RSA.FromXmlString(xmlkey);
			RSAPKCS1SignatureFormatter rsaFormatter=new RSAPKCS1SignatureFormatter(RSA);
			rsaFormatter.SetHashAlgorithm("MD5");
			
			SignatureData =System.Convert.ToBase64String(rsaFormatter.CreateSignature(MD5.Create().ComputeHash(data)));

			return true;
		}
		#endregion

		#region DES加解密

		///<summary>  
		///加密数据  
		///</summary>  
		///<param name="sKey">密钥</param>  
		///<param name="text">原文</param>  
		///<returns></returns>   
		public static string DesEncryptToBase64(object sKey, object text)
		{
			string sDEKey = (string)sKey;
			// The IV is a fixed literal fitted to 8 chars the same way as the key, and it is
			// identical in both DES methods. Equal text and key therefore always give equal
			// ciphertext.
			string sDEIV = "IV_PLACEHOLDER";
			// The key is fitted to 8 chars: longer keys are cut, and shorter ones leave trailing
			// '\0' chars from the new array, e.g. "abc" becomes a, b, c and five '\0'.
			char[] key = new char[8];
			if (sDEKey.Length > 8)
			{
				sDEKey = sDEKey.Remove(8);
			}
			sDEKey.CopyTo(0, key, 0, sDEKey.Length);
			char[] iv = new char[8];
			if (sDEIV.Length > 8)
			{
				sDEIV = sDEIV.Remove(8);
			}
			sDEIV.CopyTo(0, iv, 0, sDEIV.Length);
			// The null check comes after the key is processed, so a null key throws even when the
			// text is null.
			if (text == null)
			{
				return string.Empty;
			}
			SymmetricAlgorithm mCSP = new DESCryptoServiceProvider();
			// ASCII turns each non-ASCII char into '?', so keys that differ only in such chars
			// give the same DES key.
			mCSP.Key = ASCIIEncoding.ASCII.GetBytes(key);
			mCSP.IV = ASCIIEncoding.ASCII.GetBytes(iv);
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, mCSP.CreateEncryptor(), CryptoStreamMode.Write);
			// The writer encodes as UTF-8, which the StreamReader in DesDecryptFromBase64 reads by
			// default.
			StreamWriter sw = new StreamWriter(cryptoStream);
			sw.Write((string)text);
			// Disposing the writer also disposes the CryptoStream, which writes the final padded
			// block; reading the MemoryStream before this would lose that block. ToArray still
			// works on the closed stream. Padding rounds up to whole 8-byte blocks, e.g. 5 bytes
			// become 8 (12 Base64 chars), and exactly 8 bytes become 16.
			sw.Dispose();
			cryptoStream.Dispose();
			byte[] bytes = memoryStream.ToArray();
			memoryStream.Dispose();
			mCSP.Clear();
			return Convert.ToBase64String(bytes);
		}

		///<summary>  
		///解密  
		///</summary>  
		///<param name="sKey">密钥</param>  
		///<param name="pToDecrypt">密文</param>  
		///<returns></returns>  
		public static string DesDecryptFromBase64(object sKey, object pToDecrypt)
		{
			string sDEIV = "IV_PLACEHOLDER";
			String Result = string.Empty;
			try
			{
				string sDEKey = (string)sKey;
				char[] key = new char[8];
				if (sDEKey.Length > 8)
				{
					sDEKey = sDEKey.Remove(8);
				}
				sDEKey.CopyTo(0, key, 0, sDEKey.Length);
				char[] iv = new char[8];
				if (sDEIV.Length > 8)
				{
					sDEIV = sDEIV.Remove(8);
				}
				sDEIV.CopyTo(0, iv, 0, sDEIV.Length);
				// A null ciphertext returns the empty string without error.
				if (pToDecrypt != null)
				{
					SymmetricAlgorithm mCSP = new DESCryptoServiceProvider();
					mCSP.Key = ASCIIEncoding.ASCII.GetBytes(key);
					mCSP.IV = ASCIIEncoding.ASCII.GetBytes(iv);
					byte[] inputByteArray = Convert.FromBase64String((string)pToDecrypt);
					MemoryStream memoryStream = new MemoryStream(inputByteArray);
					CryptoStream cryptoStream = new CryptoStream(memoryStream, mCSP.CreateDecryptor(), CryptoStreamMode.Read);
					StreamReader sr = new StreamReader(cryptoStream);
					Result = sr.ReadToEnd();
					sr.Dispose();
					cryptoStream.Dispose();
					memoryStream.Dispose();
					mCSP.Clear();
				}
			}
			catch (Exception)
			{
				// Every failure, including a wrong key, bad Base64, a non-string argument or a
				// padding error, is replaced by this one exception. The original cause is not
				// kept.
				throw new SystemException("密钥错误,数据包解密失败.");
			}
			return Result;
		}

		#endregion

		#region RSA的验证

		/// <summary>
		/// RSA验证签名
		/// </summary>
		/// <param name="xmlPublicKey">公钥</param>
		/// <param name="data">原文byte[]型</param>
		/// <param name="signData">签名byte[]型</param>
		/// <returns></returns>
		public bool VerifySignatureWithKey(string xmlPublicKey, byte[] data, byte[] signData)
		{
			try
			{
				System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
				rsa.FromXmlString(xmlPublicKey);
				System.Security.Cryptography.RSAPKCS1SignatureDeformatter rsaFormatter = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(rsa);
				rsaFormatter.SetHashAlgorithm("MD5");
				// A mismatched signature returns false; only key or argument errors reach the
				// catch.
				if(rsaFormatter.VerifySignature(MD5.Create().ComputeHash(data), signData)==true)
					return true;
				else 
					return false;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// RSA验证
		/// </summary>
		/// <param name="xmlPublicKey">公钥</param>
		/// <param name="text">原文string型（Base64）</param>
		/// <param name="strSigndBytes">签名byte[]型</param>
		/// <returns></returns>
		public bool VerifyBase64Data(string xmlPublicKey,string text, byte[] strSigndBytes)
		{
			bool r;
			byte[] data = System.Convert.FromBase64String(text);
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			RSA.FromXmlString(xmlPublicKey);
			RSAPKCS1SignatureDeformatter RSAFormatter = new RSAPKCS1SignatureDeformatter(RSA);
			RSAFormatter.SetHashAlgorithm("MD5");

			// This checks signatures from SignBase64Data: the text is decoded from Base64 first,
			// then hashed.
			r = RSAFormatter.VerifySignature(MD5.Create().ComputeHash(data), strSigndBytes);
			return r;
		}


		/// <summary>
		/// 验证签名
		/// </summary>
		/// <param name="xmlPublicKey">公钥</param>
		/// <param name="strText">原文byte[]型</param>
		/// <param name="strSigndBytesText">签名string型</param>
		/// <returns></returns>
		public bool VerifyBase64Signature(string xmlPublicKey,byte[] strText ,string strSigndBytesText)
		{
			bool r;
			
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			RSA.FromXmlString(xmlPublicKey);
			// The signature arrives as Base64, as SignToBase64 and RsaSignString produce it; a
			// malformed string throws FormatException.
			byte[] dataSigned = System.Convert.FromBase64String(strSigndBytesText);
			RSAPKCS1SignatureDeformatter RSAFormatter = new RSAPKCS1SignatureDeformatter(RSA);
			RSAFormatter.SetHashAlgorithm("MD5");

			r = RSAFormatter.VerifySignature(MD5.Create().ComputeHash(strText), dataSigned);
			return r;
		}

		/// <summary>
		/// 验证签名
		/// </summary>
		/// <param name="xmlPublicKey">公钥</param>
		/// <param name="text">原文string型（Base64）</param>
		/// <param name="strSigndBytesText">签名string型</param>
		/// <returns></returns>
		public bool VerifyBase64Pair(string xmlPublicKey,string text ,string strSigndBytesText)
		{
			bool r;
			byte[] data = System.Convert.FromBase64String(text);
			RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
			RSA.FromXmlString(xmlPublicKey);
			RSAPKCS1SignatureDeformatter RSAFormatter = new RSAPKCS1SignatureDeformatter(RSA);
			RSAFormatter.SetHashAlgorithm("MD5");
			byte[] dataSigned = System.Convert.FromBase64String(strSigndBytesText);

			// Both text and signature are decoded from Base64, matching the output of
			// SignBase64ToBase64.
			r = RSAFormatter.VerifySignature(MD5.Create().ComputeHash(data), dataSigned);
			return r;
		}

		#endregion
	}
}
