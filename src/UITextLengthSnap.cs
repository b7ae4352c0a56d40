/*
 * Resizes a background sprite to fit a label. update sets the sprite to the label's width and
 * height plus offset, never below limit; for example, width 80 plus offset 20 with limit 150 gives
 * 150. With auto snap on, the label is first made pixel-perfect.
 */
using UnityEngine;
using Academy;

public class UITextLengthSnap : MonoBehaviour{

  [SerializeField]
  private bool text_auto_snap = false;
  [SerializeField]
  private UIBasicSprite sprite;

  [SerializeField]
  private UILabel text;
  [SerializeField]
  private Vector2 limit = Vector2.zero;
  [SerializeField]
  private Vector2 offset = Vector2.zero;

  public void update()
  {
    update(text_auto_snap);
  }
  public void update(bool in_text_auto_snap)
  {
    // The flag is stored, so a later parameterless update reuses it.
    text_auto_snap = in_text_auto_snap;
    //文字の長さを全角を基準にして±量からどれだけ増やすかで考える
    //文字設定の幅が一致していない場合は自動調整で長さを合わせる
    if( text_auto_snap ){
      // Resizes the label to its content before the sprite reads its size.
      text.MakePixelPerfect();
    }
    //背景の長さのサイズを設定
    sprite.SetDimensions(
      (int)Mathf.Clamp( (float)(text.width + offset.x), limit.x, (float)int.MaxValue ),
      (int)Mathf.Clamp( (float)(text.height + offset.y), limit.y, (float)int.MaxValue )); 
  }
}
