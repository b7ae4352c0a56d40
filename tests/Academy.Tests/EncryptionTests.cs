/*
 * Checks that Encryption.AES writes AES-128-CBC that a stock Aes decryptor opens with the same IV
 * and key, that keys or IVs of the wrong byte length throw, and that bytes it cannot open come
 * back as null. It then checks that GameConfig writes its data to disk in that encrypted form and
 * reads it back, and that a cut file leaves the data in memory untouched. MakeAes calls SetAesKey
 * before the instance is used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Academy.Tests
{
    /// <summary>
    /// The AES that the API envelope and the save files rest on, and the config save written with it.
    /// </summary>
    public class EncryptionTests
    {
        /// <summary>
        /// Sixteen ASCII characters each, so sixteen UTF-8 bytes: one AES block for the IV and a
        /// 128-bit key.
        /// </summary>
        const string kIV = "0123456789abcdef";
        const string kKey = "FEDCBA9876543210";

        static Encryption.AES MakeAes(string in_iv, string in_key)
        {
            Encryption.AES aes = new Encryption.AES();
            aes.SetAesKey(in_iv, in_key);
            return aes;
        }

        [Fact]
        public void AesSealsBytesAsAes128CbcWithTheFirstStringAsIVAndOpensThemAgain()
        {
            byte[] json = Encoding.UTF8.GetBytes("{\"beginRanking\":1,\"userName\":\"アリス\"}");
            Encryption.AES aes = MakeAes(kIV, kKey);

            // The envelope's "data" as a server reads it.
            string sealed_text = aes.Encrypt(json);
            // Aes.Create defaults to CBC with PKCS7 padding, so a matching decrypt shows the same
            // mode and padding.
            using (Aes server = Aes.Create())
            {
                server.IV = Encoding.UTF8.GetBytes(kIV);
                server.Key = Encoding.UTF8.GetBytes(kKey);
                byte[] sealed_bytes = Convert.FromBase64String(sealed_text);
                Assert.Equal(json, server.CreateDecryptor().TransformFinalBlock(sealed_bytes, 0, sealed_bytes.Length));
            }
            Assert.Equal(json, aes.Decrypt(Convert.FromBase64String(sealed_text)));

            // A save file's bytes.
            byte[] file = aes.EncryptToByte(json);
            // The raw bytes, unlike Encrypt's Base64 text, are padded to whole 16-byte blocks.
            Assert.Equal(0, file.Length % 16);
            Assert.Equal(json, aes.Decrypt(file));
        }

        [Fact]
        public void AesThrowsOnAKeyOfAnotherSizeAndGivesNullForBytesItCannotOpen()
        {
            byte[] json = Encoding.UTF8.GetBytes("{}");
            // Fifteen characters make a fifteen-byte IV, one short of a block.
            Assert.ThrowsAny<CryptographicException>(() => MakeAes("0123456789abcde", kKey).Encrypt(json));
            // Sixteen characters, eighteen bytes in UTF-8.
            Assert.ThrowsAny<CryptographicException>(() => MakeAes(kIV, "鍵EDCBA987654321").EncryptToByte(json));

            byte[] file = MakeAes(kIV, kKey).EncryptToByte(json);
            Assert.Null(MakeAes(kIV, "0000000000000000").Decrypt(file));
            // Twenty bytes are not a whole number of blocks.
            Assert.Null(MakeAes(kIV, kKey).Decrypt(new byte[20]));
        }

        [Fact]
        public void GameConfigIsSavedEncryptedReadBackAndKeptWhenTheFileIsBroken()
        {
            GameConfigData saved = new GameConfigData();
            saved.user_id = "user-77";
            saved.resVer = 1234567890123L;
            // The property is set through reflection rather than a public setter.
            typeof(GameConfig).GetProperty("game_config_data").SetValue(null, saved);
            GameConfig.SetFriendCode("1234567890");
            GameConfig.SaveGameData();

            byte[] file = File.ReadAllBytes(GameConfig.GetGameDataPath());
            // The user id must not appear as UTF-16 text anywhere in the saved bytes.
            Assert.DoesNotContain("user-77", Encoding.Unicode.GetString(file));

            typeof(GameConfig).GetProperty("game_config_data").SetValue(null, new GameConfigData());
            GameConfig.LoadGameData();
            Assert.Equal("user-77", GameConfig.UserID);
            Assert.Equal(1234567890123L, GameConfig.game_config_data.resVer);
            // The ten-digit code is stored grouped 3, 3 and 4 with commas.
            Assert.Equal("123,456,7890", GameConfig.game_config_data.friend_code);

            // A cut file cannot be opened, so the data already held stays.
            File.WriteAllBytes(GameConfig.GetGameDataPath(), file.AsSpan(0, file.Length - 5).ToArray());
            GameConfigData held = GameConfig.game_config_data;
            GameConfig.LoadGameData();
            // Same compares references, so the held object was not replaced by a new one.
            Assert.Same(held, GameConfig.game_config_data);
            // Removes the file so later tests start without a saved config.
            File.Delete(GameConfig.GetGameDataPath());
        }
    }
}
