/*
 * Runs the earthquake disaster from start to end. OnUpdate counts down a cooldown. When it runs
 * out during allowed hours, OnUpdate raises a forecast with a magnitude drawn from the school's
 * smooth level and the disaster intensity, and starts a quake at a random player point when the
 * forecast timer expires; TriggerEarthquake can also start one directly. Starting takes a snapshot
 * of the furniture and building cells near the centre. Each later frame shakes the camera, sends
 * characters into refuge, run or panic behaviours, and lowers furniture HP and the per-building
 * damage records held by DisasterModule. When progress reaches duration, EndEarthquake releases
 * the save and time locks, clears the quake behaviours and restores moved furniture, and Conclude
 * pays a reward scaled by the share of students who took refuge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;
using NPOI.SS.Formula.Functions;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.DisasterNs.EarthquakeNs
{
    public class EarthquakeModule : SubModule<DisasterModule>, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// Furniture near the centre, captured by StartEarthquake, damaged each frame by
        /// UpdateDamage, and walked again by EndEarthquake to restore moved pieces.
        /// </summary>
        private readonly List<FurnitureInstance> furnitrues = new(128);
        /// <summary>
        /// Distinct building anchor cells with even x and z near the centre, collected once per
        /// quake; ShakeBuilding damages each of them every frame.
        /// </summary>
        private readonly List<Vector3Int> buildingPoints = new();
        /// <summary>
        /// Seconds until a new forecast may be raised; it counts down on every update, including
        /// during a quake, and StartEarthquake draws a fresh value.
        /// </summary>
        private float cooldown;
        /// <summary>
        /// A value below zero means no forecast countdown is running; it is set to forecastTime
        /// when a forecast is raised and counts down only while forecastWarning exists.
        /// </summary>
        private float warningTimer = -1;
        private PixelCameraController camera;
        private EarthquakeModuleConfig config;
        private float duration;
        /// <summary>
        /// TargetMagnitude scaled by MagnitudeCurve at progress / duration; it drives camera shake,
        /// damage and the RP penalty.
        /// </summary>
        private float currentMagnitude;
        private float progress;
        private Vector3Int center;
        private I_FollowableTarget centerAgent;
        private GameObject dirtFX;
        /// <summary>
        /// Students seen in school during alert passes; Conclude divides the refugee count by its
        /// size.
        /// </summary>
        private readonly HashSet<CharacterEntity> allStudents = new();
        private readonly HashSet<CharacterEntity> refugees = new();
        private BalloonBaseComponent alertBalloon;
        public EarthquakeModuleConfig Config => config;
        public bool isEarthquaking { get; private set; }
        public float TargetMagnitude { get; private set; }

        /// <summary>
        /// Gates only the automatic forecast in OnUpdate; TriggerEarthquake and
        /// TriggerEarthquakeRandomPos do not read it.
        /// </summary>
        public bool enabled;
        private float currentDamage;
        private EarthquakeWarning forecastWarning;
        private EarthquakeWarning warning;
        /// <summary>
        /// Not reset when a quake starts, so the first alert pass of a later quake waits for
        /// whatever time was left over from the previous one.
        /// </summary>
        private float AlertsCoolDown;
        public event Action OnEarthquakeStart;
        public event Action OnEarthquakeEnd;

        /// <summary>
        /// Does nothing when disaster intensity is zero or below. Any pending forecast is cleared
        /// before the disaster check, so the forecast countdown stops even when another disaster
        /// blocks this quake. StartEarthquake is then handed to GlobalStateModule.ApplyFor together
        /// with a localized message.
        /// </summary>
        public void TriggerEarthquake(Vector3 worldPosition, float magnitude)
        {
            if (Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity <= 0)
            {
                return;
            }

            // Resetting to -1 lets the next forecast in OnUpdate start a fresh countdown from
            // forecastTime.
            warningTimer = -1;
            if (forecastWarning)
            {
                forecastWarning.gameObject.DestroySelf();
                forecastWarning = null;
            }

            if (Module<DisasterModule>.Instance.isInDisaster)
            {
                return;
            }

            var message = FrameworkNs.Framework.I18nMgr.GetText("正在发生地震，无法进行建造相关的操作", null);
            Module<GlobalStateModule>.Instance.ApplyFor(() => StartEarthquake(worldPosition, magnitude), message);
        }

        private void StartEarthquake(Vector3 worldPosition, float magnitude)
        {
            GlobalToolsModule.instance.StopActiveBuilder();
            allStudents.Clear();
            refugees.Clear();
            // The centre is snapped to the same even-x, even-z anchor as building cells, so
            // distances to buildings are measured anchor to anchor.
            center = TiledMapTransfrom.WorldPosToGridPosToVector3Int(worldPosition);
            center = AlignBuilding(center);
            // The damage loops take the first attenuation entry whose distance exceeds the real
            // distance, so the last entry acts as the outer radius of the quake.
            var maxDistance = config.distanceAttenuation[^1].distance;
            furnitrues.Clear();
            Module<MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByPos(worldPosition, furnitrues, null,
                maxDistance);
            foreach (var furnitrue in furnitrues)
            {
                // Example: hpRandomRange (0.8, 1) with MaxHP 100 gives a starting HP between 80
                // and 100.
                furnitrue.HP = furnitrue.MaxHP * UnityEngine.Random.Range(config.hpRandomRange.x, config.hpRandomRange.y);
            }

            buildingPoints.Clear();
            // The pooled set removes duplicate anchors and is returned when the method exits.
            using var scope = CollectionPool.GetHashSetScope(out HashSet<Vector3> temp);
            // Scans the whole map. Up to four damageable cells snap to one anchor, and only
            // anchors strictly inside maxDistance that hold a building are kept; e.g. anchor
            // (4,0,6) against centre (0,0,3) is at distance 5.
            for (var x = 0; x < Module<MapModule>.Instance.MapSize.x; x++)
            for (var z = 0; z < Module<MapModule>.Instance.MapSize.z; z++)
            for (var y = 0; y < Module<MapModule>.Instance.MapSize.y; y++)
            {
                var point = new Vector3Int(x, y, z);
                if (!Module<MapModule>.Instance.CanDamageUnsafe(point))
                {
                    continue;
                }

                point = AlignBuilding(point);
                if ((point - center).magnitude >= maxDistance)
                {
                    continue;
                }

                if (Module<MapModule>.Instance.GetBuilding(point) == null)
                {
                    continue;
                }

                if (temp.Add(point))
                {
                    buildingPoints.Add(point);
                }
            }

            // Focus is passed to the message box as its callback.
            CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("发生了地震", null),
                FrameworkNs.Framework.I18nMgr.GetText("地震啦！", "快组织同学们避难！"), SpriteTable.GetSprite("UITiled_65"),
                Focus, null, lifeTime: 5);
            Singleton<BGMManager>.Instance.StartEathquakeEmergency();

            // The next interval is read from the curve at the school's smooth level, with a random
            // value as the lerp factor.
            cooldown = config.IntervalBySchoolSmoothLv.EvMinMaxCurveAndLerp(Module<SchoolModule>.Instance.SmoothLv,
                UnityEngine.Random.value);
            TargetMagnitude = magnitude;
            progress = 0;
            isEarthquaking = true;
            // Taken once the quake is under way, so that EndEarthquake always gives it back.
            Module<GameControlModule>.Instance.RegisterSaveLocker(this);
            // OnUpdate adds dt to progress until it reaches this duration.
            duration = config.DurationByMagnitude.Evaluate(TargetMagnitude);
            BalloonParameter balloonParameter = default;
            balloonParameter.Follow = true;
            balloonParameter.Key = "EarthQuakeBalloon";
            balloonParameter.StayTime = -1;
            balloonParameter.OnClick += Focus;
            // The balloon follows a fixed agent at the centre, and clicking it calls Focus;
            // EndEarthquake destroys it.
            centerAgent = new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(center));
            balloonParameter.Target = centerAgent;
            alertBalloon = Module<UIBalloonSystem>.Instance.CreateUIBalloon(balloonParameter);
            dirtFX = Zennerix.ObjectTable.GetUIDataInstanceComponment<Transform>("EarthQuakeDirt", UILayer.SceneUI, null)
                .gameObject;
            OnEarthquakeStart?.Invoke();
            // Records from an earlier quake are dropped, so ShakeBuilding creates each one again
            // with a fresh HP.
            Module<DisasterModule>.Instance.BuildingDamageDataDic.Clear();

            // The warning is parented under DisasterWarningRoot only when the scene has that
            // object.
            warning = Zennerix.ObjectTable.GetUIDataInstanceComponment<EarthquakeWarning>("", UILayer.TopUI, null);
            GameObject warningRoot = SceneObjectLibrary.Instance.GetGameObject("DisasterWarningRoot");
            if (warningRoot != null)
            {
                warning.transform.SetParent(warningRoot.transform);
            }

            warning.SetData(TargetMagnitude);
            Module<StatisticsModule>.Instance.earthquakeCount++;
        }

        /// <summary>
        /// Works only during a quake, because centerAgent belongs to the current quake.
        /// </summary>
        public void Focus()
        {
            if (isEarthquaking)
            {
                centerAgent.Focus(0.1f);
            }
        }

        /// <summary>
        /// The config loaded here is read by every other method. The first interval is read at
        /// smooth level 0.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            config = GetConfig<EarthquakeModuleConfig>();
            cooldown = config.IntervalBySchoolSmoothLv.Evaluate(0, UnityEngine.Random.value);
        }


        /// <summary>
        /// Order each frame: forecast countdown, then cooldown and a new forecast, then the quake
        /// itself. A zero dt, as when paused, skips all of it.
        /// </summary>
        public void OnUpdate(float dt)
        {
            if (dt == 0)
            {
                return;
            }
            
            if (Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity <= 0)
            {
                return;
            }

            // While a forecast is shown, its display is refreshed. When the timer reaches zero,
            // TriggerEarthquakeRandomPos is called, and that call destroys the forecast through
            // TriggerEarthquake when the quake goes ahead.
            if (forecastWarning)
            {
                warningTimer -= dt;
                if (warningTimer > 0)
                {
                    forecastWarning.SetData(TargetMagnitude, warningTimer);
                }
                else
                {
                    TriggerEarthquakeRandomPos(TargetMagnitude);
                }
            }

            cooldown -= dt;
            // A forecast is raised only when none is shown, the cooldown has elapsed, enabled is
            // set and the hour lies within happenTimeRange, inclusive. The cooldown is not reset
            // here; StartEarthquake sets it.
            if (!forecastWarning && cooldown <= 0 && enabled &&
                Module<TimeModule>.Instance.DayHours.IsWithinIncluded(config.happenTimeRange.x, config.happenTimeRange.y))
            {
                // Example: a curve value of 5 with disaster intensity 1.5 gives a TargetMagnitude
                // of 7.5.
                TargetMagnitude = config.MagnitudeBySchoolSmoothLv.Evaluate(
                                      Module<SchoolModule>.Instance.SmoothLv,
                                      UnityEngine.Random.value) *
                                  Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity;
                // An existing countdown, such as one restored from an archive, is kept rather than
                // restarted.
                if (warningTimer < 0)
                {
                    warningTimer = config.forecastTime;
                }

                if (!forecastWarning)
                {
                    forecastWarning = Zennerix.ObjectTable.GetUIDataInstanceComponment<EarthquakeWarning>("EarthquakeForecast", UILayer.TopUI, null);
                }

                var warningRoot = SceneObjectLibrary.Instance.GetGameObject("DisasterWarningRoot");
                if (warningRoot)
                {
                    forecastWarning.transform.SetParent(warningRoot.transform);
                }
            }


            if (isEarthquaking)
            {
                progress += dt;
                // The shake intensity reads currentMagnitude before the next line updates it, so
                // it lags by one frame; the offset moves the camera only vertically.
                var noise = Mathf.PerlinNoise(0, Time.unscaledTime * config.ShakeSpeed) *
                            config.ShakIntensityByMagnitude.Evaluate(currentMagnitude);
                // Example: TargetMagnitude 6, duration 20, progress 10 and a curve value of 0.8 at
                // 0.5 give 4.8.
                currentMagnitude = TargetMagnitude * config.MagnitudeCurve.Evaluate(progress / duration);
                // Kept in a field so that EndEarthquake can clear the offset.
                camera = (PixelCameraController)Module<CameraModule>.Instance.MainControl;
                camera.pixelCamera.offset = new Vector3(0, noise * currentMagnitude * config.shakeSize, 0);
                // Alerts and damage do not run on the frame that ends the quake.
                if (progress >= duration)
                {
                    EndEarthquake();
                    return;
                }

                UpdateAlert(dt);
                UpdateDamage(dt);
            }
        }

        /// <summary>
        /// Picks a player point inside a building with probability indoorChance, otherwise one
        /// outside. It then forces normal speed and takes a time control lock, which EndEarthquake
        /// removes.
        /// </summary>
        public void TriggerEarthquakeRandomPos(float magnitude)
        {
            if (Module<DisasterModule>.Instance.isInDisaster)
            {
                return;
            }

            if (Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity <= 0)
            {
                return;
            }

            var list = Module<MapModule>.Instance.MaplandSubModule.GetPlayerPoints();
            if (UnityEngine.Random.value < config.indoorChance)
            {
                list.RemoveAll(p => Module<MapModule>.Instance.GetBuilding(p) == null);
            }
            else
            {
                list.RemoveAll(p => Module<MapModule>.Instance.GetBuilding(p) != null);
            }

            var point = list.Random();
            TriggerEarthquake(TiledMapTransfrom.GridPosToworldPos(point), magnitude);
            Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
            Module<TimeModule>.Instance.AddTimeControlLocker(this);
        }

        public GameObjectPool pool => SingletonMonoBehaviour<PoolManager>.Instance.GameObjectPool;

        /// <summary>
        /// UpdateAlert runs first in the same frame, so after this reset the balloon count reflects
        /// only the students buried by ShakeBuilding in this call.
        /// </summary>
        private void UpdateDamage(float dt)
        {
            if (dt == 0)
            {
                return;
            }

            Owner.potentialNewBalloonCount = 0;

            // Damage per second at the current magnitude, shared with ShakeBuilding.
            currentDamage = config.damageByMagnitude.Evaluate(currentMagnitude);

            for (var i = 0; i < furnitrues.Count; i++)
            {
                var instance = furnitrues[i];
                if (instance.IsDestroy || instance.isBroken)
                {
                    continue;
                }

                // Perlin noise minus 0.5 lies between -0.5 and 0.5, so each frame moves a piece by
                // at most dt × furnitureShakepos per axis and turns it by at most dt ×
                // furnitureShakerot in yaw. The variable normalizedHP holds worldPos.
                if (instance.furniture.canEarthQuakeMove)
                {
                    var normalizedHP = instance.worldPos;
                    var t = Time.time;
                    var randomMove = new Vector3(Mathf.PerlinNoise(normalizedHP.x + t, normalizedHP.y + t) - 0.5f, 0,
                        Mathf.PerlinNoise(normalizedHP.z + t, normalizedHP.y + t) - 0.5f) *
                                     (2 * dt * config.furnitureShakepos);
                    instance.Furnitureinstance.transform.position += randomMove;
                    var randomRot = instance.Furnitureinstance.transform.rotation.eulerAngles;
                    var dy = (Mathf.PerlinNoise(normalizedHP.x + t, normalizedHP.y + t) - 0.5f) * 2 * dt *
                             config.furnitureShakerot;
                    randomRot.y += dy;
                    instance.Furnitureinstance.transform.rotation = Quaternion.Euler(randomRot);
                }


                if (!Module<MapModule>.Instance.CanDamageUnsafe(instance.pos))
                {
                    continue;
                }

                // The first entry whose distance exceeds the real distance wins. Example: with
                // entries (5, 1) and (10, 0.5), a distance of 7 gives 0.5; beyond every entry the
                // factor stays 0 and the piece is skipped.
                var buildingPos = AlignBuilding(instance.pos);
                var realDistance = Vector3.Distance(buildingPos, center);
                var attenuation = 0f;
                foreach (var a in config.distanceAttenuation)
                {
                    if (realDistance < a.distance)
                    {
                        attenuation = a.factor;
                        break;
                    }
                }

                if (attenuation <= 0)
                {
                    continue;
                }

                var defence = 0f;
                // Furniture on a building that has a damage record uses that building's defence.
                // Other furniture is damaged only when its index modulo
                // outdoorFurnitureDamagePeriod is 0; e.g. with a period of 3, only indices 0, 3, 6
                // and so on are damaged.
                if (Module<DisasterModule>.Instance.BuildingDamageDataDic.TryGetValue(buildingPos, out var data))
                {
                    defence = data.building.styleDict[buildingPos].earthquakeDefence;
                }
                else if (i % config.outdoorFurnitureDamagePeriod > 0)
                {
                    continue;
                }

                var magnitude2 = currentMagnitude - defence;
                if (magnitude2 < 0)
                {
                    continue;
                }

                // Example: currentDamage 2, magnitude 6 minus defence 4, attenuation 0.5 and
                // factor 1 give 2 HP per second, scaled by dt.
                var damage2 = currentDamage * magnitude2 * attenuation * config.furnitureDamageFactor;
                instance.HP -= damage2 * dt;
            }

            foreach (var buildingPoint2 in buildingPoints)
            {
                ShakeBuilding(buildingPoint2, dt);
            }
        }

        /// <summary>
        /// Drops the record of a cell whose building is gone. It creates a record on the first hit,
        /// passing hpRandomRange to its constructor. Damage is dealt only while magnitude exceeds
        /// the building's defence.
        /// </summary>
        private void ShakeBuilding(Vector3Int position, float dt)
        {
            var building = Module<MapModule>.Instance.GetBuildingUnsafe(position);
            if (building == null)
            {
                Module<DisasterModule>.Instance.BuildingDamageDataDic.Remove(position);
                return;
            }

            var realDistance = Vector3.Distance(position, center);
            var attenuation = 0f;
            foreach (var a in config.distanceAttenuation)
            {
                if (realDistance < a.distance)
                {
                    attenuation = a.factor;
                    break;
                }
            }

            if (attenuation <= 0)
            {
                return;
            }

            if (!Module<DisasterModule>.Instance.BuildingDamageDataDic.TryGetValue(position, out var data))
            {
                data = new DisasterModule.BuildingDamageData(building, position, config.hpRandomRange);
                Module<DisasterModule>.Instance.BuildingDamageDataDic[position] = data;
            }

            var c = building.styleDict[position];
            var magnitude = currentMagnitude - c.earthquakeDefence;
            if (magnitude <= 0)
            {
                return;
            }

            var damage = currentDamage * magnitude * attenuation;
            // The flag is set before the attempt, so each record tries to place wreckage once,
            // even if creation fails or wreckage of type 18 is already there.
            if (!data.wallWreckageGenerated && data.HP < 50f)
            {
                data.wallWreckageGenerated = true;
                var rndWreckage = config.GetRandomBreakFurnitrue();
                var realPosition = TiledMapTransfrom.GridPosToworldPos(position);
                var wreckage = Module<MapModule>.Instance.MapFurnitureSubModule.FindFurnitureByTypeAndPos(18, realPosition);
                if (wreckage == null)
                {
                    var furnitureInstance =
                        Module<MapModule>.Instance.MapFurnitureSubModule.TryCreateFurnitureByPos(rndWreckage, realPosition);
                    if (furnitureInstance != null)
                    {
                        Singleton<AudioManager>.Instance.PlayOneShot(config.Audio_OnBuildFurniture,
                            furnitureInstance.worldPos);
                        pool.Spawn("Smoke").transform.position =
                            furnitureInstance.Furnitureinstance.transform.position;
                        //纸箱塌落，压住同学
                        if (Module<DisasterModule>.Instance.canAddRescueBalloon && UnityEngine.Random.value < config.buryChance)
                        {
                            BuryStudent(furnitureInstance.pos);
                        }
                    }
                }
            }

            // Damage is subtracted after the wreckage check, so that check sees the HP left by the
            // previous frame.
            data.HP -= dt * damage;
        }

        /// <summary>
        /// Spawns the buried-student prefab on the cell and raises the owner's count of potential
        /// new balloons.
        /// </summary>
        private void BuryStudent(Vector3Int position)
        {
            var gameObject = UnityEngine.Object.Instantiate(config.buryStudent);
            gameObject.transform.position = TiledMapTransfrom.GridPosToworldPos(position);
            Owner.potentialNewBalloonCount++;
        }

        /// <summary>
        /// Runs once every AlertsCoolDownTime. It records students and assigns one quake behaviour
        /// to each character in school that is not a cat and has neither the panic nor the refuge
        /// behaviour yet.
        /// </summary>
        private void UpdateAlert(float dt)
        {
            Owner.potentialNewBalloonCount = 0;
            AlertsCoolDown -= dt;
            if (AlertsCoolDown > 0)
            {
                return;
            }

            AlertsCoolDown = config.AlertsCoolDownTime;
            var characters = Module<CharacterModule>.Instance.characterList;
            if (characters == null || characters.Count <= 0)
            {
                return;
            }

            foreach (var character in characters)
            {
                if (character.Job is Cat)
                {
                    continue;
                }

                if (!character.IsInSchool)
                {
                    continue;
                }

                var isStudent = character.Job is Student;
                if (isStudent)
                {
                    allStudents.Add(character);
                }

                if (character.characterBehaviourGroup.Any(b =>
                        b.Graph.Id == config.panicBehaviour.Id || b.Graph.Id == config.takeRefugeBehaviour.Id))
                {
                    continue;
                }

                // Tagged characters and all non-students take refuge; only students among them are
                // counted as refugees.
                if (character.CharacterInfo.Tags.ContainsKey(config.Tag.TagID) || !isStudent)
                {
                    character.AddBehaviourGroup(config.takeRefugeBehaviour);
                    AddRefugee(character);
                }
                else
                {
                    CharacterBehaviour.MemoryLink[] memoryLink =
                        { new(this, "Earthquake") };
                    var gridPosition = character.GridPosition;
                    // A student panics only if rescue balloons are allowed, the random roll falls
                    // under panicChance, and the student stands above y = 0 or inside a building;
                    // otherwise the student gets the run behaviour.
                    var panic = Module<DisasterModule>.Instance.canAddRescueBalloon && UnityEngine.Random.value < config.panicChance &&
                                (gridPosition.y > 0 ||
                                 Module<MapModule>.Instance.GetBuilding(gridPosition) != null);
                    if (panic)
                    {
                        // The run behaviour is removed so that the panic behaviour replaces it.
                        character.RemoveBehaviourById(config.runBehaviour.Id);
                        Owner.potentialNewBalloonCount++;
                    }

                    var behaviour = panic ? config.panicBehaviour : config.runBehaviour;
                    character.AddBehaviourGroup(behaviour, memoryLink);
                }
            }
        }

        /// <summary>
        /// Non-students are ignored, and the set counts a student only once.
        /// </summary>
        public void AddRefugee(CharacterEntity character)
        {
            if (character.Job is not Student)
            {
                return;
            }

            refugees.Add(character);
        }

        /// <summary>
        /// The RP change is the ceiling of the negated magnitude; e.g. 4.2 gives CeilToInt(-4.2) =
        /// -4. The camera field is set only by OnUpdate during a quake.
        /// </summary>
        public void EndEarthquake()
        {
            Module<RPModule>.Instance.ModifyRP(Mathf.CeilToInt(-currentMagnitude), "地震");
            Module<GameControlModule>.Instance.UnregisterSaveLocker(this);
            Module<TimeModule>.Instance.RemoveTimeControlLocker(this);
            isEarthquaking = false;
            camera.pixelCamera.offset = Vector3.zero;
            OnEarthquakeEnd?.Invoke();
            alertBalloon.DestroyBalloon();
            Singleton<BGMManager>.Instance.EndEathquakeEmergency();
            if (dirtFX != null && !dirtFX.IsNull())
            {
                dirtFX.DestroySelf();
            }

            var characters = Module<CharacterModule>.Instance.characterList;
            if (characters is { Count: > 0 })
            {
                foreach (var character in characters)
                {
                    if (character.IsInSchool)
                    {
                        // Characters still taking refuge when the quake ends count as refugees
                        // before their behaviour is removed.
                        if (character.characterBehaviourGroup.Any(b => b.Id == config.takeRefugeBehaviour.Id))
                        {
                            AddRefugee(character);
                        }

                        character.RemoveBehaviourById(config.panicBehaviour.Id);
                        character.RemoveBehaviourById(config.takeRefugeBehaviour.Id);
                        character.RemoveBehaviourById(config.runBehaviour.Id);
                        //结束逃难
                        if (!(character.Job is Cat))
                        {
                            character.AddBehaviourGroup(config.endBehaviour);
                        }
                    }
                }
            }

            foreach (var f in furnitrues)
            {
                if (f.furniture.canEarthQuakeMove)
                {
                    f.ResetInstanceTransform();
                }
            }

            if (warning)
            {
                warning.gameObject.DestroySelf();
            }

            // The nav mesh is rebuilt after moved furniture is put back.
            Module<MapModule>.Instance.NavMeshSubModule.UpdateAllNavMesh(false, true);
            CommonMessageBox.NewSoftMessageBoxV2(
                FrameworkNs.Framework.I18nMgr.GetText("key地震结束弹窗标题", "地震停止"),
                FrameworkNs.Framework.I18nMgr.GetText("key地震结束弹窗描述", "快去检查一下同学们有没有受伤，还有设施的损坏情况，请务必升级教学楼的外墙达到更好的防震效果。"), null, null, null, 10);
            Conclude();
        }

        private void Conclude()
        {
            // Example: 8 refugees among 10 students gives 0.8; Max(1, …) avoids dividing by zero
            // when no students were seen.
            var refugeeRate = (float)refugees.Count / Mathf.Max(1, allStudents.Count);
            // Levels are sorted by minRefugeeRate, highest first, and the first one at or below
            // the rate is chosen; e.g. with thresholds 0.9, 0.5 and 0, a rate of 0.8 picks 0.5.
            var level = config.evaluationLevels.OrderByDescending(e => e.minRefugeeRate)
                .FirstOrDefault(e => e.minRefugeeRate <= refugeeRate);

            var money = config.baseRewardByMagnitude.Evaluate(TargetMagnitude);
            var refugeeReward = config.rewardPerRefuge * refugees.Count;
            // Example: base 1000 × factor 1.2 = 1200, plus 50 per refugee × 8 = 400, gives 1600.
            var totalReward = (int)(money * level.rewardFactor) + refugeeReward;
            Module<SchoolModule>.Instance.AddMoney(totalReward, MoneyUseType.bonus);
            var title = level.nameI18n.GetText();
            var content = level.descI18n.GetText();
            content += "\n" + FrameworkNs.Framework.I18nMgr.GetText("学园资金", null) + "+￥" + totalReward;
            CommonMessageBox.NewBox(title, content, config.rewardBoxPost,
                new CommonButton.CommonButtonConfig[]
                {
                    CommonButton.NewConfirmConfigPositive()
                }, true);
        }

        /// <summary>
        /// Clears odd x and z to give the cell's building anchor; e.g. (5,1,7) becomes (4,1,6), and
        /// because C# % keeps the sign, -3 becomes -2.
        /// </summary>
        private static Vector3Int AlignBuilding(Vector3Int position)
        {
            position.x -= position.x % 2;
            position.z -= position.z % 2;
            return position;
        }

        #region Archive

        [Serializable]
        [ArchiveDataIdentity("EarthquakeModuleArchiveData")]
        public class EarthquakeModuleArchiveData : ArchiveData
        {
            public bool enabled;
            /// <summary>
            /// NaN marks a value that was never saved, so loading keeps the current one.
            /// </summary>
            public float cooldown = float.NaN;
            public float warningTimer = float.NaN;
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<EarthquakeModuleArchiveData>();
            data.enabled = enabled;
            data.cooldown = cooldown;
            data.warningTimer = warningTimer;
        }

        /// <summary>
        /// For a disabled module or a new archive, the values set in OnStart stay in place;
        /// otherwise only the saved values that are not NaN are restored.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            var data = archiveContext.GetData<EarthquakeModuleArchiveData>();
            enabled = data.enabled;
            if (!enabled)
            {
                return;
            }

            if (archiveContext.IsNewArchive)
            {
                return;
            }

            if (!float.IsNaN(data.cooldown))
            {
                cooldown = data.cooldown;
            }

            if (!float.IsNaN(data.warningTimer))
            {
                warningTimer = data.warningTimer;
            }
        }

        #endregion
    }
}
