// Stand-in for MelonLoader, the mod loader that hosts the mod inside the game: only the members
// that the mod and the host's part call. No registry serves the real one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnApplicationStart()
        {
        }

        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    // Names the mod class and its metadata; the loader reads it from the mod's assembly.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    // Without names it lets the mod load in any game.
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
    }

    public static class MelonUtils
    {
        // The game folder's UserData, set by the host.
        public static string UserDataDirectory { get; internal set; }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);

        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    public static class MelonCoroutines
    {
        private class Waiting
        {
            public IEnumerator Routine;
            public double Until;
        }

        private static readonly List<Waiting> waiting = new List<Waiting>();

        // Runs the routine at once up to its first yield, as Unity's StartCoroutine does.
        public static void Start(IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                {
                    WaitForSeconds wait = routine.Current as WaitForSeconds;
                    waiting.Add(new Waiting { Routine = routine, Until = Time.now + (wait == null ? 0f : wait.seconds) });
                }
            }
            catch (Exception e)
            {
                GameStandIn.Game.Log(e);
            }
        }

        // Resumes each routine whose wait has passed in game time; one that yields meanwhile, even
        // for no time, waits for the next frame.
        internal static void ResumeDue()
        {
            foreach (Waiting due in waiting.Where(w => w.Until <= Time.now).ToList())
            {
                waiting.Remove(due);
                Start(due.Routine);
            }
        }

        internal static void Clear() => waiting.Clear();
    }
}
