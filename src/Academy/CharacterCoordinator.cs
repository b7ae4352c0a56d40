/*
 * Builds a character avatar picture from per-category avatar data and shows it on a child UI
 * texture. Mascot categories are passed to a separately instantiated mascot coordinator. Other
 * categories are turned into part file names, loaded with their depth pictures from a bound pack,
 * and blended by depth into shared static colour buffers. Each finished picture is encrypted to
 * disk under a random file name. A small encrypted log maps each outfit's resource code to that
 * file, so the next MakeTex for the same outfit loads the cached PNG instead of blending again.
 * Init must run before MakeTex, and LoadBind must finish before any part file can be loaded.
 */
using Academy.CharacterAvatar;
using Encryption;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Academy
{
    public class CharacterCoordinator : MonoBehaviour
    {
        public const int TexSizeX = 630;
        public const int TexSizeY = 1024;
        /// <summary>
        /// Pixel count of one full picture: 630 × 1024 = 645120, the length of every shared colour
        /// buffer and of each blended part.
        /// </summary>
        public const int TexPixcelMax = 645120;
        /// <summary>
        /// Eight is also the width of one avatar id inside a resource code, as the cache log parser
        /// and AvatarCacheLog.set read it.
        /// </summary>
        public const int AvatarResourceSize = 8;
        /// <summary>
        /// Fields are sex, category, id, colour and part name. If GetAvatarCategory gave 5 for sex
        /// 1, id 12, colour 3 and part "a", the name would be "avatar_10501203a.png".
        /// </summary>
        public const string AvatarTexName = "avatar_{0:0}{1:00}{2:000}{3:00}{4}.png";
        public const string AvatarDepthName = "avatar_{0:0}{1:00}{2:000}{3:00}{4}_depth.png";
        /// <summary>
        /// DeleteAvatarTex deletes a file with this same name, written there as a literal.
        /// </summary>
        private const string SaveFileName = "avatar";
        private const string AvatarCacheLogFileName = "AvatarLog";
        private const string AvatarCpkName = "avatar.cpk";
        /// <summary>
        /// Fixed pool of 23 part slots created in Init. EntryTexPack fills them in category order
        /// and MakeTex blends them in list order.
        /// </summary>
        private List<CharacterCoordinator.TexPack> tex_pack_list;
        /// <summary>
        /// These four buffers are static, so every CharacterCoordinator shares them. CreateMemory
        /// allocates them only once, and MakeTex clears them before each blend.
        /// </summary>
        private static UnityEngine.Color[] temp_t;
        private static UnityEngine.Color[] temp_d;
        private static UnityEngine.Color[] result_s;
        private static UnityEngine.Color[] result_d;
        private string AvatarCacheLogFilePath;
        /// <summary>
        /// Holds one entry per category. DefalutAvatar adds categories 0 to 19 in order, so a
        /// category id can be used as a list index.
        /// </summary>
        private List<AvatarData> avatar_data_list = new List<AvatarData>();
        private CRI.BindModule bind;
        private UITexture uiTex;
        private Texture2D tex;
        private Texture2D tex_depth;
        /// <summary>
        /// Created by LoadAvatarCacheLogFile during Init. LoadTex and SaveTex use it without a null
        /// check, so both need Init to have run first.
        /// </summary>
        private CharacterCoordinator.AvatarCache cache;
        [SerializeField]
        private MascotCoordinator mascot_coordinator_prefab_;
        private MascotCoordinator mascot_coordinator;

        public Transform mascot_coordinator_trans
        {
            get
            {
                return mascot_coordinator.transform;
            }
        }

        public MascotCoordinator mascot_coordinat
        {
            get
            {
                return this.mascot_coordinator;
            }
        }

        /// <summary>
        /// Stores one category's data: the first call for a category appends it, and later calls
        /// replace the entry in place.
        /// </summary>
        public void SetAvatarData(AvatarData in_data)
        {
            // Categories 3 and 4 are always stored empty (id -1), whatever id the caller passes.
            if (in_data.avatar_category_id == 3 || in_data.avatar_category_id == 4)
            {
                in_data.avatar_id = -1;
            }
            AvatarData avatarData = this.avatar_data_list.Where<AvatarData>(delegate (AvatarData p)
            {
                return p.avatar_category == in_data.avatar_category;
            }).FirstOrDefault<AvatarData>();
            if (avatarData == null)
            {
                this.avatar_data_list.Add(in_data);
            }
            else
            {
                avatarData = null;
                // The index is the category id, which relies on the list order set up by
                // DefalutAvatar.
                this.avatar_data_list[in_data.avatar_category_id] = in_data;
                // After replacing an entry, a mascot category is checked against its paired slot
                // so the same mascot is not shown twice.
                CheckSameMascot(this.avatar_data_list[in_data.avatar_category_id].avatar_category_id);
            }
        }

        /// <summary>
        /// For example, setting category 13 to id 5 while category 12 holds id 5 sets category 12
        /// to -1. The newer choice wins.
        /// </summary>
        private void CheckSameMascot(int category)
        {
            if (AvatarUtil.IsMascotCategory(category))
            {
                // An empty slot (negative id) is never compared, so two empty paired slots are
                // left alone.
                if (this.avatar_data_list[category].avatar_id < 0)
                {
                    return;
                }
                int num = this.OtherMascotType(category);
                if (this.avatar_data_list[category].avatar_id == this.avatar_data_list[num].avatar_id)
                {
                    this.avatar_data_list[num].avatar_id = -1;
                }
            }
        }

        /// <summary>
        /// Pairs mascot categories 12 with 13 and 15 with 16. Any other category gives 0.
        /// </summary>
        private int OtherMascotType(int in_category)
        {
            if (in_category == 12)
            {
                return 13;
            }
            if (in_category == 13)
            {
                return 12;
            }
            if (in_category == 15)
            {
                return 16;
            }
            if (in_category == 16)
            {
                return 15;
            }
            return 0;
        }

        private IEnumerator LoadTexMascot(AvatarData data)
        {
            // Without a mascot prefab no mascot coordinator exists, so mascot data is skipped
            // silently.
            if (this.mascot_coordinator == null)
            {
                yield break;
            }
            yield return base.StartCoroutine(this.mascot_coordinator.LoadTextureMascot(data, this.bind));
            yield break;
        }

        /// <summary>
        /// Must run before MakeTex, LoadBind or SaveAvatar, because it creates the bind module, the
        /// picture texture, the cache and the default data. is_my_room keeps the mascot at its
        /// prefab position instead of shifting it.
        /// </summary>
        public void Init(bool is_my_room = false)
        {
            GC.Collect();
            // Both the cache log and the cached pictures live in the bind module's install path.
            this.AvatarCacheLogFilePath = Path.Combine(CRI.BindModule.installTargetPath, "AvatarLog");
            this.bind = new CRI.BindModule();
            // The picture texture starts at 630×1024. LoadImage later resizes it to whatever PNG
            // is loaded from cache.
            this.tex = new Texture2D(630, 1024, TextureFormat.ARGB32, false);
            this.tex.anisoLevel = 0;
            this.CreateMemory();
            this.uiTex = base.gameObject.GetComponentInChildren<UITexture>();
            // The picture stays hidden until a finished texture is on it.
            this.uiTex.alpha = 0f;
            this.uiTex.mainTexture = this.tex;
            this.uiTex.MakePixelPerfect();
            // Data starts as the default outfit. CustomAvatar or SetAvatarData can change it
            // before MakeTex.
            this.DefalutAvatar();
            this.tex_pack_list = new List<CharacterCoordinator.TexPack>();
            for (int i = 0; i < 23; i++)
            {
                this.tex_pack_list.Add(new CharacterCoordinator.TexPack());
            }
            // Loading the log also drops entries whose picture file is gone and writes the log
            // back.
            this.LoadAvatarCacheLogFile();

            if (this.mascot_coordinator_prefab_ != null)
            {
                this.mascot_coordinator = UnityEngine.Object.Instantiate<MascotCoordinator>(this.mascot_coordinator_prefab_);
                if (base.transform.parent != null)
                {
                    UnityEngine.Vector3 localPosition = this.mascot_coordinator.transform.localPosition;
                    if (!is_my_room)
                    {
                        // Outside my room the mascot is moved 170 units right and 15 units down
                        // from its prefab position.
                        localPosition = new UnityEngine.Vector3(localPosition.x + 170f, localPosition.y + -15f, localPosition.z);
                    }
                    UnityEngine.Vector3 localScale = this.mascot_coordinator.transform.localScale;
                    // Setting the parent keeps the world position and changes the local values.
                    // The saved local position and scale are applied again afterwards so the
                    // prefab values hold under the new parent.
                    this.mascot_coordinator.transform.parent = base.transform.parent;
                    this.mascot_coordinator.transform.localPosition = localPosition;
                    this.mascot_coordinator.transform.localScale = localScale;
                }
                this.mascot_coordinator.Initialize();
                
            }

            return;
        }

        /// <summary>
        /// Shows a cached picture for the current outfit. Returns false when there is no cache
        /// entry or the file can't be read, and then the caller has to blend the parts itself.
        /// </summary>
        private bool LoadAvatarTex()
        {
            bool result = false;
            byte[] array = this.LoadTex(this.avatar_data_list);
            if (array != null)
            {
                // LoadImage decodes the PNG and resizes the texture to match it.
                this.tex.LoadImage(array);
                this.tex.Apply();
                this.uiTex.panel.Refresh();
                this.uiTex.alpha = 1f;
                result = true;
            }
            array = null;
            return result;
        }

        /// <summary>
        /// Binds the avatar pack, from which MakeTex and the mascots load their part pictures.
        /// </summary>
        public IEnumerator LoadBind(Action in_end = null)
        {
            yield return base.StartCoroutine(this.bind.BindCpk(this, CRI.BindModule.installTargetPath, AvatarCpkName));
            if (in_end != null)
            {
                in_end();
            }
        }

        /// <summary>
        /// Builds the avatar picture from the current avatar data: a cached picture of the same
        /// outfit is shown as it is, otherwise every part is loaded with its depth picture, the
        /// parts are blended by depth and the result is cached. Mascot categories are shown by
        /// the mascot coordinator instead.
        /// </summary>
        public IEnumerator MakeTex(CharacterCoordinator.MakeFinish in_make_finish = null)
        {
            // Mascots are loaded first and one at a time, because each call waits for the previous
            // mascot texture to finish loading.
            for (int i = 0; i < this.avatar_data_list.Count; i++)
            {
                if (AvatarUtil.IsMascotCategory(this.avatar_data_list[i].avatar_category_id))
                {
                    yield return base.StartCoroutine(this.LoadTexMascot(this.avatar_data_list[i]));
                }
            }
            // Hidden here so a half-built picture is never shown. Both the cache path and the
            // blend path set alpha back to 1.
            this.uiTex.alpha = 0f;
            if (!this.LoadAvatarTex())
            {
                // Runs on a cache miss. Every pack is reset and the active ones get new file names
                // before loading.
                this.EntryTexPack();
                for (int i = 0; i < this.tex_pack_list.Count; i++)
                {
                    if (this.tex_pack_list[i].active)
                    {
                        // A pack whose files fail to load is made inactive inside LoadTexPack, so
                        // the blend loop below skips it.
                        yield return base.StartCoroutine(this.LoadTexPack(this.tex_pack_list[i]));
                    }
                }
                // All four shared buffers are cleared, so the first part is blended over a
                // transparent, empty picture.
                for (int i = 0; i < 645120; i++)
                {
                    CharacterCoordinator.temp_t[i] = UnityEngine.Color.clear;
                    CharacterCoordinator.temp_d[i] = UnityEngine.Color.clear;
                    CharacterCoordinator.result_s[i] = UnityEngine.Color.clear;
                    CharacterCoordinator.result_d[i] = UnityEngine.Color.clear;
                }
                // Each part is laid over the picture built so far, the nearer one by depth on top.
                for (int i = 0; i < this.tex_pack_list.Count; i++)
                {
                    CharacterCoordinator.TexPack tex_pack = this.tex_pack_list[i];
                    if (tex_pack.active)
                    {
                        // The result arrays are both inputs and ref outputs, so each step works on
                        // what earlier parts left there.
                        global::Utility.BlendTex(CharacterCoordinator.result_s, tex_pack.tex_color, CharacterCoordinator.result_d, tex_pack.depth_color, ref CharacterCoordinator.result_s, ref CharacterCoordinator.result_d, ref CharacterCoordinator.temp_t, ref CharacterCoordinator.temp_d, true);
                        // Yields one frame per blended part, spreading the work over several
                        // frames.
                        yield return null;
                    }
                }
                this.tex.SetPixels(CharacterCoordinator.result_s);
                this.tex.Apply();
                // The depth texture is only created on the first blend. GetDepthTex returns null
                // until then, and also when pictures have only come from cache.
                if (this.tex_depth == null)
                {
                    this.tex_depth = new Texture2D(630, 1024, TextureFormat.Alpha8, false);
                }
                this.tex_depth.SetPixels(CharacterCoordinator.result_d);
                this.tex_depth.Apply();
                this.uiTex.panel.Refresh();
                this.uiTex.alpha = 1f;
                // The new picture is encrypted to disk and recorded in the cache log, so the same
                // outfit loads from cache next time.
                this.SaveAvatar();
            }
            if (in_make_finish != null)
            {
                in_make_finish();
            }
        }

        // Gives each part picture of the non-mascot categories a pack, in category order.
        private void EntryTexPack()
        {
            // Every pack becomes inactive first. A pack that gets no name below stays out of the
            // load and the blend.
            for (int i = 0; i < this.tex_pack_list.Count; i++)
            {
                this.tex_pack_list[i].Entry();
            }
            int index = 0;
            foreach (AvatarData data in this.avatar_data_list)
            {
                if (AvatarUtil.IsMascotCategory(data.avatar_category_id))
                {
                    continue;
                }
                // An inactive category still uses up a slot for each of its parts, so later parts
                // keep their slot positions.
                foreach (string parts_name in data.GetAvatarPartsNames())
                {
                    // Parts beyond the 23 slots are dropped.
                    if (index >= this.tex_pack_list.Count)
                    {
                        return;
                    }
                    CharacterCoordinator.TexPack tex_pack = this.tex_pack_list[index++];
                    if (data.avatar_active)
                    {
                        tex_pack.active = true;
                        tex_pack.tex_name = string.Format(AvatarTexName, data.avatar_sex, AvatarUtil.GetAvatarCategory(data.avatar_category_id), data.avatar_id, data.avatar_color_id, parts_name);
                    }
                }
            }
        }

        // Loads the picture and the depth picture of a pack; a pack whose files are missing is
        // left out of the drawing. A pack that already holds its picture is not loaded again.
        private IEnumerator LoadTexPack(CharacterCoordinator.TexPack tex_pack)
        {
            // The texture's name records which file it holds. If it already holds this file, the
            // pixel arrays from the last Load are still valid and loading is skipped.
            if (tex_pack.tex.name == tex_pack.tex_name)
            {
                yield break;
            }
            // Follows the depth naming of AvatarDepthName. For example, "avatar_10501203a.png"
            // becomes "avatar_10501203a_depth.png".
            string depth_name = Path.GetFileNameWithoutExtension(tex_pack.tex_name) + "_depth.png";
            yield return base.StartCoroutine(this.bind.LoadFile(this, tex_pack.tex_name));
            yield return base.StartCoroutine(this.bind.LoadFile(this, depth_name));
            // Both files must load. If either is missing, both are released and the pack is left
            // out of this picture.
            if (!this.bind.load_files.ContainsKey(tex_pack.tex_name) || !this.bind.load_files.ContainsKey(depth_name))
            {
                Debug.LogError(string.Format("Failed to load file({0})", tex_pack.tex_name));
                this.bind.RemoveFile(tex_pack.tex_name);
                this.bind.RemoveFile(depth_name);
                tex_pack.active = false;
                yield break;
            }
            tex_pack.tex.LoadImage(this.bind.load_files[tex_pack.tex_name]);
            tex_pack.depth.LoadImage(this.bind.load_files[depth_name]);
            // The raw bytes are released once decoded. Only the textures and their pixel arrays
            // are kept.
            this.bind.RemoveFile(tex_pack.tex_name);
            this.bind.RemoveFile(depth_name);
            // Set only after a successful decode, so a failed load is tried again on the next
            // MakeTex.
            tex_pack.tex.name = tex_pack.tex_name;
            tex_pack.Load();
        }

        /// <summary>
        /// File.Delete does nothing if the file does not exist.
        /// </summary>
        public static void DeleteAvatarTex()
        {
            string path = Path.Combine(CRI.BindModule.installTargetPath, "avatar");
            File.Delete(path);
            return;
        }

        /// <summary>
        /// Allocates each 645120-colour buffer only while it is null, so later instances reuse the
        /// buffers already made.
        /// </summary>
        private void CreateMemory()
        {
            if (CharacterCoordinator.temp_t == null)
            {
                CharacterCoordinator.temp_t = new UnityEngine.Color[645120];
            }
            if (CharacterCoordinator.temp_d == null)
            {
                CharacterCoordinator.temp_d = new UnityEngine.Color[645120];
            }
            if (CharacterCoordinator.result_s == null)
            {
                CharacterCoordinator.result_s = new UnityEngine.Color[645120];
            }
            if (CharacterCoordinator.result_d == null)
            {
                CharacterCoordinator.result_d = new UnityEngine.Color[645120];
            }
            return;
        }

        /// <summary>
        /// Clears the shared buffers for every instance, since they are static. CreateMemory must
        /// run again before the next blend.
        /// </summary>
        private void DeleteMemory()
        {
            CharacterCoordinator.temp_t = null;
            CharacterCoordinator.temp_d = null;
            CharacterCoordinator.result_s = null;
            CharacterCoordinator.result_d = null;
            return;
        }

        public void ClearTexture()
        {
            // Drops every file the bind module is holding. Pack textures that are already decoded
            // are kept.
            this.bind.RemoveFileAll();
            return;
        }
 
        /// <summary>
        /// Fills all 20 categories, 0 to 19, in order, using the user's sex. Categories 0, 1, 2, 5
        /// and 8 get an item and the others are empty (-1). This order is what lets SetAvatarData
        /// index the list by category id.
        /// </summary>
        public void DefalutAvatar()
        {
            AvatarData avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 0;
            avatarData.avatar_id = 0;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 1;
            avatarData.avatar_id = 0;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 2;
            avatarData.avatar_id = 0;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 3;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 4;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 5;
            avatarData.avatar_id = 1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 6;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 7;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 8;
            avatarData.avatar_id = 0;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 9;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 10;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 11;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 12;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 13;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 14;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 15;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 16;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 17;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 18;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            avatarData = new AvatarData();
            avatarData.avatar_sex = GameSystem.user.parameter.sex;
            avatarData.avatar_category_id = 19;
            avatarData.avatar_id = -1;
            avatarData.avatar_color_id = 0;
            this.SetAvatarData(avatarData);
            return;
        }

        public void CustomAvatar()
        {
            // Category ids are taken from list positions, so the display avatar list must be
            // ordered by category.
            for (int i = 0; i < GameSystem.user.display_avatar.avatars.Count; i++)
            {
                AvatarData avatarData = new AvatarData();
                avatarData.avatar_sex = GameSystem.user.parameter.sex;
                avatarData.avatar_category_id = i;
                avatarData.avatar_id = GameSystem.user.display_avatar.avatars[i].avatar_id;
                avatarData.avatar_color_id = GameSystem.user.display_avatar.avatars[i].avatar_color_id;
                this.SetAvatarData(avatarData);
            }
            return;
        }

        /// <summary>
        /// The log is written only when the picture was saved or was already cached. A failed write
        /// leaves the log file unchanged.
        /// </summary>
        public void SaveAvatar()
        {
            if (this.SaveTex(this.tex.EncodeToPNG(), this.avatar_data_list))
            {
                this.SaveAvatarCacheLogFile();
            }
            return;
        }

        public void Dispose()
        {
            base.StopAllCoroutines();
            if (this.tex_pack_list != null)
            {
                using (List<CharacterCoordinator.TexPack>.Enumerator enumerator = this.tex_pack_list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        CharacterCoordinator.TexPack current = enumerator.Current;
                        if (current != null)
                        {
                            current.Dispose();
                        }
                    }
                }
                this.tex_pack_list.Clear();
                this.tex_pack_list = null;
            }
            if (this.bind != null)
            {
                this.bind.Dispose();
                this.bind = null;
            }
            if (this.tex != null)
            {
                UnityEngine.Object.Destroy(this.tex);
                this.tex = null;
            }
            this.cache = null;
            this.uiTex = null;
            if (this.mascot_coordinator != null)
            {
                this.mascot_coordinator.Dispose();
                this.mascot_coordinator = null;
            }
            Resources.UnloadUnusedAssets();
            GC.Collect();
            return;
        }

        private byte[] LoadTex(List<AvatarData> in_avatar_data_list)
        {
            // The list from GetAvatarIDList is a new list, so clearing it leaves avatar_data_list
            // untouched.
            List<AvatarID> list = this.GetAvatarIDList(in_avatar_data_list);
            CharacterCoordinator.AvatarCacheLog avatarCache = this.cache.GetAvatarCache(list);
            list.Clear();
            list = null;
            if (avatarCache == null)
            {
                return null;
            }
            string text = avatarCache.GetPath();
            Debug.Log(base.name + " LoadTex : " + text.Substring(text.LastIndexOf("/") + 1));
            byte[] result;
            using (SecureFile secureFile = new SecureFile())
            {
                // The cached pictures use the resource key with dashes removed: the first 16
                // characters are passed as the first SetAesKey argument and the next 16 as the
                // second.
                string text2 = GameConfig.ResourceKey.Replace("-", string.Empty);
                AES aes = new AES();
                aes.SetAesKey(text2.Substring(0, 16), text2.Substring(16, 16));
                byte[] array;
                secureFile.Load(text, aes, out array);
                // A file that can't be read counts as a cache miss, so MakeTex blends the picture
                // again.
                if (array == null)
                {
                    return null;
                }
                aes = null;
                result = array;
            }
            return result;
        }

        /// <summary>
        /// Writes a PNG for an outfit that is not cached yet. On a hit it writes nothing, only
        /// moves the entry to the end of the log list, and reports success.
        /// </summary>
        private bool SaveTex(byte[] in_write_data, List<AvatarData> in_avatar_data_list)
        {
            List<AvatarID> avatarIDList = this.GetAvatarIDList(in_avatar_data_list);
            if (this.cache.GetAvatarCache(avatarIDList) != null)
            {
                this.cache.UpdateAvatarCacheLog(avatarIDList);
                return true;
            }
            // May evict the oldest cached picture, deleting its file, to make room for the new
            // entry.
            CharacterCoordinator.AvatarCacheLog avatarCacheLog = this.cache.AddAvatarCacheLog(avatarIDList);
            string path = avatarCacheLog.GetPath();
            bool result;
            using (SecureFile secureFile = new SecureFile())
            {
                string text = GameConfig.ResourceKey.Replace("-", string.Empty);
                AES aes = new AES();
                aes.SetAesKey(text.Substring(0, 16), text.Substring(16, 16));
                secureFile.SetByte(in_write_data);
                result = secureFile.Save(path, aes, false);
                aes = null;
            }
            return result;
        }

        private bool IsAvatarCacheLogFile()
        {
            return File.Exists(this.AvatarCacheLogFilePath);
        }

        /// <summary>
        /// The log is encrypted text. It holds the key (32 characters), a 4-digit index, a 4-digit
        /// entry count, and then each entry as a 32-character file name followed by its resource
        /// code.
        /// </summary>
        private void LoadAvatarCacheLogFile()
        {
            this.cache = new CharacterCoordinator.AvatarCache();
            if (!this.IsAvatarCacheLogFile())
            {
                return;
            }
            using (SecureFile secureFile = new SecureFile())
            {
                string text = GameConfig.ResourceKey;
                AES aes = new AES();
                // The log uses the unmodified resource key with its two halves in the opposite
                // order to the picture files.
                aes.SetAesKey(text.Substring(16, 16), text.Substring(0, 16));
                byte[] array;
                secureFile.Load(this.AvatarCacheLogFilePath, aes, out array);
                aes = null;
                // A log that can't be read, or whose text does not start with the key, is ignored,
                // and the cache starts empty.
                if (array != null && secureFile.GetText().Substring(0, 32) == text)
                {
                    string text2 = secureFile.GetText().Substring(40);
                    int index = int.Parse(secureFile.GetText().Substring(32, 4));
                    int num = int.Parse(secureFile.GetText().Substring(36, 4));
                    this.cache.index = index;
                    int num2 = 0;
                    for (int i = 0; i < num; i++)
                    {
                        string num3 = text2.Substring(num2, 32);
                        num2 += 32;
                        // A code starts with its two-digit count of ids, each eight characters
                        // long. For example, "03" gives a length of 2 + 3 × 8 = 26.
                        int num4 = int.Parse(text2.Substring(num2, 2));
                        int length = 2 + num4 * 8;
                        string text3 = text2.Substring(num2, length);
                        num2 += length;
                        this.cache.cache_log_list.Add(new CharacterCoordinator.AvatarCacheLog(num3, text3));
                    }
                }
            }
            // Entries whose picture file is missing are removed, and the trimmed log is saved
            // straight away.
            this.cache.Adjust();
            this.SaveAvatarCacheLogFile();
            return;
        }

        private void SaveAvatarCacheLogFile()
        {
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < this.cache.cache_log_list.Count; i++)
            {
                // The entry layout here must stay in step with the parser in
                // LoadAvatarCacheLogFile: the name first, then the code with no separator.
                stringBuilder.AppendFormat("{0:D32}{1}", this.cache.cache_log_list[i].cache_file_name, this.cache.cache_log_list[i].resource_code);
            }
            using (SecureFile secureFile = new SecureFile())
            {
                string text = GameConfig.ResourceKey;
                AES aes = new AES();
                aes.SetAesKey(text.Substring(16, 16), text.Substring(0, 16));
                secureFile.SetText(string.Format("{0:D32}{1:D4}{2:D4}{3}", new object[]
				{
					text,
					this.cache.index,
					this.cache.cache_log_list.Count,
					stringBuilder.ToString()
				}));
                secureFile.Save(this.AvatarCacheLogFilePath, aes, false);
                aes = null;
            }
            stringBuilder = null;
            return;
        }

        private List<AvatarID> GetAvatarIDList(List<AvatarData> in_avatar_data_list)
        {
            // Builds a new list with each AvatarData converted to an AvatarID.
            return in_avatar_data_list.ConvertAll<AvatarID>((AvatarData p) => p);
        }

        public UnityEngine.Texture2D GetTex()
        {
            return this.tex;
        }

        public UnityEngine.Texture2D GetDepthTex()
        {
            return this.tex_depth;
        }

        /// <summary>
        /// Holds one part's picture and depth picture, plus their pixel arrays for blending. The
        /// textures start at 1×1 and take their size from the decoded PNG.
        /// </summary>
        public class TexPack : IDisposable
        {
            public bool active;
            public string tex_name;
            public UnityEngine.Rect tex_config = new UnityEngine.Rect(0f, 0f, 630f, 1024f);
            public Texture2D tex;
            public Texture2D depth;
            public UnityEngine.Color[] tex_color;
            public UnityEngine.Color[] depth_color;

            public TexPack()
            {
                this.tex = new Texture2D(1, 1, TextureFormat.RGBA4444, false);
                this.depth = new Texture2D(1, 1, TextureFormat.Alpha8, false);
                return;
            }

            public void Entry()
            {
                this.active = false;
                return;
            }

            public void Load()
            {
                this.tex_color = null;
                this.depth_color = null;
                // GetPixels returns new arrays, so BlendTex works on copies and the textures are
                // not touched.
                this.tex_color = this.tex.GetPixels();
                this.depth_color = this.depth.GetPixels();
                return;
            }

            /// <summary>
            /// Destroys both textures. A disposed pack can't be loaded again.
            /// </summary>
            public void Dispose()
            {
                this.tex_color = null;
                this.depth_color = null;
                if (null != this.tex)
                {
                    UnityEngine.Object.Destroy(this.tex);
                    this.tex = null;
                }
                if (null != this.depth)
                {
                    UnityEngine.Object.Destroy(this.depth);
                    this.depth = null;
                }
                return;
            }
        }

        /// <summary>
        /// Keeps the cache log entries in age order, oldest first. SaveTex moves an entry to the
        /// end when it is used again, and AddAvatarCacheLog evicts from the front.
        /// </summary>
        [Serializable]
        public class AvatarCache : CharacterCoordinator.AvatarCacheList
        {
            public AvatarCache()
            {
                this.cache_log_list = new List<CharacterCoordinator.AvatarCacheLog>();
                return;
            }

            public void Adjust()
            {
                if (this.cache_log_list.Count <= 0)
                {
                    return;
                }
                // Walks backwards so removing an entry does not shift the ones still to be
                // checked.
                for (int i = this.cache_log_list.Count - 1; i >= 0; i--)
                {
                    if (!File.Exists(this.cache_log_list[i].GetPath()))
                    {
                        this.cache_log_list.Remove(this.cache_log_list[i]);
                    }
                }
                return;
            }

            public CharacterCoordinator.AvatarCacheLog AddAvatarCacheLog(List<AvatarID> in_avatar_id_list)
            {
                AvatarCacheLog avatarCacheLog;
                // While fewer than two entries exist the new one is just added. After that, the
                // oldest entry's file is deleted and the entry is dropped before the new one is
                // added, so this path keeps at most two entries.
                if (this.cache_log_list.Count < 2)
                {
                    avatarCacheLog = new CharacterCoordinator.AvatarCacheLog(in_avatar_id_list);
                    this.cache_log_list.Add(avatarCacheLog);
                }
                else
                {
                    avatarCacheLog= this.cache_log_list[0];
                    if (File.Exists(avatarCacheLog.GetPath()))
                    {
                        File.Delete(avatarCacheLog.GetPath());
                    }
                    this.cache_log_list.RemoveAt(0);
                    avatarCacheLog= new CharacterCoordinator.AvatarCacheLog(in_avatar_id_list);
                    this.cache_log_list.Add(avatarCacheLog);
                    // After the front entry is removed and one appended, this index is always 1.
                    this.index = this.cache_log_list.IndexOf(avatarCacheLog);
                }
                return avatarCacheLog;
            }

            public void UpdateAvatarCacheLog(List<AvatarID> in_avatar_id_list)
            {
                CharacterCoordinator.AvatarCacheLog avatarCache = this.GetAvatarCache(in_avatar_id_list);
                if (avatarCache != null)
                {
                    // The file name is kept, so the existing picture file stays valid while the
                    // entry moves to the end of the list.
                    string cache_file_name = avatarCache.cache_file_name;
                    this.cache_log_list.Remove(avatarCache);
                    this.cache_log_list.Add(new CharacterCoordinator.AvatarCacheLog(cache_file_name, in_avatar_id_list));
                }
                else
                {
                    this.cache_log_list.Add(new CharacterCoordinator.AvatarCacheLog(in_avatar_id_list));
                }
                return;
            }

            /// <summary>
            /// Builds the same resource code the constructors make (count plus each active id) and
            /// finds the entry that has it. SingleOrDefault throws if two entries share a code, so
            /// each code must appear only once.
            /// </summary>
            public CharacterCoordinator.AvatarCacheLog GetAvatarCache(List<AvatarID> in_avatar_id_list)
            {
                List<AvatarID> list = (from p in in_avatar_id_list
                                                    where p.active == true
                                                    select p).ToList<AvatarID>();
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat("{0:D2}", list.Count);
                using (List<AvatarID>.Enumerator enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        AvatarID avatarID = enumerator.Current;
                        stringBuilder.Append(avatarID.GetResourceID());
                    }
                }
                CharacterCoordinator.AvatarCacheLog result = this.cache_log_list.SingleOrDefault((p) => p.resource_code == stringBuilder.ToString());
                return result;
            }

            /// <summary>
            /// Gives the cache file name of the matching entry, or null when none matches.
            /// </summary>
            public string GetAvatarCacheFileNama(List<AvatarID> in_avatar_id_list)
            {
                CharacterCoordinator.AvatarCacheLog avatarCacheLog = this.cache_log_list.SingleOrDefault((p) => p.Equals(in_avatar_id_list) == true);
                return (avatarCacheLog != null) ? avatarCacheLog.cache_file_name : null;
            }

            public CharacterCoordinator.AvatarCacheList Get()
            {
                return this;
            }
        }

        public class AvatarCacheList
        {
            public int index;
            public List<CharacterCoordinator.AvatarCacheLog> cache_log_list;

            public AvatarCacheList()
            {
                return;
            }

            /// <summary>
            /// Empties and drops the entry list when the garbage collector finalizes the object.
            /// </summary>
            ~AvatarCacheList()
            {
                this.cache_log_list.Clear();
                this.cache_log_list = null;
            }
        }

        [Serializable]
        public class AvatarCacheLog
        {
            public string cache_file_name;
            public string resource_code;
            public List<AvatarID> avatar_id_list;

            /// <summary>
            /// Rebuilds an entry read from the log. It starts with 20 placeholder ids, one per
            /// category, and then fills in the ids decoded from the code.
            /// </summary>
            public AvatarCacheLog(string in_cache_file_name, string in_resource_code)
            {
                this.avatar_id_list = new List<AvatarID>();
                for (int i = 0; i < 20; i++)
                {
                    AvatarID avatarID = new AvatarID(0, i);
                    this.avatar_id_list.Add(avatarID);
                }
                this.cache_file_name = in_cache_file_name;
                this.resource_code = in_resource_code;
                // The number of ids comes from the code length. A 26-character code gives (26 - 2)
                // / 8 = 3.
                this.set((this.resource_code.Length - 2) / 8);
            }

            public AvatarCacheLog(List<AvatarID> in_avatar_id_list)
			{
                this.avatar_id_list = in_avatar_id_list;
                List<AvatarID> list = (from p in this.avatar_id_list
                                                    where p.active == true
                                                    select p).ToList<AvatarID>();
                this.resource_code = string.Format("{0:D2}", list.Count);
                using (List<AvatarID>.Enumerator enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        AvatarID avatarID = enumerator.Current;
                        this.resource_code += avatarID.GetResourceID();
                    }
                }
                // A new entry gets a random file name: a GUID with dashes removed, which is 32
                // characters and matches the log's fixed name width.
                this.cache_file_name = Guid.NewGuid().ToString().Replace("-", string.Empty);
            }

            /// <summary>
            /// Used when an entry is moved for a new outfit, keeping its old file name but taking
            /// the new ids and code.
            /// </summary>
            public AvatarCacheLog(string in_cache_file_name, List<AvatarID> in_avatar_id_list)
			{
                this.avatar_id_list = in_avatar_id_list;
                List<AvatarID> list = (from p in this.avatar_id_list
                                                    where p.active == true
                                                    select p).ToList<AvatarID>();
                this.resource_code = string.Format("{0:D2}", list.Count);
                using (List<AvatarID>.Enumerator enumerator = list.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        AvatarID avatarID = enumerator.Current;
                        this.resource_code += avatarID.GetResourceID();
                    }
                }
                this.cache_file_name = in_cache_file_name;

                return;
            }

            public string GetPath()
            {
                return Path.Combine(CRI.BindModule.installTargetPath, this.cache_file_name);
            }

            private void set(int range)
            {
                for (int i = 0; i < range; i++)
                {
                    AvatarData avatarData = new AvatarData();
                    // Each id is the eight-character chunk after the two-digit count and the
                    // chunks before it.
                    avatarData.SetResourceID(this.resource_code.Substring(2 + i * 8, 8));
                    // An id whose category is beyond the 20 placeholder slots is skipped with a
                    // warning.
                    if (this.avatar_id_list.Count <= avatarData.avatar_category_id)
                    {
                        Debug.LogWarning("Invalid argument.");
                    }
                    else
                    {
                        this.avatar_id_list[avatarData.avatar_category_id] = avatarData;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Callback that MakeTex runs after the picture is ready, whether it came from cache or
        /// from blending.
        /// </summary>
        public delegate void MakeFinish();
    }
}
