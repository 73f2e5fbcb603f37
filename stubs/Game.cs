// Stand-in for the game's own types that the plug-in uses: the network manager's local player,
// the round and its moons, the time of day, players, grabbable scrap and the landmine explosion.
// A host builds the scene from these; they hold state and apply damage, nothing more.
using System;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameNetworkManager
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
}

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class SelectableLevel
{
    public string PlanetName;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
}

public class StartOfRound
{
    public static StartOfRound Instance;
    public bool shipHasLanded;
    public SelectableLevel currentLevel;
    public SelectableLevel[] levels;
}

public class TimeOfDay
{
    public static TimeOfDay Instance;
    public int hour;
}

public class Item
{
    public bool isScrap;
}

public class GrabbableObject : NetworkBehaviour
{
    public int scrapValue;
    public Item itemProperties;
    public bool isInShipRoom;
    public bool isHeld;

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;
}

public class PlayerActions
{
    public MovementActions Movement;

    public class MovementActions
    {
        public InputAction Look;
    }
}

public class Landmine
{
    /// <summary>Kills the players within killRange and damages those within damageRange.</summary>
    public static void SpawnExplosion(Vector3 explosionPosition, bool spawnExplosionEffect, float killRange, float damageRange,
        int nonLethalDamage, float physicsForce, GameObject overridePrefab, bool goThroughCar)
    {
        Console.WriteLine($"Explosion at {explosionPosition}");
        foreach (PlayerControllerB player in UnityEngine.Object.FindObjectsOfType<PlayerControllerB>())
        {
            float distance = Vector3.Distance(player.transform.position, explosionPosition);
            if (distance < killRange) player.KillPlayer(Vector3.zero);
            else if (distance < damageRange) player.DamagePlayer(nonLethalDamage);
        }
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public int health = 100;
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool isTypingChat;
        public bool inTerminalMenu;
        public ulong playerClientId;
        public float sprintMeter = 1f;
        public PlayerActions playerActions;
        public GrabbableObject currentlyHeldObjectServer;

        public void DamagePlayer(int damageNumber)
        {
            if (isPlayerDead) return;
            health -= damageNumber;
            if (health <= 0) KillPlayer(Vector3.zero);
        }

        public void KillPlayer(Vector3 bodyVelocity)
        {
            if (isPlayerDead) return;
            health = 0;
            isPlayerDead = true;
        }
    }
}
