/// <summary>
/// Lookups by integer id for spots, locations, item, fish and trophy types, and fish area info.
/// </summary>
public interface IGlobalObjectsProvider
{
    Spot GetSpot(int id);
    Location GetLocation(int id);
    ItemType GetItemType(int id);
    FishType GetFishType(int id);
    ItemType GetUnlockedItemType(int id);
    TrophyType GetTrophyType(int id);
    FishAreaInfo GetFishAreaInfo(int id);
}
