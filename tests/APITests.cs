using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class APITests : SceneTest
{
    private readonly HttpClient client = new HttpClient();

    public override void Dispose()
    {
        client.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Sends a request and runs frames until the answer comes: the program answers during frames.
    /// </summary>
    private (int code, JObject body) Send(string method, string path, string json = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + APIManager.Instance.Port + path);
        if (json != null)
        {
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        }
        Task<HttpResponseMessage> answer = client.SendAsync(request);
        Assert.False(answer.Wait(20));
        Assert.True(EngineLoop.RunUntil(() => answer.Wait(2), 2000));
        string text = answer.Result.Content.ReadAsStringAsync().Result;
        return ((int)answer.Result.StatusCode, text.Length > 0 ? JObject.Parse(text) : null);
    }

    /// <summary>
    /// A REST API control on the servo (new scheme, add control, pick the servo, the input modal's
    /// API choice, which the map panel shows, the hint's Done), then the hardware tab's API menu's
    /// live switch on a free loopback port as the project's API port (set as such: the menu's port
    /// field takes only ports from 49152, above the free ports the system gives a listener), and
    /// back to the Animate tab.
    /// </summary>
    private static ILiveControlMap RestControl(Servo servo)
    {
        AddControl(servo, out ControlScheme scheme).OnRestAPI();
        EngineLoop.RunFrames(60);
        ControlMapConfiguration_PartAndMappingCell cell = Assert.Single(Menu<ControlSchemeMapConfigurationPanelSpawner, ControlSchemeMapConfigurationPanel>().GetComponentsInChildren<ControlMapConfiguration_PartAndMappingCell>());
        Assert.Equal("Servo Motor", Text(cell, "animatableLabel"));
        Assert.Equal("API: myIdentifier", Text(cell.GetComponentInChildren<ControlMapConfiguration_PartAndMappingBindingSubscell>(), "bindingPath"));
        Menu<HintPanelSpawner, Hint>().OnButton1();
        EngineLoop.RunFrames(30);
        ProjectDefaults.Instance.defaults.apiPort = FreePort();
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(2);
        Menu<HardwareMenuSpawner, HardwareMenu>().GetComponentInChildren<APIAcessMenu>().SetServerLive(true);
        ClickModeTab(ModeTabs.ModeType.Animate);
        return Assert.Single(scheme.GetControlMaps());
    }

    [Fact]
    public void TheLocalApiAnswersAndActsDuringFrames()
    {
        StartStudio();
        ILiveControlMap map = RestControl(ServoClip());
        Assert.True(APIManager.Instance.ServerLive);
        Assert.True(Object.FindObjectOfType<APIStatusIndicator>().transform.Find("activeParent").gameObject.activeSelf);

        Assert.Equal("Default Animation", (string)Send("GET", "/Animations").body["animations"][0]);
        Assert.Equal(0, (int)Send("GET", "/Animations/Selected/").body["selectedAnimationIndex"]);
        JObject state = Send("GET", "/PlaybackState/").body;
        Assert.Equal(10000, (long)state["durationInMS"]);
        Assert.Equal("Default Driver", (string)state["effectors"][0]["driverName"]);

        (int code, JObject body) export = Send("POST", "/Animations/Export/", "{\"animationNames\": [\"Default Animation\"]}");
        Assert.Contains("rSVPin,0,1000,2000,3000,1200", (string)export.body["animation commands"]);
        Assert.Equal(422, Send("POST", "/Animations/Export/", "{\"animationIdexes\": [3]}").code);

        Assert.Equal(202, Send("POST", "/LiveControl/Input/", "{\"identifier\": \"myIdentifier\", \"value\": 0.75}").code);
        Assert.Equal(0.75f, ((MovementDriverTarget)map.GetTarget()).targetMovement);

        Assert.True(SerialCommsManager.Instance.live);
        Assert.Equal(202, Send("PUT", "/Stop/", "").code);
        Assert.False(SerialCommsManager.Instance.live);
        Assert.Equal(404, Send("GET", "/Nothing/").code);
    }

    [Fact]
    public void PlaybackStateGivesAHardwareClipsProgressAsAFraction()
    {
        StartStudio();
        // Two seconds of silence at 8 kHz added through the media menu, played on the default
        // driver, made a track of the clip through the track modal and keyed at frame 0, then played.
        string wav = System.IO.Path.Combine(dataFolder, "quiet.wav");
        WriteWav(wav, 8000, new System.Collections.Generic.List<short>(new short[16000]));
        ClickModeTab(ModeTabs.ModeType.Media);
        EngineLoop.RunFrames(2);
        Crosstales.FB.FileBrowser.NextAnswer = wav;
        Menu<MediaMenuSpawner, MediaMenu>().AddMedia();
        Assert.True(EngineLoop.RunUntil(() => MediaManager.Instance.mediaEffectors.Count == 1, 100));
        BotMediaEffector media = MediaManager.Instance.mediaEffectors[0];
        media.EnablePlayOnHardware();
        ProjectDefaults.Instance.defaults.apiPort = FreePort();
        ClickModeTab(ModeTabs.ModeType.Driver);
        EngineLoop.RunFrames(2);
        Menu<HardwareMenuSpawner, HardwareMenu>().GetComponentInChildren<APIAcessMenu>().SetServerLive(true);
        ClickModeTab(ModeTabs.ModeType.Animate);
        EngineLoop.RunFrames(2);
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        panel.GetComponentInChildren<AnimationTracksView>().CreateNewTrackClicked();
        EngineLoop.RunFrames(2);
        Menu<MenuSpawner_MediaSelectModal, Menu_MediaSelectModal>().GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);
        panel.GetComponentInChildren<AnimationTrackCellMedia>().HandleAddKeyframeClicked();
        panel.GetComponentInChildren<AnimationToolsPanel>().HandlePlayClicked();
        Assert.True(RunPacedUntil(() => ((MediaDriverTarget)media.GetAnimatableDriver().GetCurrentTarget()).timeFromStart > 100, 15, 200));

        // The clip's time from its start, and that time as a fraction of its length.
        JToken clip = Send("GET", "/PlaybackState/").body["effectors"][0];
        Assert.InRange((long)clip["signal"], 101, 1900);
        Assert.Equal((long)clip["signal"] / 2000.0, (double)clip["movement"], 6);
    }

    [Fact]
    public void ARestValueIsHeldAcrossDriverStatusEvents()
    {
        StartStudio();
        Servo servo = Spawn(new Servo());
        RestControl(servo);
        Practice();

        // The POSTed value, then the next status event of the default driver, which searches for
        // its port.
        Assert.Equal(202, Send("POST", "/LiveControl/Input/", "{\"identifier\": \"myIdentifier\", \"value\": 0.75}").code);
        Assert.True(RunPacedUntil(() => Movement(servo) > 0.749f, 15, 200));
        UIEvent_ControllerStatusChanged status = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerStatusChanged>();
        Assert.True(RunPacedUntil(() => EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerStatusChanged>() != status, 15, 200));
        EngineLoop.RunFrames(2);
        Assert.Equal(0.75f, Movement(servo));
    }
}
