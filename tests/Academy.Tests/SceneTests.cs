/*
 * Scene scripts are tested here by building their components under an inactive root, filling every
 * empty serialized reference by reflection with a child object, and then stepping the engine frame
 * by frame with EngineLoop.RunFrame. The constructor installs a fresh GameSystem singleton with
 * its parts, a popup manager, game texts and sound data, and points ACADEMY_HOME at a folder
 * unique to the test. Make, Wire and Create do the building: Make holds the root inactive while
 * Wire and Create fill references and the test's own setup runs, and activating the root
 * afterwards starts the components. Get, Set and Field reach private fields by name, and Dispose
 * destroys every root Make recorded, clears the singleton and restores the environment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Academy.Boot;
using Academy.CharacterMakeing;
using Academy.ClassRoom;
using Academy.Common;
using Academy.MyRecord;
using Academy.MyRoom;
using Academy.Shop;
using Academy.SpecialEvent;
using Academy.Title;
using Academy.UI;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
	/// <summary>
	/// Boot, title, character making, my room, class room, friends, records and shop,
	/// through the scenes' own scripts. Each test gets its own save folder and a GameSystem with the
	/// scene manager, fade, buttons and popups a scene finds; a screen object is built as its prefab
	/// stands, each serialized reference it leaves empty filled with a child object.
	/// </summary>
	public partial class SceneTests : IDisposable
	{
		/// <summary>
		/// Each entry is a scene, a tag and a text, and the constructor loads them all. The record
		/// texts are format strings, so rank 25 reads "No.25" and rank 76 reads "Last-24". The two
		/// Friend texts are what the friend search popups show.
		/// </summary>
		const string kTexts = @"[{""scene"":""MyRecord"",""tag"":""MYRECORD_RANK_TEXT_01"",""text"":""No.{0}""},
{""scene"":""MyRecord"",""tag"":""MYRECORD_RANK_TEXT_02"",""text"":""Last-{0}""},
{""scene"":""MyRecord"",""tag"":""MYRECORD_RANK_TEXT_09"",""text"":""{0}: {1}/{2}({3})-{4}/{5}({6})""},
{""scene"":""Friend"",""tag"":""FRIEND_TEXT_04"",""text"":""too long""},{""scene"":""Friend"",""tag"":""FRIEND_TEXT_05"",""text"":""too short""},
{""scene"":""CharacterMake"",""tag"":""-"",""text"":""""},{""scene"":""Event"",""tag"":""EVENT_TICKET_CONSUME_FMT"",""text"":""{0}x{1}""},{""scene"":""ClassRoom"",""tag"":""-"",""text"":""""}]";
		/// <summary>
		/// Two cues on one sheet. The constructor passes them with kSounds, which maps two sound
		/// names onto them, and the prophecy popup loads kCues again with its own sound list.
		/// </summary>
		const string kCues = @"[{""sheet_name"":""se"",""cue_name"":""bell""},{""sheet_name"":""se"",""cue_name"":""drum""}]";
		const string kSounds = @"[{""sheet_name"":""COMMON_ALERT_BELL"",""cue_name"":""bell""},{""sheet_name"":""PROPHECY_DRUMROLL"",""cue_name"":""drum""}]";
		/// <summary>
		/// DeclaredOnly returns only the fields a type declares itself, so Wire and Field walk the
		/// base types themselves to reach inherited fields.
		/// </summary>
		const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>
		/// A Guid gives every test instance its own folder, so saves from one test never show up in
		/// another. The banner test builds its CDN folder inside it.
		/// </summary>
		readonly string home_ = Path.Combine(Path.GetTempPath(), "academy_jobtestA_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// This is read in the field initializer, before the constructor overwrites the variable,
		/// so Dispose can put back whatever was there. When it was unset this is null, and
		/// restoring null removes the variable again.
		/// </summary>
		readonly string old_home_ = Environment.GetEnvironmentVariable("ACADEMY_HOME");
		/// <summary>
		/// Make records each root here, and Dispose destroys them all.
		/// </summary>
		readonly List<GameObject> roots_ = new List<GameObject>();
		readonly GameSystem system_;
		/// <summary>
		/// This time is taken once per test, so every schedule Schedule builds and every reminder
		/// check measures from the same instant.
		/// </summary>
		readonly long now_ = TimeUtility.Now();

		#region set-up

		/// <summary>
		/// ACADEMY_HOME is set first so every later step of the set-up works in this test's folder.
		/// </summary>
		public SceneTests()
		{
			Environment.SetEnvironmentVariable("ACADEMY_HOME", home_);
			GameTextBank.GameTextList.Load(kTexts);
			// AppGameData is created only once per process. Its temporary data is replaced on
			// every run so flags such as is_maintenance do not leak from one test into the next.
			if (AppGameData.instance == null) new GameObject("AppGameData").AddComponent<AppGameData>().Initialize();
			AppGameData.instance.temporary_ = new Temporary();
			// The ACF is registered only once, but the sound data is reloaded each time because
			// some tests load their own.
			if (!CRI.AtomAudioPlayer.isInit) CRI.AtomAudioPlayer._registerAcf(null, "test.acf");
			CRI.AtomAudioPlayer.SetSoundData(kCues, kSounds, "[]");

			// The static instance_ is set by reflection so GameSystem's static accessors return
			// this object. Dispose sets it back to null.
			system_ = new GameObject("GameSystem").AddComponent<GameSystem>();
			typeof(GameSystem).GetField("instance_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, system_);
			Set(system_, "user_", new UserParameter());
			GameSystem.user.fix_data.name = "player";
			// Each part goes to the GameSystem field of its type.
			foreach (object part in new object[] { new GameSystem.DebugCommand(), new UnityLocalNotification(), new CRI.BindModule(), Make<ButtonController>(),
				Make<FadeController>(), Make<Tutorial.TutorialContrller>(), Make<SceneManager>() })
			{
				// A part lands in the first GameSystem field whose type equals the part's exact
				// type; a field of a base type does not match. When no field matches, Find returns
				// null and SetValue throws, which stops the constructor.
				Array.Find(typeof(GameSystem).GetFields(kAll), f => f.FieldType == part.GetType()).SetValue(system_, part);
			}
			// This popup is never awakened. It is the template the pool spawns from, and its
			// slider and text panel get the components it expects there.
			Popup.Popup popup = Make<Popup.Popup>(p =>
			{
				Get<Transform>(p, "slider_").gameObject.AddComponent<UISlider>();
				Get<UIPanel>(p, "text_panel_").gameObject.AddComponent<UIScrollView>();
			}, false);
			// The manager spawns popups from its SpawnPool using the template above. PopupText
			// reads the text of whichever popup the manager currently holds in popup_.
			Set(system_, "popup_manager_", Make<Popup.PopupManager>(m =>
			{
				Set(m, "pool_", m.gameObject.AddComponent<PathologicalGames.SpawnPool>());
				Set(m, "spawn_obj_", new List<Transform> { popup.transform });
			}));
			// Two frames pass so the freshly activated set-up objects have run before a test acts.
			RunFrames(2);
		}

		/// <summary>
		/// The roots are destroyed before the GameSystem they may refer to, and then the singleton
		/// is cleared.
		/// </summary>
		public void Dispose()
		{
			foreach (GameObject root in roots_) UnityEngine.Object.DestroyImmediate(root);
			UnityEngine.Object.DestroyImmediate(system_.gameObject);
			typeof(GameSystem).GetField("instance_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Environment.SetEnvironmentVariable("ACADEMY_HOME", old_home_);
			// Directory.Delete throws DirectoryNotFoundException, an IOException, when nothing
			// created the folder, so that case and a locked file are both ignored.
			try { Directory.Delete(home_, true); } catch (IOException) { }
		}

		/// <summary>
		/// Builds T with its empty serialized references filled (six of each list), then the caller's
		/// settings, then Awake, unless the object only stands in as a holder of references.
		/// </summary>
		T Make<T>(Action<T> in_setup = null, bool in_awake = true) where T : Component
		{
			// The root starts inactive so that adding the component does not yet run Awake.
			GameObject root = new GameObject(typeof(T).Name);
			root.SetActive(false);
			// The root is recorded before wiring, so Dispose still removes it even if wiring
			// throws.
			roots_.Add(root);
			T component = root.AddComponent<T>();
			Wire(component, root.transform, 0);
			if (in_setup != null) in_setup(component);
			// Activating the root runs Awake only now, after the references are filled and
			// in_setup has run. With in_awake false the object stays inactive and only holds
			// references.
			root.SetActive(in_awake);
			return component;
		}

		/// <summary>
		/// Wire walks from the runtime type up to MonoBehaviour or object and fills only the fields
		/// Unity would serialize, meaning public or [SerializeField] and not [NonSerialized]. Each
		/// nested object is wired one level deeper, and from depth 6 on nothing is filled, which
		/// stops reference cycles. For example, a component at depth 0 gets a child component at
		/// depth 1, that one gets its own children at depth 2, and so on.
		/// </summary>
		static void Wire(object in_target, Transform in_at, int in_depth)
		{
			for (Type type = in_target.GetType(); in_depth < 6 && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(kAll))
				{
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))) continue;
					Type field_type = field.FieldType;
					object value = field.GetValue(in_target);
					Type element = field_type.IsArray ? field_type.GetElementType()
						: field_type.IsGenericType && field_type.GetGenericTypeDefinition() == typeof(List<>) ? field_type.GetGenericArguments()[0] : null;
					if (element != null)
					{
						// A list or array that already holds items keeps them untouched.
						if (value != null && ((ICollection)value).Count > 0) continue;
						// An array is created with six empty slots; a List is created empty and
						// grows with Add.
						IList list = field_type.IsArray ? (IList)Array.CreateInstance(element, 6) : (IList)Activator.CreateInstance(field_type);
						// Each element becomes a child named after the field and its index, for
						// example "items_0" to "items_5". The first element Create cannot make
						// drops the whole list, and the field keeps its old value.
						for (int i = 0; i < 6 && list != null; i++)
						{
							object item = Create(element, in_at, field.Name + i, in_depth);
							if (item == null) list = null;
							else if (field_type.IsArray) list[i] = item;
							else list.Add(item);
						}
						if (list != null) field.SetValue(in_target, list);
					}
					else if (value == null || (value is UnityEngine.Object && (UnityEngine.Object)value == null))
					{
						// The null check also uses Unity's overloaded ==, so a destroyed object
						// counts as empty. Create may return null, and in that case the field
						// simply stays null.
						field.SetValue(in_target, Create(field_type, in_at, field.Name, in_depth));
					}
					else if (field_type.IsClass && field_type.IsDefined(typeof(SerializableAttribute), false) && !(value is UnityEngine.Object) && !(value is string))
					{
						// A [Serializable] class instance that already exists, not a Unity object
						// or a string, is filled in place one level deeper.
						Wire(value, in_at, in_depth + 1);
					}
				}
			}
		}

		/// <summary>
		/// Create returns a child GameObject, its Transform, a new component on a fresh child, or a
		/// new [Serializable] class instance. Anything it cannot make comes back as null.
		/// </summary>
		static object Create(Type in_type, Transform in_parent, string in_name, int in_depth)
		{
			if (in_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(in_type))
			{
				// A state machine runs a scene, so a test builds the one it drives itself.
				if (in_type.IsAbstract || in_type.ContainsGenericParameters || in_type == typeof(MonoBehaviour) || in_type == typeof(Component) || in_type == typeof(Behaviour)) return null;
				// The whole base chain is checked, so a state machine derived through several
				// classes is skipped too.
				for (Type type = in_type; type != null; type = type.BaseType)
				{
					if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FSM.StateMachine<>)) return null;
				}
				// The child sits under the inactive root, so a component added to it waits for its
				// Awake along with the rest.
				GameObject child = Child(in_name, in_parent);
				if (in_type == typeof(GameObject)) return child;
				if (in_type == typeof(Transform)) return child.transform;
				Component component = child.AddComponent(in_type);
				Wire(component, child.transform, in_depth + 1);
				return component;
			}
			// Structs, strings, interfaces and classes without [Serializable] or a parameterless
			// constructor return null, and their fields are left as they are.
			if (!in_type.IsClass || !in_type.IsDefined(typeof(SerializableAttribute), false) || in_type.GetConstructor(Type.EmptyTypes) == null) return null;
			object instance = Activator.CreateInstance(in_type);
			Wire(instance, in_parent, in_depth + 1);
			return instance;
		}

		/// <summary>
		/// The parent is set after construction, and the child keeps the given name so tests can
		/// find it.
		/// </summary>
		static GameObject Child(string in_name, Transform in_parent)
		{
			GameObject child = new GameObject(in_name);
			child.transform.parent = in_parent;
			return child;
		}

		/// <summary>
		/// Field searches the most-derived type first, so a field that shadows one in a base class
		/// wins, and private fields of base classes are still found. A name that is found nowhere
		/// throws ArgumentException carrying that name.
		/// </summary>
		static FieldInfo Field(object in_target, string in_name)
		{
			for (Type type = in_target.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(in_name, kAll);
				if (field != null) return field;
			}
			throw new ArgumentException(in_name);
		}

		static void Set(object in_target, string in_name, object in_value) { Field(in_target, in_name).SetValue(in_target, in_value); }
		/// <summary>
		/// The cast also unboxes value fields, as in Get&lt;bool&gt;. When the type is wrong the
		/// cast throws InvalidCastException.
		/// </summary>
		static T Get<T>(object in_target, string in_name) { return (T)Field(in_target, in_name).GetValue(in_target); }
		static string Text(object in_target, string in_name) { return Get<UILabel>(in_target, in_name).text; }
		/// <summary>
		/// Shown accepts a field that holds either a GameObject or a Component. It checks
		/// activeSelf, so an object switched on under an inactive parent still counts as shown. A
		/// null field throws.
		/// </summary>
		static bool Shown(object in_target, string in_name)
		{
			object value = Field(in_target, in_name).GetValue(in_target);
			return (value as GameObject ?? ((Component)value).gameObject).activeSelf;
		}
		/// <summary>
		/// The popup's text label is read through the manager's current popup.
		/// </summary>
		static string PopupText() { return Text(Get<Popup.Popup>(GameSystem.popup_manager, "popup_"), "text_"); }

		/// <summary>
		/// Each call runs exactly in_count engine frames and does not sleep between them.
		/// </summary>
		static void RunFrames(int in_count)
		{
			for (int i = 0; i < in_count; i++) EngineLoop.RunFrame();
		}

		#endregion

		// ---- boot ----

		BootState Boot()
		{
			// Boot builds the boot state with its maintenance notice and its terms panel hidden
			// beforehand, so the tests see only what the state itself turns on.
			return Make<BootState>(b =>
			{
				// Start would send the connect request; the tests hand the state its reply instead.
				b.enabled = false;
				Get<Maintenance>(b, "maintenance").gameObject.SetActive(false);
				Get<GameObject>(b, "ues_rule").SetActive(false);
			});
		}

		/// <summary>Hands the connect state a server reply as the request's callback does.</summary>
		static void Reply(BootState in_boot, int in_code, int in_maintenance = 0)
		{
			// Reply fills only the code and the maintenance flag; every other field of the
			// response keeps its default.
			BaseAPIResponse response = new BaseAPIResponse { code = in_code, maintenance = in_maintenance };
			BootState.ConnectServerSelect state = new BootState.ConnectServerSelect { state_machine = in_boot };
			// RequestCallBack is a non-public method declared on StateModule, so it is looked up
			// on that type and not on ConnectServerSelect.
			typeof(FSM.StateMachine<BootState>.StateModule).GetMethod("RequestCallBack", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(state, new object[] { response });
		}

		[Fact]
		public void BootShowsTheTermsToANewPlayerAndSendsEveryoneOnToTheTitle()
		{
			BootState first = Boot();
			Reply(first, 0);
			RunFrames(2);

			// With no game data saved, a code of 0 leads to the terms.
			Assert.IsType<BootState.UseRuleState>(first.mainState);
			Assert.True(Shown(first, "ues_rule"));
			Assert.False(GameConfig.IsGameData());
			// Tapping "yes" on the terms saves the game data, and 90 frames later the scene has
			// moved to the title.
			Get<DecisionButton>(first, "button_yes").SendMessage("OnClick");
			RunFrames(90);
			Assert.True(GameConfig.IsGameData());
			Assert.Equal((int)SceneName.Title, GameSystem.scene_manager.current_scene_id);

			// With the game data saved, the next boot goes straight on.
			GameSystem.scene_manager.current_scene_id = (int)SceneName.Boot;
			BootState again = Boot();
			Reply(again, 0);
			// The second boot reaches MainState straight after the reply, without running a frame.
			Assert.IsType<BootState.MainState>(again.mainState);
			RunFrames(90);
			Assert.Equal((int)SceneName.Title, GameSystem.scene_manager.current_scene_id);
		}

		[Fact]
		public void BootStopsForMaintenanceAndShowsAFailedConnectionAsABootError()
		{
			// Each case gets its own boot state, so the three replies cannot disturb one another.
			BootState flagged = Boot(), closed = Boot(), failed = Boot();
			Reply(flagged, 0, 1);
			Reply(closed, -3);
			Reply(failed, -1);

			Assert.True(Shown(flagged, "maintenance"));
			// With the maintenance flag set, no state is entered at all.
			Assert.Null(flagged.mainState);
			Assert.True(Shown(closed, "maintenance"));
			Assert.False(Shown(failed, "maintenance"));
			RunFrames(70);
			// After the frames, a code of -1 shows the boot error message from the error list.
			Assert.Equal(API.ErrorCodeList.ErrorCodeMessage(API.ErrorCodeList.codeErrorBoot), PopupText());
			// Any other code is shown as it is.
			Reply(Boot(), 500);
			Assert.Contains("500", PopupText());
		}

		// ---- title ----

		TitleState Title()
		{
			// The scene controller's Start loads the whole scene, so only its references are used.
			Set(system_, "scene_controller_", Make<TitleController>(null, false));
			// Title builds the title state with its maintenance notice and data panel hidden, so
			// only what the state turns on is visible.
			return Make<TitleState>(t =>
			{
				Get<Maintenance>(t, "maintenance_").gameObject.SetActive(false);
				Get<GameObject>(t, "data_cons_").SetActive(false);
			});
		}

		[Fact]
		public void TitleWaitsOnTheFirstLaunchThenWiresItsMenuAndTheDataMenuReturnsToIt()
		{
			TitleState title = Title();
			RunFrames(60);

			// After 60 frames the title is still starting up, and the menu button has no delegate
			// yet.
			Assert.IsType<TitleState.InitState>(title.mainState);
			Assert.Null(Get<ButtonTemplate>(title, "title_button_").GetDelegate());
			RunFrames(70);
			Assert.IsType<TitleState.MainState>(title.mainState);
			Assert.NotNull(Get<ButtonTemplate>(title, "title_button_").GetDelegate());
			// By 130 frames the menu is wired, and the first launch has been recorded in
			// PlayerPrefs.
			Assert.Equal(1, PlayerPrefs.GetInt("GLogin"));

			Get<ButtonTemplate>(title, "inheriting_button_").CallDelegate();
			Assert.IsType<TitleState.DataState>(title.mainState);
			Assert.True(Shown(title, "data_cons_"));
			// Cancel goes back through the start, which no longer waits once the launch is known.
			Get<ButtonTemplate>(title, "cancel_button_").CallDelegate();
			Assert.IsType<TitleState.MainState>(title.mainState);
			Assert.False(Shown(title, "data_cons_"));
		}

		[Fact]
		public void TitleUnderMaintenanceShowsTheNoticeAndWiresNoMenu()
		{
			// The flag is set before the title is built, so the title reads it as it starts.
			AppGameData.temporary.is_maintenance = true;
			TitleState title = Title();
			RunFrames(2);

			Assert.IsType<TitleState.MaintenanceState>(title.mainState);
			Assert.True(Shown(title, "maintenance_"));
			Assert.Null(Get<ButtonTemplate>(title, "title_button_").GetDelegate());
		}

		// ---- character making ----

		UserSexAndBirthday SexAndBirthday()
		{
			UserSexAndBirthday step = Make<UserSexAndBirthday>(s =>
			{
				// Only the man button gets a sex type here.
				Set(Get<SelectSexButton>(s, "man_button_"), "sex_type_", CharacterMakeingController.SexType.kMan);
				Get<SetBinderTexture>(s, "binder_texture_bg_").gameObject.AddComponent<UITexture>();
			});
			// The step is prepared with null, and the tests below read its data straight
			// afterwards.
			step.Preparation(null);
			return step;
		}

		[Fact]
		public void CharacterMakingStartsAsAWomanSwitchesSexOnItsButtonsAndNeedsAWholeBirthday()
		{
			UserSexAndBirthday step = SexAndBirthday();
			UserSexAndBirthday.SexAndBirthdayData data = step.sex_and_birthday_data;

			// Sex 2 is the starting value, matching the woman button; the man button gives 1.
			Assert.Equal(2, data.sex);
			Get<SelectSexButton>(step, "man_button_").SendMessage("OnClick");
			Assert.Equal(1, data.sex);
			Assert.True(Shown(step, "man_check_"));
			Assert.False(Shown(step, "woman_check_"));
			Get<SelectSexButton>(step, "woman_button_").SendMessage("OnClick");
			Assert.Equal(2, data.sex);
			Assert.False(Shown(step, "man_check_"));

			data.year = 1990;
			data.month = 5;
			// A year and month without a day is still not a whole birthday.
			Assert.False(step.CheckBirthday());
			data.day = 3;
			Assert.True(step.CheckBirthday());
		}

		[Fact]
		public void CharacterMakingCountsAnEditAsAChangeOnlyWhereTheSavedProfileDiffers()
		{
			// The saved profile the controller compares against takes its name and birthday from
			// the user.
			GameSystem.user.parameter.user_name = "Mika";
			GameSystem.user.personal_info.birthday = "2000-01-02";
			CharacterMakeingController maker = Make<CharacterMakeingController>(null, false);
			typeof(CharacterMakeingController).GetProperty("user_sex_and_birthday").SetValue(maker, SexAndBirthday());
			CharacterMakeingController.OldUserBasicInfo saved = maker.old_user_basic_info;
			CharacterMakeingController.CharacterMakeingData now = maker.character_makeing_data;
			UserSexAndBirthday.SexAndBirthdayData birthday = maker.user_sex_and_birthday.sex_and_birthday_data;
			// The worked values: face 12345600 and 12345699 share their first six digits, and the
			// eye and hair match, so nothing counts as changed until a field is edited.
			saved.faceId = 12345600; saved.eyeId = 7; saved.hairId = 3; saved.birthday = "2000-01-02";
			now.user_name_ = "Mika"; now.part_face_ = 12345699; now.part_eye_ = 7; now.part_hair_ = 3;
			birthday.year = 2000; birthday.month = 1; birthday.day = 2;

			// The face counts by its first six digits with the eye.
			Assert.False(maker.IsUserBasicInfoChange());
			now.user_name_ = "Miko";
			Assert.True(maker.IsChangeName());
			now.part_eye_ = 8;
			Assert.True(maker.IsChangeFace());
			now.part_hair_ = 4;
			Assert.True(maker.IsChangeHair());
			birthday.day = 3;
			Assert.True(maker.IsChangeUserBirthday(birthday));
			// A first birthday counts once it is whole, even without a saved one to compare.
			GameSystem.user.personal_info.birthday = null;
			saved.birthday = null;
			// With no saved birthday there is nothing to compare, so this reports no change.
			Assert.False(maker.IsChangeUserBirthday(birthday));
			Assert.True(maker.IsFirstBirthdayChange());
			// A month of -1 makes the birthday incomplete, so the first-birthday change no longer
			// counts.
			birthday.month = -1;
			Assert.False(maker.IsFirstBirthdayChange());
		}

		// ---- my room ----

		static int SceneAfter(ButtonTemplate in_button)
		{
			// SceneAfter presses the button, waits 60 frames for the scene change, and returns the
			// scene id it ended on.
			in_button.CallDelegate();
			RunFrames(60);
			return GameSystem.scene_manager.current_scene_id;
		}

		[Fact]
		public void MyRoomMenuBadgesItsCountsAndOpensTheSceneOfEachButton()
		{
			// Finishing the story tutorial is registered before the menu is built, and the story
			// badge is given a count of 3.
			GameSystem.user.user_info.storyBadge = 3;
			GameSystem.tutorial_contrller.RegisterFinishSequence((int)Tutorial.TutorialContrller.TutorialSequence.kStory);
			MyRoomController room = Make<MyRoomController>(null, false);
			room.home_info_data = new API.HomeInformationData { frendBigArcana = new API.FriendInformationData.FriendListData.FriendBigArcana { heldCnt = 150 } };
			MyRoomManager manager = Make<MyRoomManager>(null, false);
			// The manager's scene controller is set through the property on ManagerBase, so the
			// menu reaches the room's home information.
			typeof(ManagerBase<MyRoomController>).GetProperty("scene_controller_").SetValue(manager, room);
			MyRoomButton menu = Make<MyRoomButton>();
			menu.Initialize(manager);
			menu.RefreshBadge();

			BadgeNum[] badges = Get<BadgeNum[]>(menu, "badge_list_");
			Assert.True(badges[(int)MyRoomButton.ButtonType.kStory].gameObject.activeSelf);
			Assert.Equal("3", Text(badges[(int)MyRoomButton.ButtonType.kStory], "badge_num_label_"));
			Assert.False(badges[(int)MyRoomButton.ButtonType.kFriend].gameObject.activeSelf);
			// A held count of 150 is shown as "99", and the friend badge, given no count, stays
			// hidden.
			Assert.Equal("99", Text(badges[(int)MyRoomButton.ButtonType.kFriendBigArcana], "badge_num_label_"));

			ButtonTemplate[] buttons = Get<ButtonTemplate[]>(menu, "button_push_");
			Assert.Equal((int)SceneName.BookShelf, SceneAfter(buttons[(int)MyRoomButton.ButtonType.kStory]));
			Assert.Equal((int)SceneName.Friend, SceneAfter(buttons[(int)MyRoomButton.ButtonType.kFriend]));
			Assert.Equal((int)SceneName.MyRecord, SceneAfter(buttons[(int)MyRoomButton.ButtonType.kResult]));
			Assert.Equal((int)SceneName.Other, SceneAfter(buttons[(int)MyRoomButton.ButtonType.kOther]));
		}

		[Fact]
		public void BannerListsGoOnToTheNextBannerWhenAnImageIsMissingFromTheCdn()
		{
			// The CDN is a local folder holding only the second image of each list.
			string cdn = Path.Combine(home_, "cdn");
			// Only "present.png" exists in the folder, so the first banner of each list cannot
			// load.
			Directory.CreateDirectory(Path.Combine(cdn, "banner"));
			File.WriteAllBytes(Path.Combine(cdn, "banner", "present.png"), new Texture2D(1, 1).EncodeToPNG());
			// The API address is left empty here, and the local folder serves as the CDN.
			GameConfig.SetConnectServer(string.Empty, cdn, 0);
			GameConfig.game_config_data.resourceCode = "0123456789abcdef0123456789abcdef";
			// The cache folders are kept from the first home that asked for them; this test's home gets its own.
			foreach (string folder in new[] { "banner_small_dir_path", "banner_shop_dir_path" }) typeof(PathManager).GetField(folder, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// My room's controller closes the header's balloon when it goes.
			Set(system_, "header_", Make<Header.Header>());
			// The room is awakened and registers its pool before it becomes the scene controller.
			MyRoomController room = Make<MyRoomController>();
			room.PoolCreate("MyRoomController", room.gameObject);
			Set(system_, "scene_controller_", room);
			// The missing image comes first, so the second banner only loads if the list carries
			// on past the failure.
			GameSystem.user.banner_info = new List<API.BannerInformationData> { new API.BannerInformationData { small = "banner/missing.png" }, new API.BannerInformationData { small = "banner/present.png" } };

			// My room's small banners start themselves.
			NoticeInfo notice = Make<NoticeInfo>(n =>
			{
				// The notice is set to show banners and to begin on its own start.
				Set(n, "notice_type_", NoticeInfo.NoticeType.Banner);
				Set(n, "on_start_", true);
				GameObject banner = Get<Transform>(n, "banner_base_").gameObject;
				banner.AddComponent<UITexture>();
				banner.AddComponent<ButtonTemplate>();
				banner.AddComponent<UIDragScrollView>();
				PageNumList pages = Get<PageNumList>(n, "page_num_");
				Get<Transform>(pages, "icon_obj_").gameObject.AddComponent<UISprite>();
				foreach (string arrow in new[] { "left_arrow_", "right_arrow_" }) Get<GameObject>(pages, arrow).AddComponent<UISprite>();
			});
			// The shop's designer banners, from the typeId 6 list, the same way round.
			DesignerBanner designer = Make<DesignerBanner>();
			// The designer banner item is an inactive template that the banner copies from.
			designer.Initialization(Make<DesignerBannerItem>(null, false));
			GameSystem.instance.StartCoroutine(designer.CreateBanner(new List<API.BannerInfoData.OpenInfoData> {
				new API.BannerInfoData.OpenInfoData { typeId = 6, bigBannerName = "banner/missing.png" }, new API.BannerInfoData.OpenInfoData { typeId = 6, bigBannerName = "banner/present.png" } }, null));
			// This list is read once, here; the checks below index this same list object.
			List<BaseNoticeBannerItem> designs = Get<List<BaseNoticeBannerItem>>(designer, "banner_item_list_");
			// 300 frames give both lists time to try each image.
			RunFrames(300);

			List<Transform> banners = Get<List<Transform>>(notice, "banner_trans_list_");
			Assert.False(Get<bool>(notice, "is_loading_"));
			Assert.Null(banners[0].GetComponent<UITexture>().mainTexture);
			Assert.NotNull(banners[1].GetComponent<UITexture>().mainTexture);
			Assert.Null(designs[0].banner_texture.mainTexture);
			Assert.NotNull(designs[1].banner_texture.mainTexture);
			// The banner that did load has hidden its loading icon again.
			Assert.False(Get<LoadingIcon>(designs[1], "loading_icon_").gameObject.activeSelf);
		}

		// ---- class room ----

		ScheduleItem Schedule(long in_end_after, long in_blur_after, int in_found_user = -1, int in_ko_user = -1)
		{
			// Schedule places the start an hour before now_, and the end and blur times the given
			// number of seconds after it. A user id of -1 means nobody found or defeated the
			// event.
			API.ClassRoomInformationData.SchedulesData data = new API.ClassRoomInformationData.SchedulesData
			{
				startTime = now_ - 3600, nowTime = now_, endTime = now_ + in_end_after, blurTime = now_ + in_blur_after, foundUserId = in_found_user, koUserId = in_ko_user
			};
			ScheduleItem item = Make<ScheduleItem>();
			item.SetScheduleData(data);
			return item;
		}

		[Fact]
		public void ClassScheduleShowsAComingEventAtItsBlurTimeWithABellThatKeepsAReminder()
		{
			ScheduleItem coming = Schedule(7200, 3600);
			BellButton bell = Get<BellButton>(coming, "bell_button_");
			// The label shows the blur time in local time, with the minutes written as two digits.
			DateTime blur = TimeUtility.UNIX_EPOCH.AddSeconds(now_ + 3600).ToLocalTime();

			Assert.Equal(blur.Hour + ":" + blur.Minute.ToString("D2"), Text(coming, "time_label_") + ":" + Text(coming, "minute_label_"));
			Assert.True(Shown(coming, "about_object_"));
			Assert.True(bell.gameObject.activeSelf);
			Assert.False(bell.on_flag);

			bell.SendMessage("OnClick");
			// The reminder is stored under the blur time itself.
			Assert.True(GameSystem.local_notification.isSetMajorArcana(now_ + 3600));
			// The same event shown again reads the reminder back; a second tap takes it away.
			Assert.True(Get<BellButton>(Schedule(7200, 3600), "bell_button_").on_flag);
			bell.SendMessage("OnClick");
			Assert.False(GameSystem.local_notification.isSetMajorArcana(now_ + 3600));
		}

		[Fact]
		public void ClassScheduleMarksEndedFoundAndDefeatedEventsAndDropsABellTooLateToRing()
		{
			// An end time of 0 seconds after now_ counts as ended, with or without a finder.
			Assert.Equal("classroom_snbjugationover", Get<UISprite>(Schedule(0, -600), "status_sprite_").spriteName);
			Assert.Equal("classroom_invation", Get<UISprite>(Schedule(600, -600, 5), "status_sprite_").spriteName);
			Assert.Equal("classroom_snbjugationover", Get<UISprite>(Schedule(0, -600, 5), "status_sprite_").spriteName);
			// A defeat counts even after the end time.
			Assert.Equal("classroom_snbjugationsuccess", Get<UISprite>(Schedule(0, -600, 5, 8), "status_sprite_").spriteName);
			Assert.False(Shown(Schedule(0, -600, 5, 8), "bell_button_"));
			Assert.False(Shown(Schedule(0, -600), "bell_button_"));
			// The reminder rings four minutes before the blur time, so a later event gets no bell.
			Assert.False(Shown(Schedule(7200, 200), "bell_button_"));
			// Blur times 200 and 300 seconds ahead fall on either side of the 240 second lead, so
			// only the later one keeps its bell.
			Assert.True(Shown(Schedule(7200, 300), "bell_button_"));
		}

		// ---- friends ----

		/// <summary>The keyboard stand-in hands back the text it opens with, so what is typed is what the label shows.</summary>
		static string EnterFriendId(Friend.FriendSearchObject in_search, string in_typed)
		{
			// EnterFriendId sets the label to the typed text, opens the keyboard, and returns what
			// the label shows two frames later.
			Get<UILabel>(in_search, "input_friend_id_label_").text = in_typed;
			in_search.StartKeyBoard();
			RunFrames(2);
			return Text(in_search, "input_friend_id_label_");
		}

		[Fact]
		public void FriendSearchTakesATenDigitIdAndShowsItInGroups()
		{
			Friend.FriendSearchObject search = Make<Friend.FriendSearchObject>();

			// Ten digits are grouped as three, three and four.
			Assert.Equal("123,456,7890", EnterFriendId(search, "1234567890"));
			// Opening the keyboard again hands it the digits without the commas.
			Assert.Equal("123,456,7890", EnterFriendId(search, "123,456,7890"));
			// A valid ID opens no popup.
			Assert.False(GameSystem.popup_manager.PopupIsActive());
		}

		[Fact]
		public void FriendSearchRejectsAnIdOfAnotherLengthOrWithPictograms()
		{
			Friend.FriendSearchObject search = Make<Friend.FriendSearchObject>();

			// A rejected ID leaves the label empty, and the popup names the reason.
			Assert.Equal(string.Empty, EnterFriendId(search, "12345678901"));
			Assert.Equal("too long", PopupText());
			Assert.Equal(string.Empty, EnterFriendId(search, "123456789"));
			Assert.Equal("too short", PopupText());
			// Ten chars with a pictogram: the keyboard hands back nothing, which is too short.
			Assert.Equal(string.Empty, EnterFriendId(search, "12345678\U0001F600"));
			// The pictogram case ends with the same message as a nine-digit ID.
			Assert.Equal("too short", PopupText());
		}

		// ---- my record ----

		MyRecordRank WeeklyRank(int in_rank)
		{
			// The class and weekly info are set before Make, because the rank fills its labels
			// while it is being activated.
			GameSystem.user.user_info.graduatingClass = 7;
			GameSystem.user.user_info.weekly_info = new API.UserInfoDataList.WeeklyInfo { nowRecord = in_rank, startDate = "2024-01-01", endDate = "2024-01-07" };
			return Make<MyRecordRank>();
		}

		/// <summary>
		/// Marker returns the marker's local height; the rank tests compare it against the band
		/// positions.
		/// </summary>
		static float Marker(MyRecordRank in_rank) { return Get<Transform>(in_rank, "my_position").localPosition.y; }

		[Fact]
		public void RecordRankPlacesTheMarkerOnItsBandAndCountsLowRanksFromTheBottom()
		{
			MyRecordRank rank = WeeklyRank(25);

			// Rank 25 sits on the gold line, rank 50 on the silver line.
			Assert.Equal(80.8f, Marker(rank), 3);
			Assert.Equal("No.25", Text(rank, "current_text"));
			Assert.Equal("7: 1/1(月)-1/7(日)", Text(rank, "period_text"));
			Assert.Equal(-20f, Marker(WeeklyRank(50)), 3);
			Assert.Equal("No.75", Text(WeeklyRank(75), "current_text"));
			// From 76 on, ranks count back from 100, so 76 reads "Last-24".
			Assert.Equal("Last-24", Text(WeeklyRank(76), "current_text"));
		}

		[Fact]
		public void RecordRankOutsideOneToNinetyNineShowsAsAnEndOfTheChart()
		{
			MyRecordRank none = WeeklyRank(0), past = WeeklyRank(150);

			Assert.Equal("No.1", Text(none, "current_text"));
			// Rank 0 is shown as first place at the top of the chart (168); rank 150 is shown as
			// last place at the bottom (-186).
			Assert.Equal(168f, Marker(none));
			Assert.Equal("Last-1", Text(past, "current_text"));
			Assert.Equal(-186f, Marker(past));
		}

		// ---- shop ----

		/// <summary>A quantity wheel of two reels, each a scroll panel holding the digits 0 to 9.</summary>
		ShopDrumRoll Wheel()
		{
			// Wheel builds two reels of the digits 0 to 9 spaced 60 units apart going down. It
			// then hands the reels to the drum roll and their panels to the wheel.
			ShopDrumRoll wheel = Make<ShopDrumRoll>(w =>
			{
				DrumRoll roll = Get<DrumRoll>(w, "drum_roll_");
				List<UIPanel> panels = new List<UIPanel>();
				DrumRollNum[] reels = new DrumRollNum[2];
				for (int i = 0; i < reels.Length; i++)
				{
					GameObject panel = Child("panel" + i, roll.transform), reel = Child("reel", panel.transform);
					panels.Add(panel.AddComponent<UIPanel>());
					panel.AddComponent<UIScrollView>();
					reels[i] = reel.AddComponent<DrumRollNum>();
					Set(reels[i], "reel_center_", reel.AddComponent<UICenterOnChild>());
					for (int digit = 0; digit < 10; digit++) Child(digit.ToString(), reel.transform).transform.localPosition = new Vector3(0f, -60f * digit, 0f);
				}
				Set(roll, "drum_roll_num_", reels);
				Set(w, "scroll_view_panel_list_", panels);
			});
			// Two frames let the reels settle before a test reads them.
			RunFrames(2);
			return wheel;
		}

		static void SpinUp(ShopDrumRoll in_wheel, int in_times)
		{
			// SpinUp taps the first reel's up button in_times; in these tests each tap adds one,
			// so 4 becomes 6.
			for (int i = 0; i < in_times; i++) Get<ButtonTemplate[]>(Get<DrumRoll>(in_wheel, "drum_roll_"), "up_button_")[0].CallDelegate();
		}

		[Fact]
		public void ShopQuantityWheelStopsAtWhatThePlayerMayStillHoldAndCanBuy()
		{
			ShopDrumRoll wheel = Wheel();
			int changes = 0;
			// 95 held of 99 with 10 affordable leaves room for 4.
			wheel.Initialize(95, 1, 10, 99, () => changes++);
			RunFrames(1);

			// The wheel starts at 1, and the change callback has already fired once.
			Assert.Equal(1, wheel.GetDrumNum());
			Assert.Equal(1, changes);
			wheel.SetDrumNum(50, true);
			// Asking for 50 gives 4, since 99 - 95 leaves room for 4 and 10 are affordable.
			Assert.Equal(4, wheel.GetDrumNum());
			// Spun past the limit, the wheel is turned back before the change is reported.
			SpinUp(wheel, 2);
			Assert.Equal(6, wheel.GetDrumNum());
			RunFrames(1);
			// The correction happens on the next frame and is reported once; a further frame
			// reports nothing new.
			Assert.Equal(4, wheel.GetDrumNum());
			Assert.Equal(2, changes);
			RunFrames(1);
			Assert.Equal(2, changes);
		}

		[Fact]
		public void ShopQuantityWheelNeverGoesPastNinetyNineAndLeavesAHiddenWheelAlone()
		{
			ShopDrumRoll wheel = Wheel();
			wheel.Initialize(0, 1, 500, 999);
			wheel.SetDrumNum(150, true);
			// Even with a limit of 999 and 500 affordable, the wheel stops at 99.
			Assert.Equal(99, wheel.GetDrumNum());

			wheel.Initialize(95, 4, 10, 99);
			Get<GameObject>(wheel, "base_object_").SetActive(false);
			SpinUp(wheel, 1);
			RunFrames(1);
			// While base_object_ is hidden the spin to 5 is left uncorrected; once it is shown
			// again the wheel goes back to 4.
			Assert.Equal(5, wheel.GetDrumNum());
			Get<GameObject>(wheel, "base_object_").SetActive(true);
			RunFrames(1);
			Assert.Equal(4, wheel.GetDrumNum());
		}

		// ---- special event ----

		[Fact]
		public void CosplayBuyGoesOutOnTheHeldCostumeTicketsAndShowsTheCountTheReplyGives()
		{
			// The player holds ten of item 5, and the server answers every request with a ticket
			// count of 7.
			GameSystem.user.item_data.SetItem(new List<API.MyItemLists> { new API.MyItemLists { itemId = 5, quantity = 10 } });
			using (ApiServer server = new ApiServer(request => ApiServer.Seal("{\"code\":0,\"cosplayTichet\":7}")))
			{
				GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
				GameConfig.SetConnectServer(server.url, string.Empty, 0);
				SpecialEventController controller = Make<SpecialEventController>(null, false);
				SpecialEventCosplayObject cosplay = Make<SpecialEventCosplayObject>(c =>
				{
					Set(c, "controller_", controller);
					Set(c, "cosplay_data_", new List<API.EventCosplayInfoAPI.CosplayItemInfo> { new API.EventCosplayInfoAPI.CosplayItemInfo {
						buyItemList = new List<API.EventCosplayInfoAPI.CosplayItem> { new API.EventCosplayInfoAPI.CosplayItem { equipId = 20100101, buyTicket = 3 } } } });
				});
				Set(controller, "cosplay_obj_", cosplay);
				// The state is disabled so its scene controller can be set before the buy state is
				// entered.
				SpecialEventState state = Make<SpecialEventState>(s => { s.enabled = false; Set(s, "scene_controller_", controller); });
				state.SetState<SpecialEventState.OnCosplayBuyDecisionState>();
				// The item turns sold out once the reply has been handled; the two frames after
				// that let the labels update.
				RunUntil(() => cosplay.select_shop_item.soldout == 1);
				RunFrames(2);

				Assert.EndsWith("/event/cosplayItemBuy", server.paths[0]);
				// Both labels show 7, the count in the reply; the ticket label adds an "x" through
				// EVENT_TICKET_CONSUME_FMT.
				Assert.Equal("7", Text(cosplay, "cosplay_shop_ticket_label_"));
				Assert.Equal("x7", Text(cosplay, "cosplay_ticket_label_"));
				Assert.Equal(1, cosplay.select_shop_item.soldout);
			}
		}
	}
}
