/*
 * The host's part: loads CydaFen, then CydaFenEditor, as the plugin loader does, sets up the map
 * manager and a local player, spawns one of each hazard from its data on a map, enters it and runs
 * a few seconds of frames. Then it lists the editor's CydaFen category and sets one inspector
 * value. What it prints besides its own lines is the plugins' log.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using CydaFen.MapObjects;
using MapsExt;
using MapsExt.Editor;
using MapsExt.Properties;
using UnityEngine;

string folder = AppContext.BaseDirectory;
Chainloader.Load(Path.Combine(folder, "CydaFen.dll"));
Chainloader.Load(Path.Combine(folder, "CydaFenEditor.dll"));
EngineLoop.Frame();

var manager = new GameObject("MapManager");
manager.AddComponent<MapManager>();
manager.AddComponent<ChildRPC>();
PlayerManager players = new GameObject("PlayerManager").AddComponent<PlayerManager>();
Player player = players.CreatePlayer(new Vector2(0f, 0.2f));

Map map = new GameObject("Map").AddComponent<Map>();
MapObjectManager.Spawn(new LaserData { Position = new PositionProperty(0f, 0f), Scale = new ScaleProperty(10f, 0.5f), OffTime = new LaserOffTimeProperty(0.5f) }, map.transform);
MapObjectManager.Spawn(new LauncherData { Position = new PositionProperty(20f, 0f), Interval = new KickerIntervalProperty(1f) }, map.transform);
MapObjectManager.Spawn(new FlipperData { Position = new PositionProperty(30f, 0f), Scale = new ScaleProperty(4f, 0.5f) }, map.transform);
MapObjectManager.Spawn(new PortalData { Position = new PositionProperty(-20f, 0f), Link = new PortalLinkProperty(1f) }, map.transform);
MapObjectManager.Spawn(new PortalData { Position = new PositionProperty(-40f, 0f), Link = new PortalLinkProperty(1f) }, map.transform);
GameObject keg = MapObjectManager.Spawn(new PowderKegData { Position = new PositionProperty(50f, 0f) }, map.transform);
MapObjectManager.Spawn(new TeslaCoilData { Position = new PositionProperty(60f, 0f), ChargeTime = new TeslaChargeProperty(1f) }, map.transform);
GameObject crate = UnityEngine.Object.Instantiate(MapObjectManager.LoadCustomAsset<GameObject>("Box Destructible"), map.transform);
crate.transform.position = new Vector3(20f, 2f, 0f);
crate.SetActive(true);
map.Enter();

for (int frame = 1; frame <= 150; frame++)
{
    EngineLoop.Frame();
    if (frame % 10 == 0)
    {
        Console.WriteLine($"t={Time.time:F2}s  player health {player.data.health:F0}{(player.data.dead ? " (dead)" : "")}");
    }
}

Console.WriteLine("A shot breaks the powder keg:");
keg.GetComponent<DamagableEvent>().TakeDamage(Vector2.up * 1000f, keg.transform.position, null, player);
EngineLoop.Frame();
foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
{
    Console.WriteLine($"Playing: clip {source.clip.name} ({source.clip.length:F2} s) on '{source.name}'");
}

EngineLoop.Run(1f);

Console.WriteLine("Map editor, category CydaFen: " + string.Join(", ", MapEditor.Category("CydaFen")));
var editor = new MapEditor();
GameObject placed = editor.Place(new LaserData(), new GameObject("Editor map").transform);
var idle = editor.Inspect(placed)[0];
idle.Type(2.6f);
Console.WriteLine($"Inspector: '{idle.Name}' typed 2.6 shows {idle.Value} (LaserMono.offTime {placed.GetComponent<LaserMono>().offTime})");
