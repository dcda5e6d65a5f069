using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Xunit;
using Zennerix;

namespace ProjectSchool.GameTests
{
    public class BuildModeTests
    {
        [Fact]
        public void GroundBuildingsRoomsAndHollowsAreBuilt() => GameProcess.Run(typeof(BuildModeTests), nameof(BuildAndRemove));

        [Fact]
        public void FurnitureIsPlacedMovedAndSold() => GameProcess.Run(typeof(BuildModeTests), nameof(PlaceMoveAndSellFurniture));

        [Fact]
        public void TheShopSellsAnItem() => GameProcess.Run(typeof(BuildModeTests), nameof(BuyFromTheShop));

        [Fact]
        public void ABlueprintIsLoadedAgainAfterARestart()
        {
            var data = GameProcess.NewDataFolder();
            GameProcess.Run(typeof(BuildModeTests), nameof(SaveBlueprint), data);
            GameProcess.Run(typeof(BuildModeTests), nameof(LoadBlueprint), data);
        }

        static readonly Vector3Int Ground = new Vector3Int(5, 0, 5);
        static readonly Vector3Int Above = new Vector3Int(5, 1, 5);

        static void BuildAndRemove()
        {
            Play.NewGame();
            var map = Module<MapModule>.Instance;
            map.SetGround(new Vector3Int(2, 0, 2), 1);
            Play.Frames(2);
            Assert.Equal(1, map.GetGroundID(new Vector3Int(2, 0, 2)));

            var building = map.BuildingSubModule.CreateBuilding(Utilities.NewUniqueLongId(), 1);
            map.AddBuildingPoints(building, new[] { Ground, Above }, BuildingSubModule.GetBuildingStyleById(1));
            Play.Frames(2);
            Assert.Same(building, map.GetBuilding(Ground));

            var room = map.RoomSubModule.CreateNewRoom("Room");
            Assert.Equal(1, map.AddRoomPoints(room, new List<Vector3Int> { Ground }));
            Assert.Same(room, map.GetArea(Ground));

            building.SetHolesFromAbove(new[] { Above }, true);
            Assert.True(building.IsManualHole(Above));

            var removed = new List<Vector3Int>();
            map.RemoveBuildingPoints(building, 1, new[] { Above }, removed, true);
            Play.Frames(2);
            Assert.Equal(new[] { Above }, removed);
            Assert.Null(map.GetBuilding(Above));
        }

        static void PlaceMoveAndSellFurniture()
        {
            Play.NewGame();
            var furnitures = Module<MapModule>.Instance.MapFurnitureSubModule;
            var school = Module<SchoolModule>.Instance;
            var chair = furnitures.CreateNewFurniture(1, Ground, FourDirAxis.PositiveZ, Vector3.one);
            Play.Frames(30);
            furnitures.MoveFurniture(chair, Ground + Vector3Int.right, FourDirAxis.PositiveX);
            Assert.Equal(Ground + Vector3Int.right, chair.pos);
            Assert.Equal(FourDirAxis.PositiveX, chair.dir);

            var money = school.money;
            furnitures.DeleteFurniture(chair, true);
            Assert.True(chair.IsDestroy);
            Assert.Equal(money + chair.furniture.GetSellPrice(), school.money);
        }

        static void BuyFromTheShop()
        {
            Play.NewGame();
            var shop = Module<OtherForcesModule>.Instance.shopList.Single();
            var notebook = shop.CurrentItem.value.Single();
            var stock = shop.CurrentItemCount.value[0];
            var school = Module<SchoolModule>.Instance;
            school.AddMoney(100, MoneyUseType.other);
            var money = school.money;

            shop.BuyItem(notebook, 1);

            Assert.Equal(money - 50, school.money);
            Assert.Equal(stock - 1, shop.CurrentItemCount.value[0]);
            Assert.Contains(Module<SchoolBagModule>.Instance.SchoolgameItem, i => i.template == notebook);
        }

        static void SaveBlueprint()
        {
            Play.NewGame();
            var blueprint = ScriptableObject.CreateInstance<PlayerFacilityBlueprint>();
            blueprint.occupy = new[] { Vector3Int.zero };
            blueprint.SaveFile("bp.two", "a blueprint");
        }

        static void LoadBlueprint()
        {
            Play.NewGame();
            var blueprint = Module<MapModule>.Instance.FacilitySubModule.PlayerBlueprintDict["bp.two"];
            Assert.Equal("a blueprint", blueprint.desc);
        }
    }
}
