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
        Console.SetOut(output);
        Game.Boot(gameFolder);
    }

    public void Dispose()
    {
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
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
            File.Copy(Path.Combine(AppContext.BaseDirectory, "ChaosPopups.chaos"), Path.Combine(ModFolder, chaos));
        }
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
    /// Without the effect loop, whose random rolls would change what an effect test reads.
    /// </summary>
    private void StartEffect(string effect)
    {
        Start(application: false);
        IEnumerator routine = (IEnumerator)typeof(HBchaosmod.HBchaosmod).GetMethod(effect, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(mod, null);
        MelonCoroutines.Start(routine);
    }

    private void Play(float gameSeconds)
    {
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
        Directory.CreateDirectory(MelonUtils.UserDataDirectory);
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

        Game.LoadScene(mod);
        Text.text = "stale";
        Game.Frame(mod, 0.1f);

        Assert.Equal(new Vector3(0.2f, 0.2f, 0.2f), GameObject.Find("ChaosPopups(Clone)").transform.localScale);
        Assert.Equal("", Text.text);
        Transform hand = GameObject.Find(Game.LeftHand).transform;
        Assert.Equal(hand.position + new Vector3(0f, 0.1f, 0f), Text.transform.position);
        Assert.Equal(new Vector3(20f, 180f, 0f), Text.transform.eulerAngles);

        GameObject.Find(Game.Player).transform.position = new Vector3(2f, 0f, 0f);
        hand.eulerAngles = new Vector3(0f, 90f, 0f);
        Game.Frame(mod, 0.1f);

        Assert.Equal(hand.position + new Vector3(0f, 0.1f, 0f), Text.transform.position);
        Assert.Equal(new Vector3(20f, 270f, 0f), Text.transform.eulerAngles);
    }
}
