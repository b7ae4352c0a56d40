using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Academy.GameData;
using LitJson;
using UnityEngine;
using Xunit;

namespace Academy.Tests
{
    /// <summary>
    /// Rules of the game data classes that the prophecy and answer screens read, and API requests
    /// against a local server.
    /// </summary>
    public class ApiTests
    {
        /// <summary>
        /// Adds one bet per confidence flag, so passing no flags gives an answer that was never bet
        /// on.
        /// </summary>
        static ProphecyAnswerData Answer(bool in_correct, params int[] in_confidence_flags)
        {
            ProphecyAnswerData answer = new ProphecyAnswerData();
            answer.answer_correct = in_correct;
            foreach (int flag in in_confidence_flags)
            {
                ProphecyAnswerData.Data bet = new ProphecyAnswerData.Data();
                bet.confidence_flag = flag;
                answer.answer_data_.Add(bet);
            }
            return answer;
        }

        [Fact]
        public void HitNeedsACorrectAnswerThatWasBetOn()
        {
            Assert.True(Answer(true, 0).CheckHit());
            Assert.False(Answer(true).CheckHit());
            Assert.False(Answer(false, 0).CheckHit());
        }

        [Fact]
        public void MissIsAWrongAnswerThatWasBetOn()
        {
            Assert.True(Answer(false, 0).CheckMiss());
            Assert.False(Answer(false).CheckMiss());
            Assert.False(Answer(true, 0).CheckMiss());
        }

        [Fact]
        public void ConfidenceCountsWhenAnyBetWasConfident()
        {
            Assert.True(Answer(false, 0, 1).IsConfidence());
            Assert.False(Answer(true, 0, 0).IsConfidence());
            Assert.False(Answer(true).IsConfidence());
        }

        #region API requests
        /// <summary>
        /// Runs one class ranking request as the class room's ranking state does, against the
        /// server, and plays frames until the state's success or failure handler has run.
        /// </summary>
        static ApiProbeState RunRequest(ApiServer server, int scene_id = 0, float timeout = 60f)
        {
            // AppGameData is created once and kept across runs. Only its temporary data is
            // replaced on each call, so every run starts without the previous run's state.
            if (AppGameData.instance == null)
            {
                new GameObject("AppGameData").AddComponent<AppGameData>().Initialize();
            }
            AppGameData.instance.temporary_ = new Temporary();
            // The game config is set through reflection so that each run gets a fresh
            // GameConfigData with the resource version the envelope test expects.
            typeof(GameConfig).GetProperty("game_config_data").SetValue(null, new GameConfigData());
            GameConfig.game_config_data.resVer = 41;
            GameConfig.SetFriendCode("1234567890");
            GameConfig.SessionID = "session-1";
            GameConfig.SetSharedSecurityKey(ApiServer.kSharedKey);
            GameConfig.SetConnectServer(server.url, string.Empty, 0);

            GameSystem system = new GameObject("GameSystem").AddComponent<GameSystem>();
            // Sets GameSystem's static instance field directly so that code reaching for the
            // system finds this object.
            typeof(GameSystem).GetField("instance_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, system);
            BattleWorld.SetField(system, "debug_command_", new GameSystem.DebugCommand());
            GameObject loading = new GameObject("SceneManager");
            // The object is made inactive before the scene manager components are added.
            loading.SetActive(false);
            SceneManager scenes = loading.AddComponent<SceneManager>();
            BattleWorld.SetField(scenes, "loading_text_", loading.AddComponent<LoadingText>());
            GameObject icon = new GameObject("LoadingIcon");
            icon.transform.parent = loading.transform;
            BattleWorld.SetField(scenes, "loading_icon", icon);
            BattleWorld.SetField(system, "scene_manager_", scenes);
            scenes.current_scene_id = scene_id;

            GameObject scene = new GameObject("ClassRoom");
            ApiProbeMachine machine = scene.AddComponent<ApiProbeMachine>();
            // The timeout is set before the state is entered, because OnEnter copies it into the
            // request.
            ApiProbeState.timeout = timeout;
            machine.SetState<ApiProbeState>();
            ApiProbeState state = (ApiProbeState)machine.mainState;
            // A wall-clock cap of 20 seconds is kept apart from the request timeout, so a request
            // that never ends fails the asserts instead of hanging the test.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (state.success == null && state.failure == null && DateTime.Now < end)
            {
                EngineLoop.RunFrame();
                // Gives the server thread time to answer between frames.
                Thread.Sleep(1);
            }
            // The objects are destroyed so that the next run builds new ones. The coroutine
            // started on the machine goes with the scene object.
            UnityEngine.Object.DestroyImmediate(scene);
            UnityEngine.Object.DestroyImmediate(system.gameObject);
            UnityEngine.Object.DestroyImmediate(loading);
            return state;
        }

        [Fact]
        public void ClassRankingRequestGoesAsAnEncryptedEnvelopeAndItsReplyFillsTheRanking()
        {
            using (ApiServer server = new ApiServer(request => ApiServer.Seal(
                "{\"code\":0,\"ranks\":[{\"rank\":2,\"classId\":7,\"percent\":12.5,\"userName\":\"アリス\",\"isMyClass\":true}]}")))
            {
                ApiProbeState state = RunRequest(server);

                Assert.Null(state.failure);
                API.ClassClassRnakingData reply = Assert.IsType<API.ClassClassRnakingData>(state.success);
                Assert.Same(state.api.data, reply);
                API.ClassClassRnakingData.ClassRankingData rank = Assert.Single(reply.ranks);
                Assert.Equal(2, rank.rank);
                Assert.Equal(7, rank.classId);
                Assert.Equal(12.5f, rank.percent);
                Assert.Equal("アリス", rank.userName);
                Assert.True(rank.isMyClass);

                JsonData envelope = Assert.Single(server.requests);
                Assert.EndsWith("/class/classRanking", server.paths[0]);
                Assert.Equal("session-1", (string)envelope["sessionId"]);
                // The friend code is kept with commas and sent without them.
                Assert.Equal("1234567890", (string)envelope["userFriendId"]);
                Assert.Equal(GameConfig.DeviceType, (int)envelope["deviceType"]);
                Assert.Equal(Application.version, (string)envelope["androidAppVer"]);
                // Read through its JSON text, so the check holds whichever numeric type the reader
                // chose for the version.
                Assert.Equal(41L, long.Parse(envelope["androidResVer"].ToJson()));
                JsonData post = JsonMapper.ToObject(ApiServer.Open((string)envelope["data"]));
                Assert.Equal(11, (int)post["beginRanking"]);
                Assert.Equal(20, (int)post["rankingCount"]);
                Assert.Equal(3, (int)post["type"]);
            }
        }

        [Fact]
        public void AReplyThatCannotBeReadEndsAsAFailureWithItsCode()
        {
            // Not base64, and a sealed reply that is not JSON.
            string[] replies = { "<html>busy</html>", ApiServer.Seal("{\"code\":0,") };
            // Each code pairs with the reply at the same index.
            int[] codes = { 102, 100 };
            for (int i = 0; i < replies.Length; i++)
            {
                // The reply function reads i when the request arrives, which happens inside the
                // same loop iteration.
                using (ApiServer server = new ApiServer(request => replies[i]))
                {
                    ApiProbeState state = RunRequest(server);

                    Assert.Null(state.success);
                    Assert.NotNull(state.failure);
                    Assert.Equal(codes[i], state.failure.code);
                    Assert.Equal(-1, state.failure.error.code);
                }
            }
        }

        [Fact]
        public void AServerErrorCodeReachesTheFailureHandlerWithTheServersError()
        {
            using (ApiServer server = new ApiServer(request => ApiServer.Seal(
                "{\"code\":20100,\"messages\":[\"full\"],\"error\":{\"code\":5}}")))
            {
                ApiProbeState state = RunRequest(server);

                Assert.Null(state.success);
                Assert.Equal(20100, state.failure.code);
                Assert.Equal(new[] { "full" }, state.failure.messages);
                Assert.Equal(5, state.failure.error.code);
                Assert.Equal(20100, state.api.GetErrorCode());
            }
        }

        [Fact]
        public void ARetryCodeIsSentAgainUpToTenTimes()
        {
            using (ApiServer server = new ApiServer(request => ApiServer.Seal("{\"code\":10006}")))
            {
                ApiProbeState state = RunRequest(server);

                // Ten received requests means the first send plus nine repeats, after which the
                // retry code reaches the failure handler.
                Assert.Equal(10, server.requests.Count);
                Assert.Equal(10006, state.failure.code);
            }
        }

        [Fact]
        public void AMaintenanceReplyIsAFailureOutsideTheTitleOnly()
        {
            using (ApiServer server = new ApiServer(request => ApiServer.Seal("{\"code\":0,\"maintenance\":1}")))
            {
                ApiProbeState state = RunRequest(server);
                Assert.Equal(-3, state.failure.code);
                Assert.True(AppGameData.temporary.is_maintenance);

                // The same maintenance reply succeeds only when the current scene is the title.
                state = RunRequest(server, (int)Academy.Common.SceneName.Title);
                Assert.Equal(0, state.success.code);
            }
        }

        [Fact]
        public void AnHttpErrorOrATimeoutEndsAsAFailureWithCodeMinusOne()
        {
            using (ManualResetEventSlim answer = new ManualResetEventSlim(false))
            {
                using (ApiServer server = new ApiServer(request => null))
                {
                    ApiProbeState state = RunRequest(server);
                    Assert.Equal(-1, state.failure.code);
                    Assert.Equal(-1, state.api.error_data.code);
                    Assert.Equal(new[] { "500 Internal Server Error" }, state.api.error_data.messages);
                    Assert.False(state.api.isTimeout);
                }
                // The server thread blocks until the event is set, or for 10 seconds, so the
                // 0.5-second client timeout fires first.
                using (ApiServer server = new ApiServer(request => { answer.Wait(10000); return ApiServer.Seal("{\"code\":0}"); }))
                {
                    ApiProbeState state = RunRequest(server, 0, 0.5f);
                    // Releases the blocked server thread once the client has given up. Its late
                    // write then fails and is swallowed in Serve.
                    answer.Set();
                    Assert.True(state.api.isTimeout);
                    Assert.Equal(-1, state.failure.code);
                    Assert.Equal(-1, state.api.error_data.code);
                }
            }
        }
        #endregion
    }

    public class ApiProbeMachine : FSM.StateMachine<ApiProbeMachine>
    {
    }

    /// <summary>
    /// A state that asks for the class ranking as the class room's ranking state does and keeps
    /// what its success or failure handler gets.
    /// </summary>
    public class ApiProbeState : FSM.StateMachine<ApiProbeMachine>.StateModule
    {
        /// <summary>
        /// Static because the state is created by SetState, not by the test.
        /// </summary>
        public static float timeout;
        public API.ClassClassRankingAPI api;
        public BaseAPIResponse success;
        public BaseAPIResponse failure;

        public override void OnEnter()
        {
            API.ClassClassRankingAPI.PostParam param = new API.ClassClassRankingAPI.PostParam();
            param.beginRanking = 11;
            param.rankingCount = 20;
            param.type = 3;
            api = new API.ClassClassRankingAPI(state_machine);
            api.timeout_time = timeout;
            api.SetPostParam(param);
            // Runs on the machine's object, so destroying that object ends the request.
            state_machine.StartCoroutine(Request<API.ClassClassRankingAPI.PostParam, API.ClassClassRnakingData>(api));
        }

        public override void OnExit()
        {
        }

        protected override void RequestSuccess(BaseAPIResponse in_response)
        {
            success = in_response;
        }

        protected override void RequestFailure(BaseAPIResponse in_response)
        {
            failure = in_response;
        }
    }

    /// <summary>
    /// A game API server on 127.0.0.1: it reads each request's "acaData" envelope and answers with
    /// the reply function's text, or with status 500 when the function gives null.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        public const string kSharedKey = "0123456789abcdefFEDCBA9876543210";
        public readonly List<JsonData> requests = new List<JsonData>();
        public readonly List<string> paths = new List<string>();
        public readonly string url;
        readonly HttpListener listener_ = new HttpListener();
        readonly Func<JsonData, string> reply_;

        public ApiServer(Func<JsonData, string> in_reply)
        {
            reply_ = in_reply;
            // Binding to port 0 gets a free port from the system. The port is released and then
            // reused by the listener, and another process could take it in between.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port;
            listener_.Prefixes.Add(url + "/");
            listener_.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener_.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, and that ends this
                    // thread.
                    return;
                }
                string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Requests come as a form whose "acaData" field holds the JSON envelope.
                JsonData envelope = JsonMapper.ToObject(HttpUtility.ParseQueryString(form)["acaData"]);
                // Locked because this thread adds entries while the test thread may read them.
                lock (requests)
                {
                    requests.Add(envelope);
                    paths.Add(context.Request.Url.AbsolutePath);
                }
                string reply = reply_(envelope);
                try
                {
                    // A null reply gives status 500 with an empty body. The client reports this as
                    // "500 Internal Server Error".
                    context.Response.StatusCode = reply == null ? 500 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(reply ?? string.Empty);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client gave up (a timed-out request).
                }
            }
        }

        static Aes Cipher()
        {
            // The first half of the shared key is the IV, the second half the key.
            Aes aes = Aes.Create();
            aes.IV = Encoding.UTF8.GetBytes(kSharedKey.Substring(0, 16));
            // Each half is 16 ASCII characters, so the IV is one AES block and the key is 128
            // bits.
            aes.Key = Encoding.UTF8.GetBytes(kSharedKey.Substring(16, 16));
            return aes;
        }

        public static string Seal(string json)
        {
            using (Aes aes = Cipher())
            {
                byte[] plain = Encoding.UTF8.GetBytes(json);
                // The reply is base64 of the AES ciphertext, with the default mode and padding of
                // Aes.Create.
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Open(string base64)
        {
            using (Aes aes = Cipher())
            {
                // Text that is not base64 throws here.
                byte[] sealed_bytes = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(sealed_bytes, 0, sealed_bytes.Length));
            }
        }

        /// <summary>What the request of the given index sent, opened.</summary>
        public JsonData Posted(int index)
        {
            return JsonMapper.ToObject(Open((string)requests[index]["data"]));
        }

        public void Dispose()
        {
            listener_.Close();
        }
    }
}
