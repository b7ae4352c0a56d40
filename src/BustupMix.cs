/*
 * Builds a character bust-up portrait by layering PNG part textures on a shader material that a
 * UITexture displays. SetBustup waits for one of the limited loading slots, builds file names from
 * a Bustup record, and loads each missing texture through a bind module into a static cache shared
 * by every instance. It then assigns the textures and accessory switches to the material and makes
 * the portrait visible. The cache, the loading-slot list and the enabled-instance list are all
 * static, and the cache is destroyed when the last enabled instance is disabled. Awake creates the
 * material, so it must run before SetBustup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BustupMix : MonoBehaviour
{
  public const int W = 150;
  public const int H = 214;

  /// <summary>
  /// 描画用シェーダー名
  /// </summary>
  const string BustupShader = "Avatar/BustupMix";

  /// <summary>
  /// アルファ値取得専用テクスチャのコンテナ内登録名
  /// </summary>
  const string AlphaTex = "alpha_tex";

  /// <summary>
  /// 一度に読み込みをしていい最大数
  /// </summary>
  const float MultLoadingMax = 3f;


  /// <summary>
  /// The fields are sex, two-digit category, part id and suffix; for example sex 1, category 2,
  /// hairId "005" and Back give "102005_back.png".
  /// </summary>
  const string TexFileNameFormat = "{0}{1:00}{2}{3}.png";
  /// <summary>
  /// Gives float property names such as "_acce_eye_switch", which turn an accessory layer on (1) or
  /// off (0).
  /// </summary>
  const string MatSwitchName = "{0}_switch";

  /// <summary>
  /// These names are also the material's texture property names passed to SetTexture.
  /// </summary>
  const string Body = "_body";
  const string Face = "_face";
  const string Front = "_front";
  const string Back = "_back";

  const string Acce_Eye = "_acce_eye";
  const string Acce_Hair = "_acce_hair";
  const string Acce_Mouth = "_acce_mouth";


  //------------------------------
  MonoBehaviour mono_;

  /// <summary>
  /// バストアップ用専用シェーダーマテリアル
  /// </summary>
  Material material_;

  CRI.BindModule bind_;
  [SerializeField]
  Bustup bustup_;
  [SerializeField]
  int depth = 1;
  [SerializeField]
  int size_w = 150;
  [SerializeField]
  int size_h = 214;

  [SerializeField]
  UITexture texture;
  [SerializeField]
  UISprite loading_tex;

  [SerializeField]
  string tex_body;
  [SerializeField]
  string tex_face;
  [SerializeField]
  string tex_front;
  [SerializeField]
  string tex_back;
  [SerializeField]
  string tex_acce_eye;
  [SerializeField]
  string tex_acce_hair;
  [SerializeField]
  string tex_acce_mouth;

  /// <summary>
  /// Instances that currently hold one of the limited loading slots.
  /// </summary>
  static List<Object> current_loading_obj = new List<Object>();
  /// <summary>
  /// Enabled instances; when this list becomes empty the shared cache is cleared.
  /// </summary>
  static List<Object> current_obj = new List<Object>();
  /// <summary>
  /// Cache of textures keyed by file name; a null value marks a name whose load has not finished.
  /// </summary>
  static Dictionary<string, Texture2D> container = new Dictionary<string, Texture2D>();

  public static void ContainerClear()
  {
    // Destroys every cached texture, including the alpha placeholder.
    foreach (Texture2D t in container.Values)
      Destroy(t);

    container.Clear();
  }

  /// <summary>
  /// バストアップ機能：使用時は基本的にこちらを使用して良い
  /// </summary>
  public IEnumerator SetBustup(MonoBehaviour mono, Bustup in_bustup)
  {
    mono_ = mono;
    // The given behaviour hosts this coroutine and, through mono_, every nested load.
    yield return mono_.StartCoroutine(SetBustup(in_bustup));
  }

  public IEnumerator SetBustup(Bustup in_bustup)
  {
    if (mono_ == null)
      mono_ = this;

    // Polls once per frame until a loading slot is free.
    while (!LoadingStart())
      yield return null;

    if (!container.ContainsKey(AlphaTex))
    {
      // A transparent 1x1 texture resized to W by H, used as the material's main texture.
      var alpha_tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
      alpha_tex.SetPixel(0, 0, new Color(1, 1, 1, 0));
      alpha_tex.Resize(W, H);
      container.Add(AlphaTex, alpha_tex);
    }

    bustup_ = in_bustup;
    // Front and back hair share category 2 and differ only by the "_back" suffix.
    tex_body = GetTexName(0, bustup_.body);
    tex_face = GetTexName(1, bustup_.faceId);
    tex_front = GetTexName(2, bustup_.hairId);
    tex_back = GetTexName(2, bustup_.hairId, Back);
    tex_acce_eye = GetTexName(18, bustup_.accessoryEyeId);
    tex_acce_hair = GetTexName(19, bustup_.accessoryHairId);
    tex_acce_mouth = GetTexName(11, bustup_.accessoryMouthId);
    // Sets the placeholder as the main texture.
    material_.mainTexture = container[AlphaTex];

    yield return mono_.StartCoroutine(LoadTex());

    SetTexture();

    if (loading_tex != null)
      loading_tex.gameObject.SetActive(false);

    Refresh();

    // Alpha stays 0 from Awake or LoadingTex until the textures have been assigned.
    texture.alpha = 1;

    LoadingEnd();
  }

  public void Refresh()
  {
    // Turns the widget off and on, then marks it changed; any exception from MarkAsChanged is
    // ignored.
    texture.enabled = false;
    texture.enabled = true;

    try
    {
      texture.MarkAsChanged();
    }
    catch
    {
    }
  }

  /// <summary>
  /// テクスチャ貼り付け
  /// </summary>
  public void SetTexture()
  {
    //アクセサリのパーツ配置がありえないのでスイッチに設定
    material_.SetFloat(string.Format(MatSwitchName, Acce_Mouth), 0);
    // All switches are reset first, so accessories from an earlier Bustup stay hidden unless this
    // one sets them.
    material_.SetFloat(string.Format(MatSwitchName, Acce_Eye), 0);
    material_.SetFloat(string.Format(MatSwitchName, Acce_Hair), 0);

    // A part that failed to load has no cache entry, so null is bound for it.
    material_.SetTexture(Body, GetCachedTex(tex_body));
    material_.SetTexture(Face, GetCachedTex(tex_face));
    material_.SetTexture(Front, GetCachedTex(tex_front));
    material_.SetTexture(Back, GetCachedTex(tex_back));

    if (bustup_.accessoryMouthId != string.Empty)
      SetAcceTex(Acce_Mouth, tex_acce_mouth);

    if (bustup_.accessoryEyeId != string.Empty)
      SetAcceTex(Acce_Eye, tex_acce_eye);

    if (bustup_.accessoryHairId != string.Empty)
      SetAcceTex(Acce_Hair, tex_acce_hair);
  }

  /// <summary>
  /// Returns null for a null name or an unknown name.
  /// </summary>
  private static Texture2D GetCachedTex(string tex_name)
  {
    Texture2D tex;
    return tex_name != null && container.TryGetValue(tex_name, out tex) ? tex : null;
  }

  /// <summary>
  /// アクセサリの場合はスイッチの切り替えも行う
  /// </summary>
  void SetAcceTex(string parts, string tex_name)
  {
    //テクスチャ存在チェック
    if (!container.ContainsKey(tex_name) || container[tex_name] == null)
    {
      // A missing or still-null texture leaves this accessory switched off.
      material_.SetFloat(string.Format(MatSwitchName, parts), 0);
      return;
    }

    material_.SetFloat(string.Format(MatSwitchName, parts), 1);
    material_.SetTexture(parts, container[tex_name]);
  }

  IEnumerator LoadTex()
  {
    // Parts load one after another; an accessory loads only when its id is not empty.
    yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_body));
    yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_face));
    yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_front));
    yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_back));
    if (bustup_.accessoryEyeId != string.Empty)
      yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_acce_eye));
    if (bustup_.accessoryHairId != string.Empty)
      yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_acce_hair));
    if (bustup_.accessoryMouthId != string.Empty)
      yield return mono_.StartCoroutine(LoadTex(mono_, bind_, tex_acce_mouth));
  }

  IEnumerator LoadTex(MonoBehaviour mono, CRI.BindModule bind_, string tex_name)
  {
    // A non-null cached texture ends the load at once; otherwise the name is reserved with null.
    if (!container.ContainsKey(tex_name))
    {
      container.Add(tex_name, null);
    }
    if (container[tex_name] != null)
      yield break;

    // Falls back to the global binder when no bind module is given.
    bind_ = bind_ ?? global::Academy.GameSystem.binder;
    yield return mono.StartCoroutine(bind_.LoadFile(mono, tex_name));

    // When the file was not produced, the entry is removed, so GetCachedTex returns null and a
    // later call tries again.
    if (!bind_.load_files.ContainsKey(tex_name))
    {
      container.Remove(tex_name);
      yield break;
    }
    //存在すればキャッシュ保存
    container[tex_name] = new Texture2D(1, 1, TextureFormat.ARGB32, false);
    // LoadImage replaces the 1x1 texture with the decoded PNG at its own size; the raw bytes are
    // then released from the bind module.
    container[tex_name].LoadImage(bind_.load_files[tex_name]);
    bind_.RemoveFile(tex_name);
  }

  /// <summary>
  /// テクスチャファイル名
  /// </summary>
  private string GetTexName(int category, string tex_name, string add_str = "")
  {
    return string.Format(TexFileNameFormat, bustup_.sex, category, tex_name, add_str);
  }

  void Awake()
  {
    // Each instance gets its own material, which OnDestroy destroys.
    material_ = new Material(Shader.Find(BustupShader));
    texture.material = material_;
    texture.SetDimensions(size_w, size_h);
    // Hidden until SetBustup finishes.
    texture.alpha = 0;
    texture.depth = depth;
  }

  /// <summary>
  ///  ローディング用テクスチャがあればそれを表示
  /// </summary>
  public void LoadingTex(float loading_icon_y = -15)
  {
    //何かしらで編集されていたら
    texture.alpha = 0;

    // The portrait is hidden even when there is no loading sprite.
    if (loading_tex == null)
      return;

    loading_tex.depth = depth;
    loading_tex.SetDimensions(size_w, size_h);
    // Moves to the widget's world position, then sets local y to the offset (default -15).
    loading_tex.transform.position = transform.position;
    var pos = loading_tex.transform.localPosition;
    pos.y = loading_icon_y;
    loading_tex.transform.localPosition = pos;

    loading_tex.gameObject.SetActive(true);
  }

  void OnEnable()
  {
    current_obj.Add(this);
  }

  void OnDisable()
  {
    // Stopping mid-load must also free the loading slot, or other instances would wait on it.
    StopAllCoroutines();
    LoadingEnd();
    current_obj.Remove(this);

    // The last disabled instance clears the shared cache.
    if (current_obj.Count == 0)
      ContainerClear();
  }

  void OnDestroy()
  {
    Destroy(material_);
    UIDrawCall.ReleaseInactive();
  }

  void OnApplicationQuit()
  {
  }

  /// <summary>
  /// ローディング開始：同時読み込み数管理
  /// </summary>
  bool LoadingStart()
  {
    // Removes destroyed instances, which compare equal to null under Unity's rules, so their slots
    // are freed.
    current_loading_obj.RemoveAll(obj => obj == null);
    // Allows at most three instances to load at the same time.
    if (current_loading_obj.Count < MultLoadingMax)
    {
      current_loading_obj.Add(this);
      return true;
    }
    else
    {
      return false;
    }
  }

  void LoadingEnd()
  {
    if (current_loading_obj.Contains(this))
      current_loading_obj.Remove(this);
  }
}

[System.Serializable]
public class Bustup
{
  public string body = "00000";
  public int sex;
  public string faceId;
  public string hairId;
  public string accessoryEyeId;
  public string accessoryHairId;
  public string accessoryMouthId;

  public override string ToString()
  {
    // Puts every field on one line for display.
    return string.Format("性別：{0}　体：{1}　顔：{2}　髪：{3} アクセ：{4}　アクセ：{5}　アクセ：{6}", sex, body, faceId, hairId, accessoryEyeId, accessoryHairId, accessoryMouthId);
  }
}
