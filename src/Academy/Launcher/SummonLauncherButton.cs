/*
 * Picks at most one summon badge from item counts and the gacha costs in user info. The ticket
 * badge wins whenever tickets cover the normal-gacha cost; otherwise the moon badge shows if moon
 * shards cover the Artemis-gacha cost. The amethyst badge is hidden in every branch.
 */
using UnityEngine;
using Academy.UI;
using Academy.Common;

namespace Academy.Launcher
{
  /// <summary>
  /// 召喚用のランチャボタン、召喚できそうな枠の表示を上げる
  /// </summary>
  public class SummonLauncherButton : MonoBehaviour
  {
    //召喚出来るよバッジ
    [SerializeField]
    private GameObject moon_badge_obj_ = null;

    //チケットガチャが使えますバッジ
    [SerializeField]
    private GameObject ticket_badge_obj_ = null;

    //　放り込まれている場合はバッジを使用
    [SerializeField]
    private BadgeNum amethyst_badg_ = null;

    /// <summary>
    /// 召喚可能状態を表示する。
    /// </summary>
    /// <param name="user_info_data"></param>
    public void SummonBadgeSet(API.UserInfoDataList user_info_data)
    {
      // Example: 1 ticket against a cost of 1 shows only the ticket badge, even if shards would
      // also cover the moon cost.
      if (GameSystem.user.item_data.summon_ticket >= user_info_data.ticketNormalGacha)
      {
        this.moon_badge_obj_.SetActive(false);
        this.ticket_badge_obj_.SetActive(true);
        this.amethyst_badg_.BadgeActiveSet(false);
      }
      else if (GameSystem.user.item_data.moon_shard >= user_info_data.moonFragmentArtemisGacha)
      {
        this.moon_badge_obj_.SetActive(true);
        this.ticket_badge_obj_.SetActive(false);
        this.amethyst_badg_.BadgeActiveSet(false);
      }
      else
      {
        this.moon_badge_obj_.SetActive(false);
        this.ticket_badge_obj_.SetActive(false);
        this.amethyst_badg_.BadgeActiveSet(false);
      }
    }

    public void SetAtlasFromName()
    {
      // Objects without a UISprite are skipped; the amethyst badge is not touched here.
      UISprite sprite = this.moon_badge_obj_.GetComponent<UISprite>();
      if (null != sprite)
      {
        sprite.SetAtlasFromName();
      }

      sprite = this.ticket_badge_obj_.GetComponent<UISprite>();
      if (null != sprite)
      {
        sprite.SetAtlasFromName();
      }
    }
  }
}
