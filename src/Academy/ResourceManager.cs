/*
 * Keeps a static table that maps resource names to ResourceCode entries, replaced as a whole by
 * SetResourceCode. GetDecryptCodeData reads an entry's vector and key, loads the named file from
 * the install path through SecureFile and AES, and returns its text. The nested BindRule keeps
 * named lists of strings. Init resets the five predefined names to empty lists, and SetRule can
 * add more.
 */
using System.Collections.Generic;
using System.Linq;

namespace Academy
{
    public class ResourceManager
    {
        /// <summary>
        /// リソース管理用のリスト
        /// </summary>
        public struct ResourceCode
        {
            public ResourceCode(string in_file_name, int in_version, string in_iv, string in_key, bool in_security, int in_os, long in_size)
                :this()
            {
                file_name = in_file_name;
                version = in_version;
                init_vector = in_iv;
                pass_key = in_key;
                security = in_security;
                os = in_os;
                size = in_size;
            }

            public string file_name { get; private set; }
            public int version { get; private set; }
            public string init_vector { get; private set; }
            public string pass_key { get; private set; }
            public bool security { get; private set; }
            public int os { get; private set; }
            public long size { get; private set; }
        }

        public const string ResourceListFileName = "resource_list";

        /// <summary>
        /// Null until SetResourceCode runs, so SetResourceCode must be called before
        /// GetDecryptCodeData.
        /// </summary>
        public static Dictionary<string, ResourceCode> resource_code_list_;

        public static Dictionary<string, ResourceCode> resource_code_list
        {
            get { return resource_code_list_; }
        }

        /// <summary>
        /// 指定したコードリストのプロパティを返す
        /// </summary>
        public static string GetDecryptCodeData(string code_name)
        {
            string output = null;
            ResourceCode code;
            // A name missing from the table returns null without touching any file.
            if (resource_code_list.TryGetValue(code_name, out code))
            {
                using (var file = new Encryption.SecureFile())
                {
                    Encryption.AES aes = new Encryption.AES();
                    {
                        // The decryption vector and key come from the table entry, so each file
                        // can use its own.
                        aes.SetAesKey(code.init_vector, code.pass_key);
                        byte[] persistent;
                        file.Load(CRI.BindModule.installTargetPath, code_name, aes, out persistent);
                        aes.Dispose();
                    }
                    // The text is read from the file object after the AES instance is disposed, so
                    // it no longer depends on the cipher.
                    output = file.GetText();
                }
            }
            return output;
        }

        public static void SetResourceCode(Dictionary<string, ResourceCode> list)
        {
            // Copies the entries into a new dictionary, so later changes to the caller's
            // dictionary do not affect the table.
            resource_code_list_ = new Dictionary<string, ResourceCode>(list);
        }

        public static class BindRule
        {
            public const string Avatar   = "rule_avatar";
            public const string Bustup   = "rule_bustup";
            public const string Arcana   = "rule_arcana";
            public const string Sound    = "rule_sound";
            public const string Texture  = "rule_texture";

            private static Dictionary<string, List<string>> rule_list = new Dictionary<string, List<string>>();

            public static void Init()
            {
                // Clearing before re-adding lets Init run again without Dictionary.Add throwing on
                // duplicate keys.
                rule_list.Clear();
                AddRule(Avatar);
                AddRule(ResourceManager.BindRule.Bustup);
                AddRule(ResourceManager.BindRule.Arcana);
                AddRule(ResourceManager.BindRule.Sound);
                AddRule(Texture);
            }

            public static void SetRule(string rule_name, List<string> list)
            {
                // Unknown names are registered first, so SetRule also creates new rules beyond the
                // five constants.
                if(!rule_list.ContainsKey(rule_name))
                {
                    AddRule(rule_name);
                }
                // Stores a filtered copy without null or empty entries: for example, ["a", "",
                // null, "b"] becomes ["a", "b"]. A null list throws.
                rule_list[rule_name] = list.Where(p => { return p != null && p != string.Empty; }).ToList();
            }

            public static List<string> GetRule(string rule_name)
            {
                List<string> output;
                // Unknown rule names give null rather than an empty list.
                if (!rule_list.TryGetValue(rule_name, out output))
                {
                    return null;
                }
                return output;
            }

            public static List<string> GetRuleNameList()
            {
                return rule_list.Keys.ToList();
            }

            private static void AddRule(string rule_name)
            {
                rule_list.Add(rule_name, new List<string>());
            }
        }
    }
}
