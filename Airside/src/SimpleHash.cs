using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Output is base64 of the hash bytes followed by the raw salt bytes. VerifyHash splits them by the
/// algorithm's hash size, so both calls must use the same algorithm name.
/// </summary>
public class SimpleHash
{
	/// <summary>
	/// Computes a base64-encoded hash value for the specified byte array.
	/// </summary>
	/// <param name="plainText">Plain text input in a string.</param>
	/// <param name="hashAlgorithm">The algorithm used for the hashing. Acceptable
	/// values are "MD5", "SHA1", "SHA256", "SHA384", and "SHA512" (if any other
	/// value is specified, MD5 hashing algorithm will be used).</param>
	/// <param name="saltBytes">The salt bytes. This parameter can be null, in
	/// which case a random salt value will be generated.</param>
	/// <returns>Base64-encoded hash value.</returns>
	public static string ComputeHash (string plainText,
	                                  string hashAlgorithm = "SHA512",
	                                  byte[] saltBytes = null)
	{
		if (saltBytes == null)
		{
			// Define min and max salt sizes.
			int minSaltSize = 4;
			int maxSaltSize = 8;

			// Generate a random number for the size of the salt.
			var random = new System.Random ();
			// The upper bound is exclusive, so a generated salt is 4 to 7 bytes, none of them
			// zero.
			int saltSize = random.Next (minSaltSize, maxSaltSize);

			// Allocate a byte array, which will hold the salt.
			saltBytes = new byte[saltSize];
			
			// Initialize a random number generator.
			var rng = new RNGCryptoServiceProvider ();
			
			// Fill the salt with cryptographically strong byte values.
			rng.GetNonZeroBytes (saltBytes);
		}

		// Convert plain text into a byte array.
		byte[] plainTextBytes = Encoding.UTF8.GetBytes (plainText);
		
		// Allocate array, which will hold plain text and salt.
		var plainTextWithSaltBytes = 
			new byte[plainTextBytes.Length + saltBytes.Length];
		
		// Copy plain text bytes into resulting array.
		for (int i = 0; i < plainTextBytes.Length; i++)
			plainTextWithSaltBytes[i] = plainTextBytes[i];
		
		// Append salt bytes to the resulting array.
		for (int i = 0; i < saltBytes.Length; i++)
			plainTextWithSaltBytes[plainTextBytes.Length + i] = saltBytes[i];
		
		// Names match after ToUpper, so "sha256" also selects SHA256.
		HashAlgorithm hash;
		
		// Make sure hashing algorithm name is specified.
		if (hashAlgorithm == null)
			hashAlgorithm = "";
		
		// Initialize appropriate hashing algorithm class.
		switch (hashAlgorithm.ToUpper ())
		{
		case "SHA1":
			hash = new SHA1Managed ();
			break;
			
		case "SHA256":
			hash = new SHA256Managed ();
			break;
			
		case "SHA384":
			hash = new SHA384Managed ();
			break;
			
		case "SHA512":
			hash = new SHA512Managed ();
			break;
			
		default:
			// Any name not listed, including "MD5", empty or null, uses MD5.
			hash = new MD5CryptoServiceProvider ();
			break;
		}
		
		// Compute hash value of our plain text with appended salt.
		byte[] hashBytes = hash.ComputeHash (plainTextWithSaltBytes);
		
		// Create array which will hold hash and original salt bytes.
		byte[] hashWithSaltBytes = new byte[hashBytes.Length +
		                                    saltBytes.Length];
		
		// Copy hash bytes into resulting array.
		for (int i = 0; i < hashBytes.Length; i++)
			hashWithSaltBytes[i] = hashBytes[i];
		
		// Append salt bytes to the result.
		for (int i = 0; i < saltBytes.Length; i++)
			hashWithSaltBytes[hashBytes.Length + i] = saltBytes[i];
		
		// Convert result into a base64-encoded string.
		string hashValue = Convert.ToBase64String (hashWithSaltBytes);
		
		// Return the result.
		return hashValue;
	}
	
	/// <summary>
	/// Compares a hash of the specified plain text value to a given hash value.
	/// </summary>
	/// <param name="plainText">Plain text to be verified against the specified
	/// hash. The function does not check whether this parameter is null.</param>
	/// <param name="hashAlgorithm">The algorithm used for the hashing. Acceptable
	/// values are "MD5", "SHA1", "SHA256", "SHA384", and "SHA512" (if any other
	/// value is specified, MD5 hashing algorithm will be used). This value must
	/// match the value used to generated the original hash.</param>
	/// <param name="hashValue">Base64-encoded hash value produced by ComputeHash
	/// function. This value includes the original salt appended to it.</param>
	/// <returns>If computed hash mathes the specified hash, the return value is
	/// true; otherwise, the function returns false.</returns>
	public static bool VerifyHash (string plainText,
	                               string hashValue,
	                               string hashAlgorithm = "SHA512")
	{
		// Convert base64-encoded hash value into a byte array.
		byte[] hashWithSaltBytes = Convert.FromBase64String (hashValue);
		
		// Make sure that hashing algorithm name is specified.
		if (hashAlgorithm == null)
			hashAlgorithm = "";
		
		// Size of hash is based on the specified algorithm.
		int hashSizeInBits;
		// These sizes must match the classes chosen in ComputeHash. For example, SHA512 is 64
		// bytes, so a 70-byte decoded value yields a 6-byte salt. A value of exactly the hash size
		// yields an empty salt, which ComputeHash uses as is rather than generating one.
		switch (hashAlgorithm.ToUpper ())
		{
		case "SHA1":
			hashSizeInBits = 160;
			break;
			
		case "SHA256":
			hashSizeInBits = 256;
			break;
			
		case "SHA384":
			hashSizeInBits = 384;
			break;
			
		case "SHA512":
			hashSizeInBits = 512;
			break;
			
		default:
			// Must be MD5
			hashSizeInBits = 128;
			// 128 bits matches the MD5 fallback in ComputeHash.
			break;
		}
		
		// Convert size of hash from bits to bytes.
		int hashSizeInBytes = hashSizeInBits / 8;

		// Make sure that the specified hash value is long enough.
		if (hashWithSaltBytes.Length < hashSizeInBytes)
			return false;

		// Allocate array to hold original salt bytes retrieved from hash.
		byte[] saltBytes = new byte[hashWithSaltBytes.Length -
		                            hashSizeInBytes];
		
		// Copy salt from the end of the hash to the new array.
		for (int i = 0; i < saltBytes.Length; i++)
			saltBytes[i] = hashWithSaltBytes[hashSizeInBytes + i];
		
		// Compute a new hash string.
		string expectedHashString = 
			ComputeHash(plainText, hashAlgorithm, saltBytes);
		
		// If the computed hash matches the specified hash,
		// the plain text value must be correct.
		return (hashValue == expectedHashString);
	}
}
