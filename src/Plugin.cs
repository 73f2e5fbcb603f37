/*
 * Acts as the BepInEx entry point. On load it stores the logger and config for other classes, sets
 * up RansomConfig, and patches netcode RPCs so that RansomNetworking is tied to PlayerControllerB
 * objects. On each scene load whose name matches, it creates a fresh object that carries the mod's
 * behaviour components.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.SceneManagement;
using RuntimeNetcodeRPCValidator;

namespace MyMonsterMod
{
    [BepInPlugin("ExampleAuthor.Ransom", "Ransom", "1.6.1")]
    [BepInDependency("NicholaScott.BepInEx.RuntimeNetcodeRPCValidator", "0.2.5")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so other classes can log through Plugin.Log; it is null until Awake runs.
        /// </summary>
        internal static ManualLogSource Log;
        public static ConfigFile ConfigFileInstance;
        private NetcodeValidator netcodeValidator;

        void Awake()
        {
            Log = Logger;
            Log.LogInfo("Ransom mod loaded.");
            ConfigFileInstance = Config;
            RansomConfig.Setup(Config);
            
            SceneManager.sceneLoaded += OnSceneLoaded;

            netcodeValidator = new("ExampleAuthor.Ransom");
            netcodeValidator.PatchAll();

            // RansomComplexHack looks for RansomNetworking on the local PlayerControllerB, so this
            // binding decides whether infection changes travel by RPC.
            netcodeValidator.BindToPreExistingObjectByBehaviour<RansomNetworking, PlayerControllerB>();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The Contains test already covers the exact name, so any scene with "Sample" in its
            // name matches. Each matching load creates another object.
            if (scene.name == "SampleSceneRelay" || scene.name.Contains("Sample"))
            {
                GameObject testGO = new GameObject("RansomTestObject");
                // All components share one GameObject, which lets RansomComplexHack find
                // RansomInfection with GetComponent.
                testGO.AddComponent<RansomJumpscare>();
                testGO.AddComponent<RansomInfection>();
                testGO.AddComponent<RansomSpawner>();
                testGO.AddComponent<RansomEdgeNoise>();
                testGO.AddComponent<RansomComplexHack>();
                testGO.AddComponent<RansomControlHack>();
                testGO.AddComponent<RansomBehaviour>();
            }
        }
    }
}
