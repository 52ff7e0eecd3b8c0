// Stand-in for the game that hosts the mod: its scene, with the objects that the mod looks up by
// name, and MelonLoader's part of each frame. Tests and the example use it.
using System;
using MelonLoader;
using UnityEngine;
using System.Collections.Generic;

namespace GameStandIn
{
    public static class Game
    {
        public const string Player = "[HARD BULLET PLAYER]";
        public const string Body = Player + "/HexaBody/PlayerModel/PlayerModel/";
        public const string Spine = Body + "root/pelvis/spine_01/spine_02/spine_03/";
        public const string LeftHand = Spine + "clavicle_l/upperarm_l/lowerarm_l/hand_l";
        public const string RightHand = Spine + "clavicle_r/upperarm_r/lowerarm_r/hand_r";
        public const string Meshes = Body + "Meshes/";

        public static bool Playing { get; internal set; }

        private static string lastError;

        /// <summary>
        /// Launches the game afresh from the given folder; its UserData is where mods read files.
        /// </summary>
        public static void Boot(string gameFolder)
        {
            GameObject.all.Clear();
            MelonCoroutines.Clear();
            MelonUtils.UserDataDirectory = System.IO.Path.Combine(gameFolder, "UserData");
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Time.timeScale = 1f;
            Time.now = 0;
            Time.frameCount = 0;
            LightmapSettings.lightmaps = new LightmapData[0];
            Playing = true;
            lastError = null;
        }

        /// <summary>
        /// Replaces the scene's objects with the game's level and tells the mod.
        /// </summary>
        public static void LoadScene(MelonMod mod)
        {
            GameObject.all.RemoveAll(g => !g.asset);
            List<GameObject> roots = new List<GameObject>();
            foreach (string path in new[] { LeftHand, RightHand, Meshes + "Suit", Meshes + "BlackSuit", Meshes + "Standart", "[POST PROCESSING]", "Enemy", "Enemy (1)", "Pool/Enemy (pooled)" })
            {
                GameObject.MakePath(path, roots, false);
            }
            GameObject.Find(LeftHand).transform.position = new Vector3(-0.3f, 1.2f, 0.4f);
            GameObject.Find("Pool").SetActive(false);
            new GameObject("Main Camera").AddComponent<Camera>();
            LightmapSettings.lightmaps = new[] { new LightmapData(), new LightmapData() };
            Run(() => mod.OnSceneWasLoaded(1, "Level"));
        }

        /// <summary>
        /// One frame: game time moves on by the seconds times the time scale, then the mod's update
        /// runs, then the coroutines that are due resume. A game that has quit plays no more.
        /// </summary>
        public static void Frame(MelonMod mod, float seconds)
        {
            if (!Playing)
            {
                return;
            }
            Time.now += seconds * Time.timeScale;
            Time.frameCount++;
            Run(mod.OnUpdate);
            MelonCoroutines.ResumeDue();
        }

        /// <summary>
        /// Calls into the mod as MelonLoader does: an exception is logged and play goes on.
        /// </summary>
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

        /// <summary>
        /// The same error thrown frame after frame is logged once until another comes.
        /// </summary>
        internal static void Log(Exception e)
        {
            string text = e.GetType().Name + " in " + e.TargetSite?.DeclaringType?.Name + "." + e.TargetSite?.Name + ": " + e.Message;
            if (text != lastError)
            {
                MelonLogger.Error(text);
            }
            lastError = text;
        }
    }
}
