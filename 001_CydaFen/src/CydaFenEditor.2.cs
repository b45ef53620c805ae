/*
 * Declares a BepInEx plugin for the Rounds process, identified by the id and name below and
 * listing its two dependencies.
 */
using BepInEx;

namespace CydaFen
{
    [BepInDependency("com.teltelin.rounds.hazards")]
    [BepInDependency("io.olavim.rounds.mapsextended.editor")]
    [BepInPlugin(CydaFenEditor.ModId, CydaFenEditor.ModName, "1.0.2")]
    [BepInProcess("Rounds.exe")]
    public class CydaFenEditor : BaseUnityPlugin
    {
        public const string ModId = "com.teltelin.rounds.hazards.editor";
        public const string ModName = "CydaFen Editor";
    }
}
