/*
 * Turns strings into reversible ciphertext and computes MD5 and SHA-256 digests of strings and
 * files. There are two encryption pairs, and their outputs cannot be swapped.
 * OldEncrypt/OldDecrypt derive a 32-byte key from a passphrase with PasswordDeriveBytes, run
 * Rijndael in CBC mode with the fixed initVector and exchange Base64 text. Encrypt/Decrypt run AES
 * in ECB mode with a fixed hex key and exchange uppercase hex text. ByteArrayToHexString and
 * HexStringToByteArray convert bytes to and from that hex form for the newer pair and for GetHash
 * and GetSHA256SumStr.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WatermarkHelper
{
    public static class CipherEncryptionHelper
    {
        /// <summary>
        /// The legacy pair uses this as its CBC initialisation vector. Its 16 characters encode to
        /// the 16 bytes that the default 128-bit Rijndael block needs, so a different length makes
        /// CreateEncryptor and CreateDecryptor throw, and a different value makes existing legacy
        /// ciphertext undecryptable.
        /// </summary>
        private const string initVector = "tu89geji340t89u2";

        // 256 bits = 32 bytes
        private const int keysize = 256;


        #region Legacy

        /// <summary>
        /// Encodes the text as UTF-8, pushes it through a CryptoStream into a MemoryStream and
        /// returns the bytes as Base64. FlushFinalBlock must run before ToArray, because the last
        /// block and its padding are written only then. The finally block disposes every resource
        /// whether or not encryption succeeds, and exceptions are rethrown unchanged.
        /// </summary>
        [Obsolete("Use Encrypt()")]
        public static string OldEncrypt(string dataToEncrypt)
        {
            string passPhrase = "0000000000000000000000000000000000000000000000000000000000000000";

            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            PasswordDeriveBytes password = null;
            RijndaelManaged symmetricKey = null;
            byte[] cipherTextBytes = null;
            try
            {
                byte[] byteVectorBytes = Encoding.UTF8.GetBytes(initVector);
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(dataToEncrypt);

                // With a null salt, PasswordDeriveBytes yields the same key bytes for the same
                // passphrase on every call, which is what lets OldDecrypt rebuild the key.
                password = new PasswordDeriveBytes(passPhrase, null);
                byte[] keyBytes = password.GetBytes(keysize / 8);

                symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, byteVectorBytes);

                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                cryptoStream.FlushFinalBlock();
                cipherTextBytes = memoryStream.ToArray();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (cryptoStream != null)
                {
                    cryptoStream.Close();
                    cryptoStream.Dispose();
                }
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
                if(password!=null)
                {
                    password.Dispose();
                }
                if(symmetricKey != null)
                {
                    symmetricKey.Dispose();
                }
            }
            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// Reverses OldEncrypt: it decodes the Base64 text, rebuilds the same key and IV, and reads
        /// the plaintext back through a decrypting CryptoStream. Malformed Base64 raises
        /// FormatException and a wrong key or damaged data raises CryptographicException, and the
        /// caller receives both.
        /// </summary>
        [Obsolete("Use Decrypt()")]
        public static string OldDecrypt(string cipherText)
        {
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            PasswordDeriveBytes password = null;
            RijndaelManaged symmetricKey = null;
            byte[] plainTextBytes = null;
            int decryptedByteCount;
            try
            {
                string passPhrase = "0000000000000000000000000000000000000000000000000000000000000000";

                byte[] byteVectorBytes = Encoding.ASCII.GetBytes(initVector);
                byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

                password = new PasswordDeriveBytes(passPhrase, null);
                byte[] keyBytes = password.GetBytes(keysize / 8);

                symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;

                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, byteVectorBytes);

                memoryStream = new MemoryStream(cipherTextBytes);
                cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // Padding only adds bytes, so the ciphertext length is an upper bound for the
                // plaintext buffer. decryptedByteCount then trims the unused tail in the final
                // GetString.
                plainTextBytes = new byte[cipherTextBytes.Length];
                decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            }
            catch
            {
                throw;
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                    memoryStream.Dispose();
                }
                if (cryptoStream != null)
                {
                    cryptoStream.Close();
                    cryptoStream.Dispose();
                }
                if (symmetricKey != null)
                {
                    symmetricKey.Dispose();
                }
                if (password != null)
                {
                    password.Dispose();
                }
            }
            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }

        /// <summary>
        /// Any failure is discarded by the empty catch, so hashString keeps its initial empty
        /// value; a null argument also ends there.
        /// </summary>
        [Obsolete("Use GetHash()")]
        public static string GetMD5(string yourString)
        {
            string hashString = string.Empty;
            try
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] bytesToHash = System.Text.Encoding.ASCII.GetBytes(yourString);
                bytesToHash = md5.ComputeHash(bytesToHash);
                hashString = System.Text.Encoding.ASCII.GetString(bytesToHash);
            }
            catch
            {
            }
            return hashString;
        }
        #endregion

        /// <summary>
        /// Streams the file through MD5 and returns the 16-byte digest. It returns null when the
        /// file cannot be opened or read, because every exception is swallowed, so callers must
        /// test for null rather than catch.
        /// </summary>
        public static byte[] GetMD5Sum(string FilePath)
        {
            byte[] hash = null;
            try
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    using (var stream = System.IO.File.OpenRead(FilePath))
                    {
                        hash = md5.ComputeHash(stream);
                    }
                }
            }
            catch
            {
            }
            return hash;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the phrase with SHA-256 and returns the 32-byte digest as 64
        /// uppercase hex characters. A null phrase returns null instead of throwing.
        /// </summary>
        public static string GetHash(String phrase)
        {
            if (phrase == null)
                return null;

            UTF8Encoding encoder = new UTF8Encoding();
            byte[] hash;
            try
            {
                using (SHA256CryptoServiceProvider sha256hasher = new SHA256CryptoServiceProvider())
                {
                    hash = sha256hasher.ComputeHash(encoder.GetBytes(phrase));
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                encoder = null;
            }

            return ByteArrayToHexString(hash);
        }

        /// <summary>
        /// Returns the raw 32-byte SHA-256 digest of the file contents. FileMode.Open throws
        /// FileNotFoundException for a missing file and the catch rethrows it, unlike GetMD5Sum,
        /// which returns null in that case.
        /// </summary>
        public static byte[] GetSHA256Sum(string FilePath)
        {
            byte[] hash = null;
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open))
                {
                    fs.Position = 0;
                    using (System.Security.Cryptography.HashAlgorithm hashAlg = new System.Security.Cryptography.SHA256CryptoServiceProvider())
                    {
                        hash = hashAlg.ComputeHash(fs);
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return hash;
        }

        /// <summary>
        /// Computes the same digest as GetSHA256Sum but returns it through ByteArrayToHexString, so
        /// every file yields a 64-character uppercase hex string; comparing it with a lowercase
        /// digest needs a case-insensitive comparison.
        /// </summary>
        public static string GetSHA256SumStr(string FilePath)
        {
            byte[] hash = null;
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open))
                {
                    fs.Position = 0;
                    using (System.Security.Cryptography.HashAlgorithm hashAlg = new System.Security.Cryptography.SHA256CryptoServiceProvider())
                    {
                        hash = hashAlg.ComputeHash(fs);
                    }
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return ByteArrayToHexString(hash);
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes in one TransformFinalBlock call and returns uppercase hex. ECB
        /// mode ignores the IV, so only the key is set, and PKCS7 pads to the 16-byte AES block: a
        /// 5-byte input gives 16 cipher bytes and 32 hex characters, while a 16-byte input gains a
        /// full padding block and gives 32 bytes and 64 characters. Null input returns null. If
        /// encryption throws, the empty catch leaves encoded null, so the method also returns null.
        /// </summary>
        public static string Encrypt(string dataToEncrypt)
        {
            if (dataToEncrypt == null)
                return null;

            // The 64 hex characters become a 32-byte key, which selects AES-256. Decrypt parses
            // the same literal, and the two must stay identical or earlier ciphertext can no
            // longer be read.
            byte[] key = HexStringToByteArray("0000000000000000000000000000000000000000000000000000000000000000");
            byte[] plainText = System.Text.Encoding.UTF8.GetBytes(dataToEncrypt);
            byte[] encoded = null;
            ICryptoTransform transform = null;
            try
            {
                using (AesCryptoServiceProvider cryptic = new AesCryptoServiceProvider()
                {
                    Key = key,
                    Mode = System.Security.Cryptography.CipherMode.ECB,
                    Padding = System.Security.Cryptography.PaddingMode.PKCS7,
                })
                {
                    transform = cryptic.CreateEncryptor();
                    encoded = transform.TransformFinalBlock(plainText, 0, plainText.Length);
                    cryptic.Clear();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                key = null;
                plainText = null;
                if (transform != null)
                    transform.Dispose();
            }
            return ByteArrayToHexString(encoded);
        }

        /// <summary>
        /// Inverse of Encrypt: it parses the hex back to bytes, decrypts with the same key and
        /// mode, strips the PKCS7 padding and decodes UTF-8. Null returns null. Odd-length or
        /// non-hex input throws from HexStringToByteArray before the try. Data that is truncated or
        /// from another key throws CryptographicException, which is rethrown. Input must come from
        /// Encrypt, not OldEncrypt.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (cipherText == null)
                return cipherText;
            byte[] key = HexStringToByteArray("0000000000000000000000000000000000000000000000000000000000000000");
            byte[] encoded = HexStringToByteArray(cipherText);
            ICryptoTransform transform = null;
            byte[] decoded;
            try
            {
                using (AesCryptoServiceProvider cryptic = new AesCryptoServiceProvider()
                {
                    Key = key,
                    Mode = System.Security.Cryptography.CipherMode.ECB,
                    Padding = System.Security.Cryptography.PaddingMode.PKCS7,
                })
                {
                    transform = cryptic.CreateDecryptor();
                    decoded = transform.TransformFinalBlock(encoded, 0, encoded.Length);
                    cryptic.Clear();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                key = null;
                encoded = null;
                if (transform != null)
                    transform.Dispose();

            }
            return System.Text.Encoding.UTF8.GetString(decoded);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits in array order, so {0x0A, 0xFF} becomes
        /// "0AFF" and an empty array becomes an empty string. Null passes through as null, which is
        /// how a failed Encrypt surfaces to its caller.
        /// </summary>
        static string ByteArrayToHexString(byte[] inputArray)
        {
            if (inputArray == null)
                return null;
            StringBuilder result = new StringBuilder("");
            for (int i = 0; i < inputArray.Length; i++)
            {
                result.Append(inputArray[i].ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>
        /// Parses the string two characters at a time in base 16, so "0AFF" gives {10, 255}.
        /// Convert.ToByte accepts either letter case. Null gives null and an empty string gives an
        /// empty array. An odd length is rejected before the loop because the last byte would have
        /// only one digit. A non-hex pair is reported with the parse error kept as the inner
        /// exception.
        /// </summary>
        static byte[] HexStringToByteArray(String inputString)
        {
            if (inputString == null)
                return null;
            if (inputString.Length == 0)
                return new byte[0];
            if ((inputString.Length % 2) != 0)
                throw new Exception("Hex strings have an even number of characters and you have got an odd number of characters!");
            int numberOfChars = inputString.Length / 2;
            Byte[] hexAsBytes = new Byte[numberOfChars];
            for (int counter = 0; counter < numberOfChars; counter++)
            {
                String byteValue = inputString.Substring(counter * 2, 2);
                try
                {
                    hexAsBytes[counter] = Convert.ToByte(byteValue, 16);
                }
                catch (Exception e)
                {
                    throw new Exception("Part of your \"hex\" string contains a non-hex value.", e);
                }
            }
            return hexAsBytes;
        }
    }// end of class CipherEncryptionHelper

}// end of namespace WatermarkHelper
