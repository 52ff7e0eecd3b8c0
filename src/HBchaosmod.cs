/*
 * Runs a chaos mod: a coroutine started at launch waits 30 seconds, rolls a random effect, starts
 * it, shows its name on a text label that follows the player's left hand, and then restarts
 * itself, so a new roll comes every 30 seconds. Most effects change global state such as gravity,
 * time scale, lighting or the player's scale, and set it back after about 30 seconds, close to
 * when the next roll comes. On each scene load, a popup prefab is loaded from a .chaos asset
 * bundle in the user data folder. OnUpdate then keeps searching for the hand and the label until
 * it finds the hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using UnityEngine;
using System.IO;
using TMPro;

[assembly: MelonInfo(typeof(HBchaosmod.HBchaosmod), HBchaosmod.BuildInfo.Name, HBchaosmod.BuildInfo.Version, HBchaosmod.BuildInfo.Author, HBchaosmod.BuildInfo.DownloadLink)]
[assembly: MelonGame]

namespace HBchaosmod
{
    public class HBchaosmod : MelonMod
    {
        public bool nomagg = false;
        public bool IsStarted = false;

        public float currenteffect = 0f;

        public bool ischaosstarted = false;

        public GameObject playerhand;
        public GameObject popups;
        public GameObject playerhandr;

        public bool found = false;
        public bool ready = false;

        private TMP_Text CurrentEF;

        /// <summary>
        /// The roll loop starts before the folder check, so it runs even when no .chaos file is
        /// present. CreateDirectory does nothing if the folder already exists.
        /// </summary>
        public override void OnApplicationStart()
        {
            MelonCoroutines.Start(decide());
            string userDataPath = MelonUtils.UserDataDirectory + "\\ChaosMod";
            Directory.CreateDirectory(userDataPath);
            string[] files = Directory.GetFiles(userDataPath, "*.chaos");
            if (files.Length == 0)
            {
                MelonLogger.Warning("You do not have your files installed correctly");
            }
        }

        /// <summary>
        /// Clearing found makes OnUpdate search again for the hand and label in the new scene,
        /// because the old references may point to destroyed objects.
        /// </summary>
        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            Popups.SpawnPopups(1);
            found = false;

        }

        /// <summary>
        /// Runs every frame until the hand is found. Only a non-null playerhand sets found and
        /// ready, so a failed search is retried on the next frame.
        /// </summary>
        public void Finding()
        {
            playerhand = GameObject.Find("[HARD BULLET PLAYER]/HexaBody/PlayerModel/PlayerModel/root/pelvis/spine_01/spine_02/spine_03/clavicle_l/upperarm_l/lowerarm_l/hand_l");
            popups = GameObject.Find("ChaosPopups(Clone)");
            popups.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            CurrentEF = GameObject.Find("ChaosPopups(Clone)/CurrentEF").GetComponent<TMP_Text>();
            CurrentEF.text = "";
            found = playerhand != null;
            ready = found;
            
        }



        /// <summary>
        /// While ready, the label is placed 0.1 units above the left hand. Its angles are the
        /// hand's angles plus (20, 180, 0), which tilts it 20 degrees and turns it half a turn.
        /// </summary>
        public override void OnUpdate()
        {
            if (!found)
            {
                Finding();
            }
            if (ready)
            {
                CurrentEF.transform.position = playerhand.transform.position + new Vector3(0f, 0.1f, 0f);
                CurrentEF.transform.eulerAngles = playerhand.transform.eulerAngles + Quaternion.Euler(new Vector3(20f, 180f, 0f)).eulerAngles;
            }    
        }


        /// <summary>
        /// Each call waits 30 seconds, rolls once, then starts a fresh copy of itself. Effects that
        /// last 30 seconds therefore restore their changes at about the time of the next roll.
        /// </summary>
        public IEnumerator decide()
        {
            yield return new WaitForSeconds(30f);
            ischaosstarted = true;
            System.Random rnd = new System.Random();
            // Next(1, 15) returns 1 to 14, one value for each branch below.
            int chosenfate = rnd.Next(1, 15);
            if (chosenfate == 1)
            {
                MelonCoroutines.Start(stretchedres());
                CurrentEF.text = "Stretched Res player";
            }
            else if (chosenfate == 2)
            {
                chosenfate = rnd.Next(1, 15);
            }
            else if (chosenfate == 3)
            {
                CurrentEF.text = "Nothing lol";
            }
            else if (chosenfate == 4)
            {
                System.Random death = new System.Random();
                // Next(1, 1000) returns 1 to 999, so the quit branch has a 1 in 999 chance. Every
                // other value gives the faster game effect.
                int Wannadie = death.Next(1, 1000);
                if (Wannadie == 6)
                {
                    Application.Quit();
                }
                else
                {
                    CurrentEF.text = "Faster game";
                    MelonCoroutines.Start(ExtraSpeedTime());
                }

            }
            else if (chosenfate == 5)
            {
                CurrentEF.text = "Extreme gravity";
                MelonCoroutines.Start(ExtremeGrav());
            }
            else if (chosenfate == 6)
            {
                CurrentEF.text = "No lights, no post FX";
                MelonCoroutines.Start(bakeunlighter());
            }
            else if (chosenfate == 7)
            {
                CurrentEF.text = "Tall player";
                MelonCoroutines.Start(tallplayer());
            }
            else if (chosenfate == 8)
            {
                CurrentEF.text = "No gravity";
                MelonCoroutines.Start(nograv());
            }
            else if (chosenfate == 9)
            {
                CurrentEF.text = "To the sky!";
                MelonCoroutines.Start(tothesky());
            }
            else if (chosenfate == 10)
            {
                CurrentEF.text = "Clothe swap";
                MelonCoroutines.Start(constantclotheswap());
            }
            else if (chosenfate == 11)
            {
                MelonCoroutines.Start(playerjitter());
                CurrentEF.text = "Player jitter";
            }
            else if (chosenfate == 12)
            {
                CurrentEF.text = "NearSighted";
                MelonCoroutines.Start(nearlyblind());
            }
            else if (chosenfate == 13)
            {
                CurrentEF.text = "ConstantGravSwitch";
                MelonCoroutines.Start(constantgravswitch());
            }
            else if (chosenfate == 14)
            {
                CurrentEF.text = "random gravity";
                MelonCoroutines.Start(randomgravity());
            }
            MelonCoroutines.Start(decide());
        }

        /// <summary>
        /// Next(1, 5) picks one of four settings: zero gravity, 9 upward, -50 downward or -2
        /// downward. After 30 seconds, gravity is set back to the normal -9.8.
        /// </summary>
        private IEnumerator randomgravity()
        {
            System.Random gravity = new System.Random();
            int choiceofgrav = gravity.Next(1, 5);

            if (choiceofgrav == 1)
            {
                Physics.gravity = new Vector3(0f, 0f, 0f);
            }
            else if (choiceofgrav == 2)
            {
                Physics.gravity = new Vector3(0f, 9f, 0f);
            }
            else if (choiceofgrav == 3)
            {
                Physics.gravity = new Vector3(0f, -50f, 0f);
            }
            else if (choiceofgrav == 4)
            {
                Physics.gravity = new Vector3(0f, -2f, 0f);
            }
            yield return new WaitForSeconds(30f);

            Physics.gravity = new Vector3(0f, -9.8f, 0f);

        }

        private IEnumerator constantgravswitch()
        {
            // 15 cycles of 1 + 1 seconds last 30 seconds. The last second is back at -9.8, as after
            // every gravity effect, so that the restore comes before the next roll.
            for (int i = 0; i < 15; i++)
            {
                Physics.gravity = new Vector3(0f, 1f, 0f);
                yield return new WaitForSeconds(1f);
                Physics.gravity = new Vector3(0f, i < 14 ? -1f : -9.8f, 0f);
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Every camera found at the start has its far clip plane cut to 10 units. On restore,
        /// 10000 is set on every camera found at that point, whatever value it had before.
        /// </summary>
        private IEnumerator nearlyblind()
        {
            foreach (Camera cam in GameObject.FindObjectsOfType<Camera>())
                cam.farClipPlane = 10f;
            yield return new WaitForSeconds(30f);
            foreach (Camera cam in GameObject.FindObjectsOfType<Camera>())
                cam.farClipPlane = 10000f;
        }

        /// <summary>
        /// Stretches the player's root only on Y, by 1.3745. The player is looked up again after
        /// the wait so the reset applies to the object present at that moment.
        /// </summary>
        private IEnumerator tallplayer()
        {
            GameObject player = GameObject.Find("[HARD BULLET PLAYER]");
            player.transform.localScale = new Vector3(1f, 1.3745f, 1f);
            yield return new WaitForSeconds(30f);
            player = GameObject.Find("[HARD BULLET PLAYER]");
            player.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        /// <summary>
        /// Moves the player one unit along +X and back once a second, 15 times, for 30 seconds. The
        /// steps are relative, so any movement made in between is kept.
        /// </summary>
        private IEnumerator playerjitter()
        {
            GameObject player = GameObject.Find("[HARD BULLET PLAYER]");
            for (int i = 0; i < 15; i++)
            {
                player.transform.position = player.transform.position + new Vector3(1f, 0f, 0f);
                yield return new WaitForSeconds(1f);
                player.transform.position = player.transform.position + new Vector3(-1f, 0f, 0f);
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Each cycle shows one suit at a time, for 0.5, 0.5 and 1 second, which is 2 seconds per
        /// cycle and 30 seconds for 15 cycles. Afterwards the first suit stays shown, and the
        /// routine waits another 6 seconds.
        /// </summary>
        private IEnumerator constantclotheswap()
        {
            currenteffect = 1f;
            GameObject suit1 = GameObject.Find("[HARD BULLET PLAYER]/HexaBody/PlayerModel/PlayerModel/Meshes/Suit");
            GameObject suit2 = GameObject.Find("[HARD BULLET PLAYER]/HexaBody/PlayerModel/PlayerModel/Meshes/BlackSuit");
            GameObject suit3 = GameObject.Find("[HARD BULLET PLAYER]/HexaBody/PlayerModel/PlayerModel/Meshes/Standart");
            for (int i = 0; i < 15; i++)
            {
                suit1.SetActive(true);
                suit2.SetActive(false);
                suit3.SetActive(false);
                yield return new WaitForSeconds(0.5f);
                suit1.SetActive(false);
                suit2.SetActive(true);
                suit3.SetActive(false);
                yield return new WaitForSeconds(0.5f);
                suit1.SetActive(false);
                suit2.SetActive(false);
                suit3.SetActive(true);
                yield return new WaitForSeconds(1f);
            }
            suit1.SetActive(true);
            suit2.SetActive(false);
            suit3.SetActive(false);
            yield return new WaitForSeconds(6f);
        }

        /// <summary>
        /// Upward gravity of 5 lifts loose bodies for 30 seconds. nomagg is true during this time
        /// and false after it.
        /// </summary>
        private IEnumerator tothesky()
        {
            Physics.gravity = new Vector3(0f, 5f, 0f);
            currenteffect = 2f;
            nomagg = true;
            yield return new WaitForSeconds(30f);
            Physics.gravity = new Vector3(0f, -9.8f, 0f);
            nomagg = false;
        }
        private IEnumerator nograv()
        {
            currenteffect = 3f;
            MelonLogger.Msg("You're on the moon now!!");
            Physics.gravity = new Vector3(0f, 0f, 0f);
            yield return new WaitForSeconds(30f);
            Physics.gravity = new Vector3(0f, -9.8f, 0f);
        }

        /// <summary>
        /// The current lightmap array is kept in a local so it can be put back. An empty array is
        /// assigned for 30 seconds. The post processing object is kept by reference, because
        /// GameObject.Find does not return inactive objects and could not find it again once it is
        /// disabled.
        /// </summary>
        private IEnumerator bakeunlighter()
        {
            currenteffect = 5f;
            LightmapData[] lightmapData = LightmapSettings.lightmaps;
            LightmapSettings.lightmaps = new LightmapData[0];
            GameObject postfx = GameObject.Find("[POST PROCESSING]");
            postfx.SetActive(false);
            yield return new WaitForSeconds(30f);
            postfx.SetActive(true);
            LightmapSettings.lightmaps = lightmapData;
        }

        private IEnumerator ExtremeGrav()
        {
            currenteffect = 6f;
            Physics.gravity = new Vector3(0f, -30f, 0f);
            yield return new WaitForSeconds(30f);
            Physics.gravity = new Vector3(0f, -9.8f, 0f);
        }

        /// <summary>
        /// A timeScale of 3 makes the game run at three times normal speed until it is set back to
        /// 1.
        /// </summary>
        private IEnumerator ExtraSpeedTime()
        {
            currenteffect = 7f;
            Time.timeScale = 3f;
            yield return new WaitForSeconds(30f);
            Time.timeScale = 1f;
        }

        /// <summary>
        /// The zero-second wait delays the search until after a yield. The player root is then
        /// widened on X by 1.3 for 30 seconds and looked up again before the reset.
        /// </summary>
        public IEnumerator stretchedres()
        {
            currenteffect = 8f;
            MelonLogger.Msg("stretched res");
            yield return new WaitForSeconds(0f);
            GameObject player = GameObject.Find("[HARD BULLET PLAYER]");
            player.transform.localScale = new Vector3(1.3f, 1f, 1f);
            yield return new WaitForSeconds(30f);
            player = GameObject.Find("[HARD BULLET PLAYER]");
            player.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        /// <summary>
        /// Resources.FindObjectsOfTypeAll also returns inactive objects. The Where query is
        /// deferred, so each loop runs the name search for "Enemy" again and deactivates what it
        /// finds.
        /// </summary>
        public IEnumerator NoMoreEnemies()
        {
            IEnumerable<GameObject> Enemies = Resources.FindObjectsOfTypeAll<GameObject>().Where(x => x.name.Contains("Enemy"));
            foreach (GameObject enemy in Enemies)
            {
                enemy.SetActive(false);
            }
            foreach (GameObject enemy in Enemies)
            {
                enemy.SetActive(false);
            }
            foreach (GameObject enemy in Enemies)
            {
                enemy.SetActive(false);
            }
            foreach (GameObject enemy in Enemies)
            {
                enemy.SetActive(false);
            }
            yield return new WaitForSeconds(30f);
        }

        /// <summary>
        /// Keeps a reference to the right hand in playerhandr, then waits 30 seconds.
        /// </summary>
        public IEnumerator GravityHands()
        {
            playerhandr = GameObject.Find("[HARD BULLET PLAYER]/HexaBody/PlayerModel/PlayerModel/root/pelvis/spine_01/spine_02/spine_03/clavicle_r/upperarm_r/lowerarm_r/hand_r");
            yield return new WaitForSeconds(30f);
        }

        public class Popups : MonoBehaviour
        {
            public static Transform spawnTrans;
            public static bool itemSpawned = false;
            public static int prevLoaded = 100;

            /// <summary>
            /// itemNum is 1-based into the .chaos files of the folder, so SpawnPopups(1) loads
            /// files[0]. With no files, that index is out of range.
            /// </summary>
            public static void SpawnPopups(int itemNum)
            {
                string[] files = Directory.GetFiles(MelonUtils.UserDataDirectory + "\\ChaosMod", "*.chaos");
                string filename = files[itemNum - 1];
                AssetBundle assetBundle = AssetBundle.LoadFromFile(filename);
                if (assetBundle == null)
                {
                    MelonLogger.Error("Failed");
                }
                else
                {
                    var gameObject = assetBundle.LoadAsset<GameObject>("ChaosPopups");
                    // The prefab is placed at height 1000, away from the play area. Unload(false)
                    // frees the bundle but keeps the loaded assets, so the instance stays valid.
                    UnityEngine.Object.Instantiate(gameObject, new Vector3(0f, 1000f, 0f), Quaternion.identity);
                    assetBundle.Unload(false);
                }
            }
        }
    }
}
