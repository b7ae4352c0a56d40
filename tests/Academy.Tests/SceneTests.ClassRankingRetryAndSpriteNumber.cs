using System.Reflection;
using Academy.ClassRoom;
using Academy.Common;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// The class ranking's retry after a failed request and a fixed-width sprite number, on the
	/// set-up of SceneTests.
	/// </summary>
	public partial class SceneTests
	{
		// ---- class room ----

		/// <summary>Hands the state its request's reply as the request would.</summary>
		static void Reply(ClassRoomState in_state, BaseAPIResponse in_response)
		{
			typeof(FSM.StateMachine<ClassRoomState>.StateModule).GetMethod("RequestCallBack", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(in_state.mainState, new object[] { in_response });
		}

		[Fact]
		public void ClassRankingRetriedAfterAFailedRequestGivesTheInputBack()
		{
			ClassRoomController controller = Make<ClassRoomController>(null, false);
			typeof(ClassRoomController).GetProperty("ranking").SetValue(controller, Make<ClassRoomRanking>(null, false));
			Set(system_, "scene_controller_", controller);
			Set(system_, "header_", Make<Header.Header>());
			ClassRoomState state = Make<ClassRoomState>(null, false);
			Set(state, "controller_", controller);
			typeof(ClassRoomState).GetProperty("owner").SetValue(state, state);
			// A button of the screen underneath, on the input layer.
			ButtonTemplate screen_button = Make<ButtonTemplate>();
			Assert.Equal(1, screen_button.flag);

			state.SetState<ClassRoomState.ClassRankingConnectionState>();
			// The connection fails; the error popup's OK sends the request again.
			Reply(state, new BaseAPIResponse { code = -1 });
			RunUntil(() => Get<Popup.Popup>(GameSystem.popup_manager, "popup_") != null);
			Popup.Popup popup = Get<Popup.Popup>(GameSystem.popup_manager, "popup_");
			Set(Get<Popup.PopupButton>(popup, "ok_button_"), "popup_", popup);
			Get<Popup.PopupButton>(popup, "ok_button_").Click();
			Assert.IsType<ClassRoomState.ClassRankingConnectionState>(state.mainState);
			Reply(state, new API.ClassClassRnakingData { code = 0, ranks = new System.Collections.Generic.List<API.ClassClassRnakingData.ClassRankingData>() });

			Assert.IsType<ClassRoomState.ClassRankingState>(state.mainState);
			Assert.Equal(1, screen_button.flag);
		}

		// ---- sprite numbers ----

		[Fact]
		public void FixedWidthSpriteNumberPadsAShorterNumberWithZeros()
		{
			// The digits come from the scene's pool.
			FriendScene();
			// A prefab with a three-digit limit and digit sprites named "num_0" to "num_9".
			NumberSprite number = Make<NumberSprite>(n =>
			{
				Set(n, "limit_digit_", 3);
				Set(n, "sprite_name_", "num_");
				Get<Transform>(n, "sprite_obj_").gameObject.AddComponent<UISprite>();
			});

			number.SetNum(120);
			number.SetNum(7);

			Assert.Equal(new[] { "num_7", "num_0", "num_0" }, Get<System.Collections.Generic.List<UISprite>>(number, "num_sprite_").ConvertAll(s => s.spriteName).ToArray());
			Assert.Equal(7, number.GetNum());
		}
	}
}
