/*
 * One engine world for every test: both plugins are loaded once through the plugin loader, and
 * each test starts from a reset scene with a map manager, a player manager and a map.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using MapsExt;
using MapsExt.MapObjects;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydaFen.Tests
{
    internal static class World
    {
        static World()
        {
            Chainloader.Load(typeof(CydaFen).Assembly.Location);
            Chainloader.Load(typeof(CydaFenEditor).Assembly.Location);
            EngineLoop.Run(0.2f);
        }

        public static PlayerManager Players => PlayerManager.instance;

        // A fresh scene with the game's managers and a map, entered unless said otherwise, after
        // one frame, in which the plugin registers its explosion handler
        public static Map NewMap(bool entered = true)
        {
            EngineLoop.ResetScene();
            PhotonNetwork.IsMasterClient = true;
            PhotonNetwork.OfflineMode = true;
            var manager = new GameObject("MapManager");
            manager.AddComponent<MapManager>();
            manager.AddComponent<ChildRPC>();
            new GameObject("PlayerManager").AddComponent<PlayerManager>();
            Map map = new GameObject("Map").AddComponent<Map>();
            map.hasEntered = entered;
            EngineLoop.Frame();
            return map;
        }

        public static GameObject Spawn(MapObjectData data, Map map) => MapObjectManager.Spawn(data, map.transform);

        public static Player AddPlayer(float x, float y, bool mine = true) => Players.CreatePlayer(new Vector2(x, y), mine);

        // A solid body: static without a body type, else a body of that type
        public static GameObject Solid(float x, float y, RigidbodyType2D? bodyType = null)
        {
            var go = new GameObject("Solid");
            go.transform.position = new Vector3(x, y, 0f);
            go.AddComponent<BoxCollider2D>();
            if (bodyType.HasValue)
            {
                go.AddComponent<Rigidbody2D>().bodyType = bodyType.Value;
            }

            return go;
        }

        // Everything written to the console while the action runs
        public static string Log(Action action)
        {
            TextWriter console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return captured.ToString();
        }

        public static SpriteRenderer Child(GameObject go, string name) =>
            go.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == name);
    }
}
