/*
 * Provides AES-128 in CBC mode over strings and byte arrays, a file wrapper that can pass its data
 * through an AES instance, and BinaryFormatter helpers. A caller sets an IV and key on AES. To
 * write, it fills SecureFile with SetText, SetByte or SetJson and calls Save. To read, it calls
 * Load and then GetText or GetJson on the decrypted bytes. Every AES method builds its own
 * provider from the stored settings, so one instance serves many calls until Dispose.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

using LitJson;

using UnityEngine;

namespace Encryption
{
    /// <summary>
    /// Each method configures a new AesCryptoServiceProvider with a 128-bit block and key, CBC mode
    /// and defaultPaddingMode. The IV and key are the UTF-8 bytes of the stored strings or of the
    /// arguments. Those strings must encode to exactly 16 bytes, for example 16 ASCII characters,
    /// or assigning IV or Key throws.
    /// </summary>
    public class AES : IDisposable
    {
        public const int MaxByteSize = 16;
        public const int DefaultKeySize16 = 128;
        private string AesIV;
        private string AesKey;
        /// <summary>
        /// デフォルト16バイトフォーマット
        /// </summary>
        public PaddingMode defaultPaddingMode = PaddingMode.PKCS7;
        /// <summary>
        /// Used for both BlockSize and KeySize; 128 bits is 16 bytes.
        /// </summary>
        private int KeySize = DefaultKeySize16;

        public AES()
        {
        }
        /// <summary>
        /// Only stores the strings; nothing is checked until a method builds the provider.
        /// </summary>
        public void SetAesKey(string in_aesIV, string in_aesKey)
        {
            AesIV = in_aesIV;
            AesKey = in_aesKey;
        }
        public byte[] EncryptToByte(string in_text)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            // Text becomes UTF-16 little-endian bytes (Encoding.Unicode), so it has to be read
            // back as UTF-16, as DecryptToString does. "ab" gives 4 bytes, which PKCS7 pads to one
            // 16-byte block.
            var source = Encoding.Unicode.GetBytes(in_text);
            byte[] dst;
            using (var encryptor = aes.CreateEncryptor())
            {
                dst = encryptor.TransformFinalBlock(source, 0, source.Length);
            }

            return dst;
        }
        /// <summary>
        /// With PKCS7 the output is the input rounded up to the next multiple of 16, and a full
        /// block is added when the input is already aligned: 10 bytes give 16, and 16 bytes give
        /// 32.
        /// </summary>
        public byte[] EncryptToByte(byte[] in_byte)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            byte[] dst;
            using (var encryptor = aes.CreateEncryptor())
            {
                dst = encryptor.TransformFinalBlock(in_byte, 0, in_byte.Length);
            }

            return dst;
        }
        public string Encrypt(string in_text)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Encoding.Unicode.GetBytes(in_text);
            byte[] dst;
            string dst_str;
            using (var encryptor = aes.CreateEncryptor())
            {
                dst = encryptor.TransformFinalBlock(source, 0, source.Length);
                // Base64 turns the ciphertext into text; 16 bytes become 24 characters.
                dst_str = Convert.ToBase64String(dst);
            }

            return dst_str;
        }
        public string Encrypt(byte[] in_byte)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            byte[] dst;
            string dst_str;
            using (var encryptor = aes.CreateEncryptor())
            {
                dst = encryptor.TransformFinalBlock(in_byte, 0, in_byte.Length);
                dst_str = Convert.ToBase64String(dst);
            }

            return dst_str;
        }
        /// <summary>
        /// Reverses Encrypt(string): Base64 decode, decrypt, then read as UTF-16. Decryption errors
        /// are not caught here and reach the caller.
        /// </summary>
        public string DecryptToString(string in_text)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Convert.FromBase64String(in_text);
            byte[] dst;
            string dst_str;
            using (var decryptor = aes.CreateDecryptor())
            {
                dst = decryptor.TransformFinalBlock(source, 0, source.Length);
                dst_str = Encoding.Unicode.GetString(dst);
            }

            return dst_str;
        }
        /// <summary>
        /// Unlike DecryptToString, a CryptographicException is logged and turned into a null
        /// result. Input that is not valid Base64 still throws from Convert.FromBase64String.
        /// </summary>
        public byte[] Decrypt(string in_text)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Convert.FromBase64String(in_text);
            byte[] dst;
            using (var decryptor = aes.CreateDecryptor())
            {
                try
                {
                    dst = decryptor.TransformFinalBlock(source, 0, source.Length);
                }
                catch (CryptographicException e)
                {
                    Debug.LogException(e);
                    dst = null;
                }
            }

            return dst;
        }
        /// <summary>
        /// SecureFile relies on this overload; a null result is how its callers learn that
        /// decryption failed.
        /// </summary>
        public byte[] Decrypt(byte[] in_byte)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            byte[] dst;
            using (var decryptor = aes.CreateDecryptor())
            {
                try
                {
                    dst = decryptor.TransformFinalBlock(in_byte, 0, in_byte.Length);
                }
                catch (CryptographicException e)
                {
                    Debug.LogException(e);
                    dst = null;
                }
            }

            return dst;
        }
        /// <summary>
        /// The overloads that take an IV and key use them in place of the stored pair and catch no
        /// exceptions.
        /// </summary>
        public string Encrypt(string in_text, string in_aesIV, string in_aesKey)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(in_aesIV);
            aes.Key = Encoding.UTF8.GetBytes(in_aesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Encoding.Unicode.GetBytes(in_text);
            byte[] dst;
            string dst_str;
            using (var encryptor = aes.CreateEncryptor())
            {
                dst = encryptor.TransformFinalBlock(source, 0, source.Length);
                dst_str = Convert.ToBase64String(dst);
            }

            return dst_str;
        }
        public string DecryptToString(string in_text, string in_aesIV, string in_aesKey)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(in_aesIV);
            aes.Key = Encoding.UTF8.GetBytes(in_aesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Convert.FromBase64String(in_text);
            byte[] dst;
            string dst_str;
            using (var decryptor = aes.CreateDecryptor())
            {
                dst = decryptor.TransformFinalBlock(source, 0, source.Length);
                dst_str = Encoding.Unicode.GetString(dst);
            }

            return dst_str;
        }
        public byte[] Decrypt(string in_text, string in_aesIV, string in_aesKey)
        {
            var aes = new AesCryptoServiceProvider();
            aes.BlockSize = KeySize;
            aes.KeySize = KeySize;
            aes.IV = Encoding.UTF8.GetBytes(in_aesIV);
            aes.Key = Encoding.UTF8.GetBytes(in_aesKey);
            aes.Mode = CipherMode.CBC;
            aes.Padding = defaultPaddingMode;

            var source = Convert.FromBase64String(in_text);
            byte[] dst;
            using (var decryptor = aes.CreateDecryptor())
            {
                dst = decryptor.TransformFinalBlock(source, 0, source.Length);
            }

            return dst;
        }
        /// <summary>
        /// Clears the stored strings and sets KeySize to -1. A later call would assign -1 as the
        /// block size, which the provider rejects.
        /// </summary>
        public void Dispose()
        {
            this.AesIV = null;
            this.AesKey = null;
            this.KeySize = -1;
        }
    }
    /// <summary>
    /// save_data is filled by SetText, SetByte or SetJson and written by Save. load_data is filled
    /// by Load and read by GetText or GetJson. The two buffers are separate, so loading does not
    /// change what Save would write.
    /// </summary>
    public class SecureFile : IDisposable
    {
        private string file_path;
        private byte[] save_data;
        private byte[] load_data;

        public SecureFile()
        {
        }
        /// <summary>
        /// Defaults to UTF-16 (Encoding.Unicode), matching GetText and the JSON methods.
        /// </summary>
        public void SetText(string in_data)
        {
            this.SetText(in_data, Encoding.Unicode);
        }
        public void SetText(string in_data, Encoding encode)
        {
            this.save_data = encode.GetBytes(in_data);
        }
        public string GetText()
        {
            return this.GetText(Encoding.Unicode);
        }
        /// <summary>
        /// load_data stays null until a Load call produces bytes, and decoding null throws, so
        /// check the out bytes of Load first.
        /// </summary>
        public string GetText(Encoding encode)
        {
            return encode.GetString(this.load_data);
        }
        public void SetByte(byte[] in_data)
        {
            // Keeps a reference to the caller's array, so changes made to it before Save are
            // written too.
            this.save_data = in_data;
        }
        public void SetJson(object in_data)
        {
            // Makes LitJson write floats as doubles. The registration goes into JsonMapper's
            // static tables, so it applies to every later ToJson call in the process.
            JsonMapper.RegisterExporter<float>((o, writer) => writer.Write(Convert.ToDouble(o)));
            var data = JsonMapper.ToJson(in_data);
            this.save_data = Encoding.Unicode.GetBytes(data);
        }
        public T GetJson<T>() where T : class
        {
            // Reads JSON numbers into float fields and JSON strings into decimal fields. Like the
            // exporter, these registrations are process-wide.
            JsonMapper.RegisterImporter<double, float>(input => Convert.ToSingle(input));
            JsonMapper.RegisterImporter<string, decimal>(input => Convert.ToDecimal(input));

            return this.GetJson<T>(Encoding.Unicode);
        }
        public T GetJson<T>(Encoding encode) where T : class
        {
            var text = this.GetText(encode);
            try
            {
                // Only a UnityException is caught and turned into a null result.
                return JsonMapper.ToObject<T>(text);
            }
            catch (UnityException e)
            {
                Debug.LogWarning(e.Message);
                return null;
            }
        }
        /// <param name="path"></param>
        /// <param name="file_name"></param>
        /// <param name="aes"></param>
        public void Load(string path, string file_name, AES aes, out byte[] out_bytes)
        {
            this.file_path = Path.Combine(path, file_name);
            this._load(this.file_path, aes, out out_bytes);
        }
        public void Load(string path, AES aes, out byte[] out_bytes)
        {
            this.file_path = path;
            this._load(this.file_path, aes, out out_bytes);
        }
        /// <summary>
        /// Decrypts bytes already in memory instead of reading a file; file_path is left unchanged.
        /// </summary>
        public void Load(AES aes, byte[] in_bytes, out byte[] out_bytes)
        {
            this._load(aes, in_bytes, out out_bytes);
        }
        /// <summary>
        /// Joins folder and name, remembers the path and writes save_data. With aes null the bytes
        /// are written unchanged.
        /// </summary>
        public bool Save(string path, string file_name, AES aes = null, bool ios_backup_flag = false)
        {
            this.file_path = Path.Combine(path, file_name);
            return this._save(this.file_path, aes);
        }
        public bool Save(string path, AES aes = null, bool ios_backup_flag = false)
        {
            this.file_path = path;
            return this._save(this.file_path, aes);
        }
        public void Dispose()
        {
            // load_data is not cleared here.
            this.file_path = null;
            this.save_data = null;
        }
        private void _load(string path, AES aes, out byte[] out_bytes)
        {
            // Reset first, so a missing file yields null, not the bytes of an earlier load; a
            // missing file is not logged.
            this.load_data = null;
            try
            {
                if (File.Exists(path) == true)
                {
                    if (aes != null)
                    {
                        var file_bytes = File.ReadAllBytes(path);
                        this.load_data = aes.Decrypt(file_bytes);
                        if (this.load_data == null)
                        {
                            Debug.LogError(string.Format("Failed load data({0}).", path));
                        }
                    }
                    else
                    {
                        this.load_data = File.ReadAllBytes(path);
                    }
                }
            }
            catch (UnityException e)
            {
                Debug.LogException(e);
            }

            out_bytes = this.load_data;
        }
        private void _load(AES aes, byte[] in_bytes, out byte[] out_bytes)
        {
            try
            {
                if (aes != null)
                {
                    this.load_data = aes.Decrypt(in_bytes);
                    if (this.load_data == null)
                    {
                        Debug.LogError("+++++ SecureFile::_load is Decrypt is Error +++++");
                    }
                }
                else
                {
                    // With aes null the same array comes back as the result.
                    this.load_data = in_bytes;
                }
            }
            catch (UnityException e)
            {
                Debug.LogException(e);
            }

            out_bytes = this.load_data;
        }
        /// <summary>
        /// Returns false when nothing was set or a UnityException is raised. Other exceptions from
        /// WriteAllBytes, such as an IOException, reach the caller.
        /// </summary>
        private bool _save(string path, AES aes = null, bool ios_backup_flag = false)
        {
            try
            {
                if (this.save_data == null)
                {
                    return false;
                }

                if (aes != null)
                {
                    var dst = aes.EncryptToByte(this.save_data);
                    // The file holds only the ciphertext, with no stored IV, so Load must be given
                    // an AES set with the same IV and key.
                    File.WriteAllBytes(path, dst);
                    return true;
                }
                else
                {
                    File.WriteAllBytes(path, this.save_data);
                    return true;
                }
            }
            catch (UnityException e)
            {
                Debug.LogException(e);
                return false;
            }
        }
    }
    /// <summary>
    /// Round-trips objects through BinaryFormatter, so the objects' types must be marked
    /// serializable. DeSerialize&lt;T&gt; casts the result and throws InvalidCastException when the
    /// stored object is not a T.
    /// </summary>
    public static class Serializer
    {
        public static void Serialize(object in_data, out byte[] out_bytes)
        {
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, in_data);

                out_bytes = ms.ToArray();

                bf = null;
                ms.Close();
            }
        }
        public static void DeSerialize(out object out_data, byte[] in_bytes, Stream in_stream)
        {
            var bf = new BinaryFormatter();
            // Reads from in_stream at its current position.
            out_data = bf.Deserialize(in_stream);

            bf = null;
        }
        public static void DeSerialize<T>(out T out_data, byte[] in_bytes)
        {
            using (var ms = new MemoryStream())
            {
                // Copies the bytes into a new stream and rewinds it to 0, so Deserialize starts at
                // the first byte.
                ms.Write(in_bytes, 0, in_bytes.Length);
                ms.Seek(0, SeekOrigin.Begin);

                var bf = new BinaryFormatter();
                out_data = (T)bf.Deserialize(ms);

                bf = null;
                ms.Close();
            }
        }
    }
}
