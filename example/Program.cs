// Does the host's part with the stand-ins in stubs/: installs the .chaos files named on the command
// line into a fresh game folder, loads the mod as MelonLoader does, loads the scene and plays ten
// minutes of game time, printing each change of the popup and of what the effects touch.
using System.Reflection;
using GameStandIn;
using MelonLoader;
using TMPro;
using UnityEngine;

Game.Boot(Directory.CreateTempSubdirectory("game").FullName);
string modFolder = MelonUtils.UserDataDirectory + "\\ChaosMod";
Directory.CreateDirectory(modFolder);
foreach (string file in args)
{
    File.Copy(file, Path.Combine(modFolder, Path.GetFileName(file)));
}

// MelonLoader loads the dll from Mods and creates the class that its MelonInfo names.
MelonInfoAttribute info = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "HBchaosmod.dll")).GetCustomAttribute<MelonInfoAttribute>();
Console.WriteLine($"Loading {info.Name} {info.Version} by {info.Author}");
MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
Game.Run(mod.OnApplicationStart);
Game.LoadScene(mod);

Dictionary<string, string> shown = new Dictionary<string, string>();
while (Game.Playing && Time.time < 600f)
{
    Game.Frame(mod, 0.1f);
    Transform player = GameObject.Find(Game.Player).transform;
    Transform hand = GameObject.Find(Game.LeftHand).transform;
    Transform text = GameObject.Find("ChaosPopups(Clone)/CurrentEF")?.transform;
    Dictionary<string, string> now = new Dictionary<string, string>
    {
        ["popup text"] = text?.gameObject.GetComponent<TMP_Text>().text,
        ["popup beside the left hand"] = text == null ? null : $"{text.position - hand.position}, turned {text.eulerAngles - hand.eulerAngles}",
        ["gravity"] = Physics.gravity.ToString(),
        ["time scale"] = Time.timeScale.ToString(),
        ["player position"] = player.position.ToString(),
        ["player scale"] = player.localScale.ToString(),
        ["suit"] = string.Join(" ", new[] { "Suit", "BlackSuit", "Standart" }.Where(suit => GameObject.Find(Game.Meshes + suit) != null)),
        ["post FX"] = GameObject.Find("[POST PROCESSING]") == null ? "off" : "on",
        ["lightmaps"] = LightmapSettings.lightmaps.Length.ToString(),
        ["far clip"] = string.Join(" ", GameObject.FindObjectsOfType<Camera>().Select(camera => camera.farClipPlane)),
    };
    foreach (KeyValuePair<string, string> item in now.Where(item => !shown.TryGetValue(item.Key, out string old) || old != item.Value))
    {
        Console.WriteLine($"{Time.time,6:F1}s {item.Key}: {item.Value ?? "none"}");
        shown[item.Key] = item.Value;
    }
}
Console.WriteLine(Game.Playing ? "Ten minutes of game time played." : "The mod quit the game; play ended.");
