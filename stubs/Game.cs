// Stand-in for the game that hosts the mod: its scene, with the objects that the mod looks up by
// name, and MelonLoader's part of launching and of each frame. Tests and the example use it.
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader;
using UnityEngine;

namespace GameStandIn
{
    public static class Game
    {
        public const string Player = "[HARD BULLET PLAYER]";
        public const string Body = Player + "/HexaBody/PlayerModel/PlayerModel/";
        public const string Spine = Body + "root/pelvis/spine_01/spine_02/spine_03/";
        public const string LeftHand = Spine + "clavicle_l/upperarm_l/lowerarm_l/hand_l";
        public const string Meshes = Body + "Meshes/";

        public static bool Playing { get; internal set; }

        private static string lastError;

        // Launches the game afresh from the given folder, whose UserData is where mods read files.
        public static void Boot(string gameFolder)
        {
            GameObject.all.Clear();
            MelonCoroutines.Clear();
            MelonUtils.UserDataDirectory = Path.Combine(gameFolder, "UserData");
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Time.timeScale = 1f;
            Time.now = 0;
            Playing = true;
            lastError = null;
        }

        // Replaces the scene's objects with the game's level, then tells the mod.
        public static void LoadScene(MelonMod mod)
        {
            GameObject.all.RemoveAll(g => !g.asset);
            List<GameObject> roots = new List<GameObject>();
            foreach (string path in new[] { LeftHand, Spine + "clavicle_r/upperarm_r/lowerarm_r/hand_r", Meshes + "Suit", Meshes + "BlackSuit", Meshes + "Standart", "[POST PROCESSING]", "Enemy", "Enemy (1)", "Pool/Enemy (pooled)" })
            {
                GameObject.MakePath(path, roots, false);
            }
            GameObject.Find(LeftHand).transform.position = new Vector3(-0.3f, 1.2f, 0.4f);
            GameObject.Find("Pool").SetActive(false);
            new GameObject("Main Camera").AddComponent(typeof(Camera));
            LightmapSettings.lightmaps = new[] { new LightmapData(), new LightmapData() };
            Run(() => mod.OnSceneWasLoaded(1, "Level"));
        }

        // One frame: game time moves on by the seconds times the time scale, the mod's update runs,
        // then the coroutines that are due resume. A game that has quit plays no more.
        public static void Frame(MelonMod mod, float seconds)
        {
            if (!Playing)
            {
                return;
            }
            Time.now += seconds * Time.timeScale;
            Run(mod.OnUpdate);
            MelonCoroutines.ResumeDue();
        }

        // Calls into the mod as MelonLoader does: an exception is logged and play goes on.
        public static void Run(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        // The same error thrown frame after frame is logged once, until another comes.
        internal static void Log(Exception e)
        {
            string text = e.ToString();
            if (text != lastError)
            {
                MelonLogger.Error(text);
            }
            lastError = text;
        }
    }
}
