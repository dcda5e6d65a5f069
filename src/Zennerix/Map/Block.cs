/*
 * Holds the per-cell state of the map grid. Flags for walls, doors, windows, wallpaper, furniture,
 * ground, carpet, ceiling and hollows are packed into the State bitfield, alongside ids, lighting,
 * vegetation and cleanliness. Some setters raise MapModule.OnStructureStateChanged on every call,
 * some only when State changed, and others write bits without raising it at all. Movement checks
 * read these bits, and the block also tracks broken furniture so it can show one shared wreckage
 * object.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using CydaLin;

namespace Zennerix.Map
{
    public sealed class Block {
        public enum FurnitureSlot {
            ground,
            WallPaper_N,
            WallPaper_E,
            WallPaper_S,
            WallPaper_W,
            Window_N,
            Window_E,
            Window_S,
            Window_W,
            count
        }
        public Vector3Int pos;
        public int groundID;
        public float GrassHeight;
        public float FlowerHeight;
        public int FlowerID;
        public float Cleanliness;
        private long mainFurniture;
        /// <summary>
        /// One transparency per window side, kept in 0..1 by SetWindowTransparency and packed by
        /// transparencyCompressed.
        /// </summary>
        private readonly float[] windowTransparency = new float[4];
        /// <summary>
        /// Window and wallpaper ids, four per block and indexed like their State bits; 0 means
        /// none.
        /// </summary>
        private long[] window;
        private long[] wallPaper;
        public bool abovePillar;
        public int buildableBase;
        public Color lightIntensity;
        /// <summary>
        /// Reinterprets the four bytes of the Color32 conversion, which clamps each channel to
        /// 0..255, as one uint. On little-endian platforms r lands in the lowest byte.
        /// </summary>
        public unsafe uint lightIntensityCompressed {
            get {
                Color32 color = lightIntensity;
                return *(uint*)&color;
            }
        }

        /// <summary>
        /// Packs each window transparency into 6 bits, scaled to 0..63 and truncated, with index 0
        /// in the highest group. For example, transparencies 1, 0, 0, 0.5 give 63&lt;&lt;18 + 31 =
        /// 16515103.
        /// </summary>
        public uint transparencyCompressed {
            get {
                uint result = 0;
                for (int i = 0; i < windowTransparency.Length; ++i) {
                    result <<= 6;
                    result += (uint)(windowTransparency[i] * 63);
                }
                return result;
            }
        }



        /// <summary>
        /// Bit positions inside State. Windows and wallpaper each take four bits from their
        /// offsets, indexed 0 to 3, while walls and doors add the direction's integer value to
        /// their offsets.
        /// </summary>
        public const int Furniture_Offset = 1;
        const int Wall_Offset = 2;
        const int Window_Offset = 6;
        const int WallPaper_Offset = 10;
        public const int Carpet_Offset = 15;
        public const int Ceiling_Offset = 16;
        const int Door_Offset = 18;
        public const int Ground_Offset = 22;
        public const int UnderHollow_Offset = 23;

        private readonly HashSet<FurnitureInstance> brokenFurnitures = new HashSet<FurnitureInstance>();
        /// <summary>
        /// Starts at 0, so a new block has no walls, ground, furniture or other flags set.
        /// </summary>
        public int State;

        void SetStateAndNotify(int state) {
            int oldState = State;
            State = state;
            if (oldState != State) {
                Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
            }
        }

        public bool inside {
            get { return State.GetBit(0); }
            set { SetStateAndNotify(State.SetBit(0, value)); }
        }

        public bool haveGround {
            get { return UnityExtensions.Extensions.GetBit(State, Ground_Offset); }
            set {
                // Ground cannot be added above a hollow or removed above a pillar; such requests
                // are ignored and raise no event.
                if (value && isAboveHollow) {
                    return;
                }
                if (!value && abovePillar) {
                    return;
                }
                int oldState = State;
                UnityExtensions.Extensions.SetBit(ref State, Ground_Offset, value);
                // Removing ground resets any cleanliness below 1 at this position back to 1.
                if (!value && Cleanliness < 1) {
                    Module<MapModule>.Instance.CleanlinessSubModule.SetCleanliness(pos, 1);
                }
                if (oldState != State) {
                    Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
                }
            }
        }

        public bool isUnderHollow {
            get { return UnityExtensions.Extensions.GetBit(State, UnderHollow_Offset); }
            set {
                int oldState = State;
                UnityExtensions.Extensions.SetBit(ref State, UnderHollow_Offset, value);
                if (oldState != State) {
                    Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
                }
            }
        }

        public bool isAboveHollow;
        public bool canGoUp;
        public bool canGoDown;
        public bool haveMainFurniture {
            get { return State.GetBit(Furniture_Offset); }
        }

        public bool haveAnyWall {
            get {
                foreach (FourDirIndex item in EnumUtil<FourDirIndex>.values) {
                    if (HaveWall(item)) return true;
                }
                return false;
            }
        }

        public bool haveCarpet {
            get { return UnityExtensions.Extensions.GetBit(State, Carpet_Offset); }
            // Carpet and ceiling writes change State without raising the change event.
            set { UnityExtensions.Extensions.SetBit(ref State, Carpet_Offset, value); }
        }

        public bool haveCeiling {
            get { return UnityExtensions.Extensions.GetBit(State, Ceiling_Offset); }
            set { UnityExtensions.Extensions.SetBit(ref State, Ceiling_Offset, value); }
        }

        /// <summary>
        /// Marks or clears the furniture bit without touching the stored furniture id, and always
        /// raises the event.
        /// </summary>
        public void SetMainFurniturePlaceHolder(bool occupy) {
            State = State.SetBit(Furniture_Offset, occupy);
            Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
        }

        public void ModifyLightIntensity(Color delta) {
            lightIntensity += delta;
            Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
        }

        public bool HaveWall(FourDirIndex direction) {
            return State.GetBit(Wall_Offset + (int)direction);
        }

        public bool HaveDoor(FourDirIndex direction) {
            return State.GetBit(Door_Offset + (int)direction);
        }

        public bool HaveWindow(FourDirIndex direction) {
            return State.GetBit(Window_Offset + (int)direction);
        }

        /// <summary>
        /// A side is passable when it has no wall, or when its wall has a door.
        /// </summary>
        public bool CanPass(FourDirIndex direction) {
            return !HaveWall(direction) || HaveDoor(direction);
        }

        public bool CanPass(SixDirAxis dir) {
            // The horizontal axes map to the four wall sides and the vertical ones to canGoUp and
            // canGoDown; any unlisted value counts as impassable.
            switch (dir) {
                case SixDirAxis.PositiveX:
                    return CanPass(FourDirIndex.right);
                case SixDirAxis.PositiveY:
                    return canGoUp;
                case SixDirAxis.PositiveZ:
                    return CanPass(FourDirIndex.forward);
                case SixDirAxis.NegativeX:
                    return CanPass(FourDirIndex.left);
                case SixDirAxis.NegativeY:
                    return canGoDown;
                case SixDirAxis.NegativeZ:
                    return CanPass(FourDirIndex.back);
            }
            return false;
        }

        /// <summary>
        /// 此方块出口是否可以通行
        /// </summary>
        /// <param name="direction">XZ平面方向，只需要考虑+-1的情况</param>
        /// <returns>能否通行</returns>
        /// <remarks>
        /// 从此方块向此方块的上下左右通行只需要考虑单一方向，
        /// 但向斜方向行动就需要同时考虑左右或上下，
        /// 因为在建筑物的拐角处，角落可能是走的通的可因为对角方块没有地面就走不了这一块了
        /// </remarks>
        public bool CanPassAnd(Vector2Int direction) {
            // Every non-zero axis must pass, a zero vector passes, and components other than ±1
            // are ignored. For (1,-1), both the right and back sides must be open.
            if (direction.x == 1) {
                if (!CanPass(FourDirIndex.right)) return false;
            }
            else if (direction.x == -1) {
                if (!CanPass(FourDirIndex.left)) return false;
            }
            if (direction.y == 1) {
                if (!CanPass(FourDirIndex.forward)) return false;
            }
            else if (direction.y == -1) {
                if (!CanPass(FourDirIndex.back)) return false;
            }
            return true;
        }

        public bool CanPassDiagonal(Vector3Int diagonal) {
            Vector3Int pos = this.pos + diagonal;
            // A diagonal into a missing block is impassable. Otherwise both ends are checked: for
            // a diagonal of (1,0,1), this block needs its right and forward sides open, and the
            // target block needs its left and back sides open.
            if (!Module<MapModule>.Instance.TryGetBlock(pos, out Block block)) return false;
            Vector2Int direction = diagonal.XZ();
            //斜方向上，等效为同时想左右或前后行走，拐角处这些方向都需要被设置，否则可能找到怪怪的路径
            return CanPassAnd(direction) && block.CanPassAnd(-direction);
        }

        public bool CanPassOr(Vector2Int direction) {
            // Unlike CanPassAnd, one open side among the given axes is enough, and a zero vector
            // returns false.
            if (direction.x == 1) {
                if (CanPass(FourDirIndex.right)) return true;
            }
            else if (direction.x == -1) {
                if (CanPass(FourDirIndex.left)) return true;
            }
            if (direction.y == 1) {
                if (CanPass(FourDirIndex.forward)) return true;
            }
            else if (direction.y == -1) {
                if (CanPass(FourDirIndex.back)) return true;
            }
            return false;
        }

        public long MainFurniture {
            get { return mainFurniture; }
            // Any non-zero id sets the furniture bit and 0 clears it; the change event is always
            // raised.
            set {
                mainFurniture = value;
                State = State.SetBit(1, mainFurniture != 0);
                Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
            }
        }

        public long[] Window {
            get { return window; }
        }

        public long[] WallPaper {
            get { return wallPaper; }
        }

        public void SetWindow(int index, long instanceId, bool apply) {
            // With apply, the id is stored and all four window bits are rebuilt from the array
            // before the event is raised. Without apply, only this index's bit changes, the stored
            // id stays as it was and no event is raised.
            if (apply) {
                window[index] = instanceId;
                RefreshWindowState();
                Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
            }
            else
            {
                State = State.SetBit(Window_Offset + index, instanceId != 0);
            }
        }

        public void SetWindowTransparency(int index, float value) {
            // Clamping to 0..1 keeps transparencyCompressed within 6 bits per window.
            windowTransparency[index] = Mathf.Clamp01(value);
            Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
        }

        public void SetDoor(FourDirIndex direction, long instanceId) {
            // Only the door bit changes; no door id is stored and no event is raised.
            State = State.SetBit(Door_Offset + (int)direction, instanceId != 0);
        }

        public void SetWallPaper(int index, long instanceId, bool apply) {
            if (apply) {
                WallPaper[index] = instanceId;
                RefreshWallPaper();
                Module<MapModule>.Instance.OnStructureStateChanged?.Invoke(this);
            }
            else {
                State = State.SetBit(WallPaper_Offset + index, instanceId != 0);
            }
        }

        public void SetWall(FourDirIndex dir, bool isWall) {
            State = State.SetBit(Wall_Offset + (int)dir, isWall);
        }

        public void SetWall(int dir, bool isWall) {
            State = State.SetBit(Wall_Offset + dir, isWall);
        }

        /// <summary>
        /// Rebuilds all window bits from the stored ids, which overwrites any bit set earlier
        /// through SetWindow without apply.
        /// </summary>
        public void RefreshWindowState() {
            State = State.SetBit(Window_Offset, Window[0] != 0);
            State = State.SetBit(Window_Offset + 1, Window[1] != 0);
            State = State.SetBit(Window_Offset + 2, Window[2] != 0);
            State = State.SetBit(Window_Offset + 3, Window[3] != 0);
        }

        public void RefreshWallPaper() {
            State = State.SetBit(WallPaper_Offset, WallPaper[0] != 0);
            State = State.SetBit(WallPaper_Offset + 1, WallPaper[1] != 0);
            State = State.SetBit(WallPaper_Offset + 2, WallPaper[2] != 0);
            State = State.SetBit(WallPaper_Offset + 3, WallPaper[3] != 0);
        }

        public Block(Vector3Int _pos) {
            pos = _pos;
            groundID = 0;
            window = new long[4];
            wallPaper = new long[4];
            GrassHeight = 0;
            FlowerHeight = 0;
            FlowerID = 0;
            Cleanliness = 1;
        }

        GameObject wreckage;
        public void SetBrokenFurniture(FurnitureInstance furniture, bool add) {
            // Broken furniture is always recorded, but the wreckage object is created or shown
            // only once the map is loaded.
            if (add) {
                brokenFurnitures.Add(furniture);
                if (!Module<MapModule>.Instance.MapIsLoaded) {
                    return;
                }
                // Each block has one wreckage object, created at the first broken furniture's
                // position under its parent and reused after that. Unity's null check also
                // recreates it if it was destroyed.
                if (!wreckage) {
                    wreckage = GameObject.Instantiate(Module<DisasterModule>.Instance.Config.FurnitureWreckage);
                    wreckage.transform.SetParent(furniture.Furnitureinstance.transform.parent);
                    wreckage.transform.position = furniture.Furnitureinstance.transform.position;
                }
                wreckage.SetActive(true);
                return;
            }
            // Removing furniture that was never recorded does nothing, and the wreckage is hidden
            // only when the last recorded piece is removed.
            if (!brokenFurnitures.Remove(furniture)) {
                return;
            }
            if (wreckage && brokenFurnitures.Count == 0) {
                wreckage.SetActive(false);
            }
        }
    }
}
