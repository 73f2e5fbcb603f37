// Stand-in for RuntimeNetcodeRPCValidator: RPCs are plain calls here (see Unity.Netcode.cs), so
// patching only reports; binding adds a behaviour to every target present when a scene loads.
using BepInEx.Logging;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RuntimeNetcodeRPCValidator
{
    public class NetcodeValidator
    {
        private readonly ManualLogSource log = new ManualLogSource("NetcodeValidator");
        private readonly string pluginGuid;

        public NetcodeValidator(string pluginGuid) { this.pluginGuid = pluginGuid; }

        public void PatchAll() => log.LogInfo($"{pluginGuid}: RPCs patched (plain calls on this stand-in)");

        public void BindToPreExistingObjectByBehaviour<TCustomBehaviour, TNativeBehaviour>()
            where TCustomBehaviour : NetworkBehaviour
            where TNativeBehaviour : Component
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                foreach (TNativeBehaviour target in Object.FindObjectsOfType<TNativeBehaviour>())
                    if (target.GetComponent<TCustomBehaviour>() == null) target.gameObject.AddComponent<TCustomBehaviour>();
            };
        }
    }
}
