/*
 * Captures an organization's room as cell offsets and furniture placements, all relative to the
 * room's average cell. The editor subclass is an asset with an extra overridePrice. The player
 * subclass also stores the organization's star rank and can be written to and read back from JSON
 * files in a FacilityBlueprints folder under persistentDataPath, one file per blueprint named
 * after it.
 */
using Helpers2;
using Zennerix;
using ProjectSchoolNs.OrganizationalNs;
using FrameworkNs;
using System.IO;
using System.Linq;
using UnityEngine;
using ProjectSchoolNs.SchoolNs;

namespace ProjectSchoolNs.WorldNs
{
    public abstract class FacilityBlueprint : ScriptableObject
    {
        [OrganizationSelector]
        public long typeOrgID;
        public Vector3Int[] occupy;
        public FacilityBlueprintFurniture[] furnitures;
        public virtual void Save(Organization org)
        {
            // A missing organization leaves the blueprint unchanged.
            if (!org)
                return;
            typeOrgID = org.TemplateId;
            occupy = org.MapFacility.Room.Occupy.ToArray();
            // For cells (0,0,0), (2,0,0) and (4,0,0) the centre is (2,0,0), giving offsets
            // (-2,0,0), (0,0,0) and (2,0,0). Furniture positions are shifted by the same centre.
            Vector3Int center = occupy.Average().ToVector3Int();
            for (int i = 0; i < occupy.Length; i++)
            {
                occupy[i] -= center;
            }
            // Furniture that MapFurnitureSubModule reports as not clonable is left out of the
            // blueprint.
            furnitures = org.MapFacility.Room.FurnitureInstances.Where(f =>
            Module<MapModule>.Instance.MapFurnitureSubModule.CheckCanClone(f.furniture))
            .Convert<FurnitureInstance, FacilityBlueprintFurniture>(
            fi => new FacilityBlueprintFurniture(fi, center)).ToArray();
        }
        public bool IsFurnitureUnlocked()
        {
            foreach (var f in furnitures)
            {
                // Furniture whose template cannot be found is ignored and does not block the
                // blueprint; an empty furniture list returns true.
                if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(f.typeID, out var furniture)
                    && !Module<SchoolModule>.Instance.CheckFurnitureIsUnlock(furniture as Furniture))
                    return false;
            }
            return true;
        }
    }
    [CreateAssetMenu(menuName = "DataTable/MapData/Facility/FacilityBlueprint")]
    public class EditorFacilityBlueprint : FacilityBlueprint
    {
        public int overridePrice;

    }
    [System.Serializable]
    public struct FacilityBlueprintFurniture
    {
        [FurnitureSelector]
        public long typeID;
        public Vector3Int pos;
        public FourDirAxis dir;
        public FacilityBlueprintFurniture(FurnitureInstance furniture, Vector3Int center)
        {
            this.typeID = furniture.furniture.Id;
            this.pos = furniture.pos - center;
            this.dir = furniture.dir;
        }
    }
    public class PlayerFacilityBlueprint : FacilityBlueprint
    {
        public string desc;
        public int star;
        static string playerDirectory => Path.Combine(Application.persistentDataPath, "FacilityBlueprints");
        public override void Save(Organization org)
        {
            base.Save(org);
            star = org.StarRank;
        }
        public void SaveFile(string name, string desc)
        {
            // The object name also becomes the file name in GetPlayerFilePath, so saving under an
            // existing name overwrites that file.
            base.name = name;
            this.desc = desc;
            string jsonData = UnityEngine.JsonUtility.ToJson(this);
            // Directory and write failures are logged rather than thrown, so callers get no signal
            // that the save failed.
            try
            {
                Directory.CreateDirectory(playerDirectory);

                File.WriteAllText(GetPlayerFilePath(), jsonData);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        public string GetPlayerFilePath()
        {
            return playerDirectory + "/" + name + ".json";
        }
        public static System.Collections.Generic.List<PlayerFacilityBlueprint> PlayerLoadAll()
        {
            Directory.CreateDirectory(playerDirectory);
            System.Collections.Generic.List<PlayerFacilityBlueprint> result = new System.Collections.Generic.List<PlayerFacilityBlueprint>();
            if (Directory.Exists(playerDirectory))
                foreach (var item in Directory.GetFiles(playerDirectory, "*.json"))
                {
                    try
                    {
                        string jsonData = File.ReadAllText(item);
                        PlayerFacilityBlueprint PlayerFacilityBlueprint = ScriptableObject.CreateInstance<PlayerFacilityBlueprint>();
                        // Each file fills a fresh instance. A file that cannot be read or parsed
                        // is logged and skipped, and the rest still load.
                        UnityEngine.JsonUtility.FromJsonOverwrite(jsonData, PlayerFacilityBlueprint);
                        result.Add(PlayerFacilityBlueprint);
                        string path = Path.GetFileNameWithoutExtension(item);
                        // The name is taken from the file name, so it matches the path that
                        // SaveFile would write.
                        PlayerFacilityBlueprint.name = path;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            return result;
        }
    }
}
