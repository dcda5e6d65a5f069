/*
 * Mod asset kinds with explicit values grouped by range: 10 script, 100s world pieces, 200s
 * organization and club, 300 items, 400s characters, 500 missions, and 10000 upward for music
 * scores and icons.
 */
namespace ProjectSchoolNs.ModNs
{
    public enum ModAssetType
    {
        Unknown = 0,

        Script = 10,

        Wall = 100,

        Ground = 101,

        Furniture = 102,

        BuildingStyle = 103,

        Organization = 200,
        Club = 201,

        GameItem = 300,

        CharacterPart = 400,
        CharacterPartGroup = 401,
        CharacterStature = 402,
        Character = 403,
        CharacterBehaviour = 404,

        Mission = 500,

        MusicScore = 10000,

        DynamicIcon=10001,
    }
}
