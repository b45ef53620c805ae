/*
 * Registers the editor add-on as a BepInEx plugin that loads only in the game process and only
 * when both listed plugins are present.
 */
using BepInEx;
namespace CydaFen
{
    [BepInDependency("com.teltelin.rounds.hazards", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("io.olavim.rounds.mapsextended.editor", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(ModId, ModName, "1.2.0")]
    [BepInProcess("Rounds.exe")]
    public class CydaFenEditor : BaseUnityPlugin
    {
        public const string ModId = "com.teltelin.rounds.hazards.editor";
        public const string ModName = "CydaFen Editor";
    }
}
