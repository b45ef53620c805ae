/*
 * The editor plugin's CydaFen objects, placed through the map editor, and their inspector
 * sliders.
 */
using System.Linq;
using CydaFen.MapObjects;
using MapsExt.Editor;
using MapsExt.Properties;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// World.NewMap runs before every placement, so each call starts on a fresh map, even
        /// within one test; the returned object is what the editor built from the data.
        /// </summary>
        private static GameObject Place(MapEditor editor, MapsExt.MapObjects.MapObjectData data)
        {
            World.NewMap();
            return editor.Place(data, new GameObject("Editor map").transform);
        }

        [Fact]
        public void EditorListsAndPlacesEachHazardWithItsBehaviourAndValues()
        {
            World.NewMap();
            // The CydaFen category must hold exactly these six names in this order, so adding or
            // renaming a hazard changes this expectation.
            Assert.Equal(new[] { "Flipper", "Laser", "Launcher", "Portal", "Powder Keg", "Tesla Coil" }, MapEditor.Category("CydaFen"));
            var editor = new MapEditor();
            // Each line sets one property on the data and reads it back from the component; the
            // portal link goes in as 3f and comes back as the int 3.
            Assert.Equal(4f, Place(editor, new LaserData { OnTime = new LaserOnTimeProperty(4f) }).GetComponent<LaserMono>().onTime);
            Assert.Equal(2f, Place(editor, new LauncherData { Interval = new KickerIntervalProperty(2f) }).GetComponent<LauncherMono>().interval);
            Assert.Equal(-20f, Place(editor, new FlipperData { FlipAngle = new FlipAngleProperty(-20f) }).GetComponent<FlipperMono>().flipAngle);
            Assert.Equal(3, Place(editor, new PortalData { Link = new PortalLinkProperty(3f) }).GetComponent<PortalMono>().link);
            Assert.Equal(9f, Place(editor, new TeslaCoilData { Radius = new TeslaRadiusProperty(9f) }).GetComponent<TeslaCoilMono>().radius);

            // One frame after it is placed in the editor, the keg's body is still not simulated
            // and it carries neither Damagable nor PowderKegMono.
            GameObject keg = Place(editor, new PowderKegData());
            EngineLoop.Frame();
            Assert.False(keg.GetComponent<Rigidbody2D>().simulated);
            Assert.Null(keg.GetComponent<Damagable>());
            Assert.Null(keg.GetComponent<PowderKegMono>());
        }

        [Fact]
        public void InspectorShowsOneSliderPerPropertyWithTheComponentsValue()
        {
            var editor = new MapEditor();
            // Sliders come in a fixed order for each object type, and these values are the
            // defaults of fresh data; for example, a new laser shows 3, 1, 2 and 0.
            Assert.Equal(new[] { 3f, 1f, 2f, 0f }, editor.Inspect(Place(editor, new LaserData())).Select(e => e.Value));
            Assert.Equal(new[] { "Fires every (s)", "Cycle delay (s)", "Launch speed" }, editor.Inspect(Place(editor, new LauncherData())).Select(e => e.Name));
            Assert.Equal(new[] { 3f, 0f, 35f, 55f }, editor.Inspect(Place(editor, new FlipperData())).Select(e => e.Value));
            Assert.Single(editor.Inspect(Place(editor, new PortalData())));
            Assert.Equal(new[] { 6f, 5f, 40f }, editor.Inspect(Place(editor, new TeslaCoilData())).Select(e => e.Value));
        }

        [Fact]
        public void TypedValuesAreClampedAndSnappedBeforeTheyAreWrittenAndSnapshotted()
        {
            var editor = new MapEditor();
            GameObject laser = Place(editor, new LaserData());
            // Slider 0 of a laser writes LaserMono.offTime, as the asserts below show.
            var idle = editor.Inspect(laser)[0];
            // A typed 2.6 is stored as 2.5 and a typed 70 is capped at 60; each typed value adds
            // one snapshot, which gives a count of 2.
            idle.Type(2.6f);
            Assert.Equal(2.5f, laser.GetComponent<LaserMono>().offTime);
            idle.Type(70f);
            Assert.Equal(60f, idle.Value);
            Assert.Equal(2, editor.Snapshots.Count);

            // Placing with the laser's parent, rather than through Place, keeps the flipper on the
            // same map.
            GameObject flipper = editor.Place(new FlipperData(), laser.transform.parent);
            var sliders = editor.Inspect(flipper);
            // Slider 0 is the flipper's interval and slider 3 its angle: 0.2 is raised to 0.5 and
            // -47 is limited to -45.
            sliders[0].Type(0.2f);
            sliders[3].Type(-47f);
            Assert.Equal(0.5f, flipper.GetComponent<FlipperMono>().interval);
            Assert.Equal(-45f, flipper.GetComponent<FlipperMono>().flipAngle);

            GameObject coil = editor.Place(new TeslaCoilData(), laser.transform.parent);
            // Typing 13 into the coil's third slider stores damagePercent 15, and the portal's 3.6
            // becomes link 4.
            editor.Inspect(coil)[2].Type(13f);
            Assert.Equal(15f, coil.GetComponent<TeslaCoilMono>().damagePercent);
            GameObject portal = editor.Place(new PortalData(), laser.transform.parent);
            editor.Inspect(portal)[0].Type(3.6f);
            Assert.Equal(4, portal.GetComponent<PortalMono>().link);
        }

        [Fact]
        public void DragIsClampedToTheSliderWritesAtEachChangeAndSnapshotsOnlyWhenReleased()
        {
            var editor = new MapEditor();
            GameObject laser = Place(editor, new LaserData());
            var idle = editor.Inspect(laser)[0];
            // Dragging is held to the slider's range: 4.1 gives 4 and 25 gives 10, although typing
            // accepted up to 60 above.
            idle.Drag(4.1f);
            Assert.Equal(4f, laser.GetComponent<LaserMono>().offTime);
            idle.Drag(25f);
            Assert.Equal(10f, laser.GetComponent<LaserMono>().offTime);
            // Drags write to the component at once but add no snapshot; Release adds a single one
            // holding the final value of 10.
            Assert.Empty(editor.Snapshots);
            idle.Release();
            Assert.Single(editor.Snapshots);
            Assert.Contains(editor.Snapshots[0], p => p is LaserOffTimeProperty off && off.Value == 10f);
        }
    }
}
