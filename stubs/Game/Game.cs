/*
 * Stand-in for the game's own classes (global namespace): players and their data, health and
 * damage, the crate's DamagableEvent, guns, the map and map manager, ChildRPC, options and feel.
 * The game's movement, camera and menus are not rebuilt: pushes and shakes are kept as plain
 * state that a caller can read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public PhotonView view;
    public bool dead;
    public float health = 100f;
    public float maxHealth = 100f;
    public HealthHandler healthHandler;
    public WeaponHandler weaponHandler;
    public Block block;
}

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
}

// Damage lowers the player's health by its length and kills at 0; pushes are kept.
public class HealthHandler : Damagable
{
    public readonly List<Vector2> forces = new List<Vector2>();
    public Player lastDamagingPlayer;

    private CharacterData Data => GetComponent<CharacterData>();

    public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        CharacterData data = Data;
        if (data.dead)
        {
            return;
        }

        lastDamagingPlayer = damagingPlayer;
        data.health = Mathf.Max(0f, data.health - damage.magnitude);
        if (data.health <= 0f)
        {
            data.dead = true;
        }
    }

    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Impulse, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        forces.Add(force);
    }
}

// The crate's health: the hit that empties it sets dead and raises DieAction.
public class DamagableEvent : Damagable
{
    public float maxHP = 100f;
    public float currentHP = 100f;
    public bool dead;
    public Player lastPlayer;
    public Action<Vector2> DieAction;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true, bool ignoreBlock = false)
    {
        if (dead)
        {
            return;
        }

        if (damagingPlayer != null)
        {
            lastPlayer = damagingPlayer;
        }

        currentHP -= damage.magnitude;
        if (currentHP <= 0f)
        {
            currentHP = 0f;
            dead = true;
            DieAction?.Invoke(damage);
        }
    }

    public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true) =>
        TakeDamage(damage, damagePosition, damagingWeapon, damagingPlayer, lethal);
}

public class Block : MonoBehaviour
{
    public float sinceBlock = float.MaxValue;

    public bool IsBlocking() => sinceBlock < 0.3f;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float bulletDamageMultiplier = 1f;
    public int numberOfProjectiles = 1;
    public int bursts;
    public float attackSpeed = 0.3f;
    public float attackSpeedMultiplier = 1f;
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo = 3;
    public float reloadTime = 1.5f;
    public float reloadTimeAdd;
    public float reloadTimeMultiplier = 1f;
}

public class ProjectileHit : MonoBehaviour
{
}

public class PlayerCollision : MonoBehaviour
{
    private Vector2 lastPos;
    public int ignoreWallFor;

    public void IgnoreWallForFrames(int frames) => ignoreWallFor = frames;

    private void FixedUpdate()
    {
        if (ignoreWallFor > 0)
        {
            ignoreWallFor--;
        }

        lastPos = transform.position;
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();

    private void Awake() => instance = this;

    // host: a player as the game's player prefab makes one, owned here unless mine is false
    public Player CreatePlayer(Vector2 position, bool mine = true)
    {
        var go = new GameObject("Player") { layer = LayerMask.NameToLayer("Player") };
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>();
        Player player = go.AddComponent<Player>();
        player.playerID = players.Count;
        player.data = go.AddComponent<CharacterData>();
        player.data.player = player;
        player.data.view = go.AddComponent<PhotonView>();
        player.data.view.IsMine = mine;
        player.data.healthHandler = go.AddComponent<HealthHandler>();
        player.data.block = go.AddComponent<Block>();
        player.data.weaponHandler = go.AddComponent<WeaponHandler>();
        var gun = new GameObject("Gun");
        gun.transform.SetParent(go.transform, false);
        player.data.weaponHandler.gun = gun.AddComponent<Gun>();
        go.AddComponent<PlayerCollision>();
        players.Add(player);
        return player;
    }
}

public class Map : MonoBehaviour
{
    public int levelID;
    public bool hasEntered;
    public Action mapIsReadyAction;
    public Action mapMovingOutAction;

    // host: the map has moved in and the round can start
    public void Enter()
    {
        hasEntered = true;
        mapIsReadyAction?.Invoke();
    }

    // host: the map leaves for the next one
    public void MoveOut()
    {
        hasEntered = false;
        mapMovingOutAction?.Invoke();
    }
}

public class MapManager : MonoBehaviour
{
    public static MapManager instance;

    private void Awake() => instance = this;
}

// Calls handed to every client by key; here this machine is the only client.
public class ChildRPC : MonoBehaviour
{
    public Dictionary<string, Action<Vector2>> childRPCsVector2 = new Dictionary<string, Action<Vector2>>();
    public Dictionary<string, Action<Vector2, Vector2, int>> childRPCsVector2Vector2Int = new Dictionary<string, Action<Vector2, Vector2, int>>();

    public void CallFunction(string key, Vector2 data)
    {
        if (childRPCsVector2.TryGetValue(key, out Action<Vector2> handler))
        {
            handler(data);
        }
    }

    public void CallFunction(string key, Vector2 a, Vector2 b, int c)
    {
        if (childRPCsVector2Vector2Int.TryGetValue(key, out Action<Vector2, Vector2, int> handler))
        {
            handler(a, b, c);
        }
    }
}

public static class TimeHandler
{
    public static float deltaTime => Time.deltaTime;
}

public static class Optionshandler
{
    public static float vol_Master = 1f;
    public static float vol_Sfx = 1f;
}

public static class GamefeelManager
{
    // The camera is not rebuilt: each shake is kept for a caller to read.
    public static readonly List<Vector2> shakes = new List<Vector2>();

    public static void GameFeel(Vector2 direction) => shakes.Add(direction);
}

public class NetworkPhysicsObject : MonoBehaviour
{
    public PhotonView photonView => GetComponent<PhotonView>();

    // The push is added to the body's velocity.
    public void BulletPush(Vector2 force, Vector2 localPoint, CharacterData asker)
    {
        GetComponent<Rigidbody2D>().velocity += force;
    }
}
