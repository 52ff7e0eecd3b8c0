using System.Collections;
using System.Reflection;
using GameStandIn;
using MelonLoader;
using TMPro;
using UnityEngine;
using Xunit;

// The stand-ins hold the game's state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModTests : IDisposable
{
    private readonly StringWriter output = new StringWriter();
    private readonly string gameFolder = Directory.CreateTempSubdirectory().FullName;
    private HBchaosmod.HBchaosmod mod;

    public ModTests()
    {
        // Everything MelonLogger writes goes to the console, so tests search this writer for
        // warnings, errors and "Failed".
        Console.SetOut(output);
        Game.Boot(gameFolder);
    }

    public void Dispose()
    {
        // Console.SetOut is process-wide, so this hands standard output back before the next test
        // runs.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        // Deletes the game folder recursively, taking with it the UserData and ChaosMod folders
        // and any files a test wrote there.
        Directory.Delete(gameFolder, true);
    }

    private static string ModFolder => MelonUtils.UserDataDirectory + "\\ChaosMod";

    private static TMP_Text Text => GameObject.Find("ChaosPopups(Clone)/CurrentEF").GetComponent<TMP_Text>();

    /// <summary>
    /// Installs a .chaos file as a player would, then loads the mod as MelonLoader does.
    /// </summary>
    private void Start(string chaos = "ChaosPopups.chaos", bool application = true, bool scene = true)
    {
        Directory.CreateDirectory(ModFolder);
        if (chaos != null)
        {
            // The built ChaosPopups.chaos is copied under the requested file name.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ChaosPopups.chaos"), Path.Combine(ModFolder, chaos));
        }
        // Reads the mod class from the assembly's MelonInfo attribute instead of naming it, just
        // as the loader does.
        Type modClass = typeof(HBchaosmod.HBchaosmod).Assembly.GetCustomAttribute<MelonInfoAttribute>().SystemType;
        mod = (HBchaosmod.HBchaosmod)Activator.CreateInstance(modClass);
        if (application)
        {
            Game.Run(mod.OnApplicationStart);
        }
        if (scene)
        {
            Game.LoadScene(mod);
        }
    }

    /// <summary>
    /// Effect tests start the mod without its loop, whose random rolls would change what they read.
    /// </summary>
    private void Effect(string effect)
    {
        // NonPublic is included so that private effect methods can be found. Invoke only returns
        // the iterator, and MelonCoroutines.Start then runs it up to its first yield at once, so
        // the next line already sees the effect's opening step.
        IEnumerator routine = (IEnumerator)typeof(HBchaosmod.HBchaosmod).GetMethod(effect, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(mod, null);
        MelonCoroutines.Start(routine);
    }

    private void Play(float gameSeconds)
    {
        // Each frame adds 0.1 s times the time scale, so play always covers at least gameSeconds
        // of game time. It stops early only when the mod quits.
        float end = Time.time + gameSeconds;
        while (Time.time < end && Game.Playing)
        {
            Game.Frame(mod, 0.1f);
        }
    }

    [Fact]
    public void TheAssemblyNamesTheModForTheLoader()
    {
        MelonInfoAttribute info = typeof(HBchaosmod.HBchaosmod).Assembly.GetCustomAttribute<MelonInfoAttribute>();

        Assert.Equal(typeof(HBchaosmod.HBchaosmod), info.SystemType);
        Assert.Equal(("ChaosMod", "0.5.6", "galtanix"), (info.Name, info.Version, info.Author));
        Assert.NotNull(typeof(HBchaosmod.HBchaosmod).Assembly.GetCustomAttribute<MelonGameAttribute>());
    }

    [Fact]
    public void StartCreatesTheModFolderAndWarnsWithoutChaosFiles()
    {
        mod = new HBchaosmod.HBchaosmod();

        mod.OnApplicationStart();

        Assert.True(Directory.Exists(ModFolder));
        Assert.Contains("You do not have your files installed correctly", output.ToString());
    }

    [Fact]
    public void SceneLoadSpawnsThePopupHighUp()
    {
        Start();

        Assert.Equal(new Vector3(0f, 1000f, 0f), GameObject.Find("ChaosPopups(Clone)").transform.position);
        Assert.DoesNotContain("Failed", output.ToString());
    }

    [Fact]
    public void SceneLoadWithAFileThatIsNoBundleFailsAndSpawnsNothing()
    {
        // The scene is held back until an empty file sits in the folder. AssetBundle.LoadFromFile
        // returns null for an empty file.
        Start(chaos: null, scene: false);
        File.WriteAllText(Path.Combine(ModFolder, "broken.chaos"), "");

        Game.LoadScene(mod);

        Assert.Contains("Failed", output.ToString());
        Assert.Null(GameObject.Find("ChaosPopups(Clone)"));
    }

    [Fact]
    public void UpdateFindsThePopupOnceItExistsAndHoldsItAboveTheLeftHand()
    {
        Start(scene: false);
        Game.Frame(mod, 0.1f);
        Assert.False(mod.found);

        // A scene such as a menu has the popup but no player yet: the mod waits for the hand.
        output.GetStringBuilder().Clear();
        Game.LoadScene(mod);
        GameObject player = GameObject.Find(Game.Player);
        // An inactive player hides its whole hierarchy from Find, so the left hand cannot be
        // found.
        player.SetActive(false);
        Game.Frame(mod, 0.1f);
        Assert.False(mod.found);
        Assert.DoesNotContain("[Error]", output.ToString());

        player.SetActive(true);
        Text.text = "stale";
        Game.Frame(mod, 0.1f);

        Assert.Equal(new Vector3(0.2f, 0.2f, 0.2f), GameObject.Find("ChaosPopups(Clone)").transform.localScale);
        Assert.Equal("", Text.text);
        Transform hand = GameObject.Find(Game.LeftHand).transform;
        // The hand starts at (-0.3, 1.2, 0.4), so the text must sit at (-0.3, 1.3, 0.4).
        Assert.Equal(hand.position + new Vector3(0f, 0.1f, 0f), Text.transform.position);
        Assert.Equal(new Vector3(20f, 180f, 0f), Text.transform.eulerAngles);

        player.transform.position = new Vector3(2f, 0f, 0f);
        hand.eulerAngles = new Vector3(0f, 90f, 0f);
        Game.Frame(mod, 0.1f);

        // The hand lies below the player, so moving the player to (2, 0, 0) takes the hand to
        // (1.7, 1.2, 0.4). The text follows 0.1 above it, and its turn becomes (0, 90, 0) plus
        // (20, 180, 0).
        Assert.Equal("(1.70, 1.30, 0.40)", Text.transform.position.ToString());
        Assert.Equal(new Vector3(20f, 270f, 0f), Text.transform.eulerAngles);
    }

    /// <summary>
    /// The outcome names the popup may show. A roll can also leave the text empty.
    /// </summary>
    private static readonly string[] Names = { "Stretched Res player", "Nothing lol", "Faster game", "Extreme gravity", "No lights, no post FX", "Tall player", "No gravity", "To the sky!", "Clothe swap", "Player jitter", "NearSighted", "ConstantGravSwitch", "random gravity" };

    [Fact]
    public void EveryThirtySecondsARollShowsItsOutcomesName()
    {
        Start();
        Play(30.05f);
        Assert.True(mod.ischaosstarted);
        Assert.Contains(Text.text, Names.Append(""));

        // Four more rounds that all roll 2 and leave the text are a 1 in 38416 chance; a quit
        // ends play.
        Text.text = "pending";
        Play(120.2f);
        Assert.True(!Game.Playing || Names.Contains(Text.text));
    }

    [Theory]
    [InlineData("ExtremeGrav", -9.8f, -30f)]
    [InlineData("nograv", -9.8f, 0f)]
    [InlineData("tothesky", -9.8f, 5f)]
    [InlineData("randomgravity", -9.8f, 0f, 9f, -50f, -2f)]
    [InlineData("constantgravswitch", -9.8f, 1f)]
    public void GravityEffectsHoldTheirGravityForThirtySeconds(string effect, float after, params float[] during)
    {
        Start(application: false);
        Effect(effect);
        // Checked straight after Effect, before any frame, so this is the value set before the
        // first yield.
        Assert.Contains(Physics.gravity.y, during);

        Play(30.5f);
        // After is -9.8, not Boot's -9.81, which shows the effect writes its own value back and
        // does not restore the old one.
        Assert.Equal(new Vector3(0f, after, 0f), Physics.gravity);
    }

    [Theory]
    [InlineData("stretchedres", 1.3f, 1f)]
    [InlineData("tallplayer", 1f, 1.3745f)]
    public void ScaleEffectsStretchThePlayerForThirtySeconds(string effect, float x, float y)
    {
        Start(application: false);
        Transform player = GameObject.Find(Game.Player).transform;
        Effect(effect);
        Game.Frame(mod, 0.1f);
        Assert.Equal(new Vector3(x, y, 1f), player.localScale);

        Play(30.5f);
        Assert.Equal(new Vector3(1f, 1f, 1f), player.localScale);
    }

    [Fact]
    public void JitterMovesThePlayerBackAndForthAndThePopupFollowsTheHand()
    {
        Start(application: false);
        Transform player = GameObject.Find(Game.Player).transform;
        Effect("playerjitter");
        Game.Frame(mod, 0.1f);
        Assert.Equal(new Vector3(1f, 0f, 0f), player.position);
        // The player at (1, 0, 0) moves the hand to (0.7, 1.2, 0.4), and the text follows 0.1
        // above it.
        Assert.Equal("(0.70, 1.30, 0.40)", Text.transform.position.ToString());

        Play(1f);
        Assert.Equal(new Vector3(0f, 0f, 0f), player.position);
        Play(30f);
        Assert.Equal(new Vector3(0f, 0f, 0f), player.position);
    }

    [Fact]
    public void ClotheSwapWearsEachSuitInTurnAndEndsOnSuit()
    {
        Start(application: false);
        Effect("constantclotheswap");
        Func<string> worn = () => string.Join(" ", new[] { "Suit", "BlackSuit", "Standart" }.Where(suit => GameObject.Find(Game.Meshes + suit) != null));
        Assert.Equal("Suit", worn());

        Play(0.55f);
        Assert.Equal("BlackSuit", worn());
        Play(0.5f);
        Assert.Equal("Standart", worn());
        Play(30f);
        Assert.Equal("Suit", worn());
    }

    [Fact]
    public void BakeUnlighterTurnsOffLightmapsAndPostFxThenTurnsTheSameOnesBackOn()
    {
        Start(application: false);
        // The reference is kept so that Assert.Same can prove the very same array comes back, not
        // a new one.
        LightmapData[] lightmaps = LightmapSettings.lightmaps;
        GameObject postFx = GameObject.Find("[POST PROCESSING]");
        Effect("bakeunlighter");
        Assert.Empty(LightmapSettings.lightmaps);
        Assert.False(postFx.activeSelf);

        Play(30.5f);
        Assert.Same(lightmaps, LightmapSettings.lightmaps);
        Assert.True(postFx.activeSelf);
    }

    [Fact]
    public void NearSightedShortensTheCamerasFarClipForThirtySeconds()
    {
        Start(application: false);
        Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        Effect("nearlyblind");
        Assert.Equal(10f, camera.farClipPlane);

        Play(30.5f);
        // The end value is 10000, which differs from the camera's starting 1000.
        Assert.Equal(10000f, camera.farClipPlane);
    }

    [Fact]
    public void FasterGameTriplesTheTimeScaleForAboutTenRealSeconds()
    {
        Start(application: false);
        Effect("ExtraSpeedTime");
        // At time scale 3, 99 frames take game time to about 29.7 s, and the triple speed must
        // still hold there. Two more frames take game time past 30 s, where it must be back to 1.
        for (int frame = 0; frame < 99; frame++)
        {
            Game.Frame(mod, 0.1f);
        }
        Assert.Equal(3f, Time.timeScale);

        Game.Frame(mod, 0.1f);
        Game.Frame(mod, 0.1f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void NoMoreEnemiesDeactivatesEveryEnemyInactiveOnesIncluded()
    {
        Start(application: false);
        Effect("NoMoreEnemies");

        // Resources sees inactive objects too, so the pooled enemy under the inactive Pool counts
        // as one of the three.
        Assert.Equal(new[] { false, false, false }, Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.name.Contains("Enemy")).Select(g => g.activeSelf));
        // Checks that an object whose name lacks "Enemy" stays active.
        Assert.NotNull(GameObject.Find("[POST PROCESSING]"));
    }

    [Fact]
    public void GravityHandsFindsTheRightHand()
    {
        Start(application: false);
        Effect("GravityHands");

        Assert.Equal("hand_r", mod.playerhandr.name);
    }
}
