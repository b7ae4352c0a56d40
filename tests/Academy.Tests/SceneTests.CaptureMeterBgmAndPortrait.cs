using Academy.ArcanaBattle;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The battle's capture meter, a stopped BGM and a portrait whose part files are missing, on
	/// SceneTests's scene set-up.
	/// </summary>
	public partial class SceneTests
	{
		[Fact]
		public void TheCaptureMeterSnapsToTheNewPercent()
		{
			AppGameData.temporary.arcana_battle_container = new GameData.ArcanaBattleContainer();
			BattleMeter meter = Make<BattleMeter>();
			MeterBase capture = Get<MeterBase>(meter, "capture_meter_");
			// A meter without a curve eases by MoveTowards.
			Set(capture, "anima_curve_", null);
			RunFrames(2);

			meter.SetCaptureMeter(70);
			RunFrames(1);

			Assert.Equal(70f, capture.current_value, 1);
			Assert.Equal(0.7f, capture.meter_sprite.fillAmount, 2);
		}

		[Fact]
		public void ABgmStoppedMidPlayIsFreeToPlayAgain()
		{
			CRI.AtomAudioMixer bgm = CRI.AtomAudioPlayer.GetBGMMixer();
			bgm.Play("se", "bell");
			// As the battle's arcana select fades the BGM out and stops it.
			bgm.AttachFader();
			bgm.SetFadeOutTime(1000, 0);
			bgm.Stop();
			RunFrames(3);

			// The title plays its BGM only on a mixer that is not still marked playing.
			Assert.Equal(CRI.AtomAudioMixer.PlayStatus.PlayEnd, bgm.isPlaying);
		}

		[Fact]
		public void APortraitWhosePartFilesAreMissingStillShowsAndFreesItsLoadingSlot()
		{
			for (int i = 0; i < 4; i++)
			{
				BustupMix bustup = Make<BustupMix>();
				bustup.LoadingTex(0f);
				bustup.StartCoroutine(bustup.SetBustup(new Bustup { sex = 1, faceId = "901", hairId = "902",
					accessoryEyeId = string.Empty, accessoryHairId = string.Empty, accessoryMouthId = string.Empty }));
				RunUntil(() => Get<UITexture>(bustup, "texture").alpha == 1f, 5);

				// Only three portraits load at once, so a fourth shows only if the others gave back their slots.
				Assert.Equal(1f, Get<UITexture>(bustup, "texture").alpha);
				Assert.False(Get<UISprite>(bustup, "loading_tex").gameObject.activeSelf);
			}
		}
	}
}
