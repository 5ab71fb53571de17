using UnityEngine;

/// <summary>
/// The graphics detail level, saved with the settings. Apply sets the terrains' tree draw
/// distance from TreeDrawDistances, one entry for each level.
/// </summary>
public static class VisualQuality
{
    public enum QualityLevel
    {
        LOW,
        MEDIUM,
        HIGH,
        ULTRA
    }

    public static QualityLevel level = QualityLevel.MEDIUM;

    public static int[] TreeDrawDistances;

    public static void Apply()
    {
        foreach (Terrain terrain in Terrain.activeTerrains)
            terrain.treeDistance = TreeDrawDistances[(int)level];
    }
}
