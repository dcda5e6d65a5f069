/*
 * Keeps an album of graduation photos and builds each one either from a supplied texture, which is
 * also written as a PNG under the persistent data path, or from a GraduationPhotoData snapshot
 * that is rendered again on request. DataPhoto.ReqPhoto calls TakePhoto, which places a cutscene
 * template at the outside map's graduation photo anchor, binds the president and up to five rows
 * of 25 graduates, and poses the president. A coroutine then renders the shot camera into a
 * 960x540 texture under the recorded season and weather, and restores both afterwards.
 * OpenGraduationPhotoScene plays a separate live cutscene with the real graduates and clears them
 * when it ends. Every texture made here is registered with a provider taken in OnLoad and handed
 * back in OnUnload, so OnLoad must run before any photo or archive call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.EnvironmentNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using ProjectSchoolNs.CharacterNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CursorNs;
using EventCircle;
using static ProjectSchoolNs.GraduationPhotoConfig;
using ProjectSchoolNs;

namespace ProjectSchoolNs.AlbumNs
{

    public class AlbumModule : Module<AlbumModule>, IArchiveableModule
    {
        /// <summary>
        /// Taken in OnLoad and recycled by ref in OnUnload; every texture this module creates or
        /// receives is registered with it.
        /// </summary>
        private IDynamicAssetProvider dynamicAssetProvider;

        public Texture2D EmptyTexture;

        /// <summary>
        /// Holds FilePhoto and DataPhoto entries. The snapshot overload of AddGraduationPhoto
        /// replaces any entry with the same term, but the texture overload appends, so duplicates
        /// can exist in memory; saving keeps only the first entry for each term in list order.
        /// </summary>
        public readonly List<Photo> GraduationPhoto = new List<Photo>();

        public readonly List<Photo> OldPhoto = new List<Photo>(0);

        public readonly List<Photo> EventPhoto = new List<Photo>(0);

        /// <summary>
        /// Holds the cutscene started by OpenGraduationPhotoScene, so a later open can destroy it
        /// and CloseGraduationPhotoScene can stop it.
        /// </summary>
        [NonSerialized]
        public CutSceneV2 currentCS;

        protected override void OnLoad()
        {
            base.OnLoad();
            dynamicAssetProvider = Singleton<DynamicAssetManager>.Instance.TakeDynamicAssetProvider(16);
            EmptyTexture = new(4, 4, TextureFormat.RGBA32, false);
            // The 16 pixels cover the whole 4x4 texture, and each is set to transparent.
            EmptyTexture.SetPixels(Enumerable.Range(0, 16).Select(t => Color.clear).ToArray());
            dynamicAssetProvider.Register(EmptyTexture);
        }

        protected override void OnUnload()
        {
            // The provider is returned before the lists are cleared, so nothing from the previous
            // load remains in the album.
            Singleton<DynamicAssetManager>.Instance.RecycleDynamicAssetProvider(ref dynamicAssetProvider);
            GraduationPhoto.Clear();
            OldPhoto.Clear();
            EventPhoto.Clear();
            base.OnUnload();
        }

        public void AddGraduationPhoto(Texture2D tex, GameTimePoint time, int term)
        {
            // Writes the PNG as Album/{id}.png. The same id is later saved as photoPath, which
            // lets OnLoadArchive find the file again.
            void SavePhoto(Texture2D c, long id)
            {

                byte[] texBytes = c.EncodeToPNG();

                string directoryPath = Path.Combine(Application.persistentDataPath, "Album");

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                File.WriteAllBytes(Path.Combine(directoryPath, $"{id}.png"), texBytes);
            }

            // A single new id serves as both the photo's Id and its file name.
            FilePhoto filePhoto = new FilePhoto(FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId(), term, time, tex);

            SavePhoto(tex, filePhoto.Id);

            dynamicAssetProvider.Register(tex);

            GraduationPhoto.Add(filePhoto);

        }


        /// <summary>
        /// Snapshots the current term, time, season, weather, president appearance and graduate
        /// appearances. Emote, PoseId, ShotTime and ShotAnimTime keep their defaults for the caller
        /// to set. Weather falls back to 0 when TennkiModule has no current weather.
        /// </summary>
        public GraduationPhotoData CreateGraduationPhotoData()
        {
            var photoData = new GraduationPhotoData
            {
                Id = FrameworkNs.UtilitiesNs.Utilities.NewUniqueLongId(),
                Term = Module<SchoolModule>.Instance.Term,
                Time = Module<TimeModule>.Instance.TimePoint,
                Season = Module<MapModule>.Instance.SeasonModule.CurrentSeason,
                Weather = Module<TennkiModule>.Instance.Weater?.weather ?? 0,
                President = Module<PresidentModule>.Instance.President.CharacterInfo.Appearance,
                Students = Module<CharacterModule>.Instance.StudentSubModule.GraduateAppearanceList.ToArray(),
            };

            return photoData;
        }


        public void AddGraduationPhoto(GraduationPhotoData graduationPhotoData)
        {

            // Any photo with the same term is removed first, whether it is a FilePhoto or a
            // DataPhoto, so this path keeps one entry per term.
            GraduationPhoto.RemoveAll(t => t.Term == graduationPhotoData.Term);

            DataPhoto dataPhoto = new DataPhoto(graduationPhotoData);

            GraduationPhoto.Add(dataPhoto);
        }

        /// <summary>
        /// Calls callback at once if the template or the map anchor is missing. Otherwise the
        /// callback runs a single time, when the cutscene ends or is skipped.
        /// </summary>
        public void OpenGraduationPhotoScene(System.Action callback)
        {

            // A cutscene left from an earlier call is destroyed, so only one stays alive.
            if (currentCS != null)
            {
                UnityEngine.Object.Destroy(currentCS.gameObject);
                currentCS = null;
            }

            if (!Module<EventCircleModule>.Instance.TryGetBehaviourTemplate(5104763809523622534L,
                out EventCircleInstanceV2 eventCircleInstanceV2))
            {
                callback?.Invoke();
                return;
            }

            Zennerix.Map.MapOutSide m_MapOutSide = Module<MapModule>.Instance.OutSideSubModule.outside;

            // The bool test uses Unity's overload, so a destroyed map object also counts as
            // missing.
            if (!m_MapOutSide || m_MapOutSide.graduationPhoto == null)
            {
                callback?.Invoke();
                return;
            }

            var currentGO = UnityEngine.Object.Instantiate(eventCircleInstanceV2.gameObject);

            currentGO.transform.position = m_MapOutSide.graduationPhoto.transform.position;
            currentGO.transform.rotation = m_MapOutSide.graduationPhoto.transform.rotation;

            CharacterEntity presidentEntity = Module<PresidentModule>.Instance.President;

            currentCS = currentGO.GetComponent<CutSceneV2>();

            currentCS.bindingCharacterData = new Dictionary<string, List<CharacterEntity>>();
            currentCS.bindingCharacterData.Add("校长", new List<CharacterEntity> { presidentEntity });

            List<CharacterEntity> graduateCharacterEntities = Module<CharacterModule>.Instance.StudentSubModule.GetGraduateList();

            // The row is i / 25, so indices 0–24 go to row 0 and 100–124 go to row 4. At index 125
            // the row would be 5, and the loop stops, which caps the bound graduates at 125. For
            // example, 60 graduates give rows 0 and 1 with 25 each and row 2 with 10.
            for (int i = 0; i < graduateCharacterEntities.Count; i++)
            {
                int row = i / 25;
                if (row > 4) break;
                string id = $"毕业人员排" + row.ToString();
                if (!currentCS.bindingCharacterData.TryGetValue(id, out List<CharacterEntity> list))
                {
                    list = new List<CharacterEntity>();
                    currentCS.bindingCharacterData[id] = list;
                }
                list.Add(graduateCharacterEntities[i]);
            }

            // The flag keeps the handler body from running twice if the event is raised more than
            // once. Each step has its own try, so a failure in cleanup still lets the callback
            // run.
            bool isFinish = false;

            currentCS.OnEndOrSkipCutScene += () =>
            {
                if (isFinish)
                    return;
                isFinish = true;

                try
                {
                    // Graduates are cleared only after the cutscene, so they are still present
                    // while it plays.
                    Module<CharacterModule>.Instance.StudentSubModule.CleanGraduate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    UnityEngine.Object.Destroy(currentGO);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                currentGO = null;

                try
                {
                    callback?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

            };

            // The bindings are filled in before Awake and Play are called, so they are in place
            // when playback starts.
            currentCS.Awake();
            currentCS.Play();

        }


        /// <summary>
        /// The Unity bool check also skips a cutscene that has already been destroyed. Exceptions
        /// from Stop are logged and not rethrown.
        /// </summary>
        public void CloseGraduationPhotoScene()
        {
            if (!currentCS)
                return;
            try
            {
                currentCS.Stop();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        /// <summary>
        /// Returns the texture at once, but its pixels are filled a frame or more later by
        /// iTakePhoto, which then calls callback. If the template or the anchor is missing, the
        /// texture stays unrendered and both the callback and the return happen immediately.
        /// </summary>
        public Texture TakePhoto(GraduationPhotoData graduationPhotoData, Action<Texture> callback)
        {

            Texture2D texture2D = new Texture2D(960, 540, TextureFormat.RGB24, false);

            this.dynamicAssetProvider.Register(texture2D);


            List<Zennerix.CharacterSystem.Appearance> appearances = new List<Zennerix.CharacterSystem.Appearance>();

            appearances.Add(graduationPhotoData.President);

            if (graduationPhotoData.Students != null && graduationPhotoData.Students.Length > 0)
            {
                appearances.AddRange(graduationPhotoData.Students);
            }

            // The president's appearance was added first, so characters[0] is the president and
            // the rest are students in their snapshot order. iTakePhoto removes these temporary
            // characters again.
            List<CharacterEntity> characters = Module<CharacterModule>.Instance.CreateTempCharacterList(appearances);


            if (!Module<EventCircleModule>.Instance.TryGetBehaviourTemplate(
                5080306423342290090L,
                out EventCircleInstanceV2 eventCircleInstanceV2))
            {
                callback?.Invoke(texture2D);
                return texture2D;
            }

            Zennerix.Map.MapOutSide m_MapOutSide = Module<MapModule>.Instance.OutSideSubModule.outside;

            if (!m_MapOutSide || m_MapOutSide.graduationPhoto == null)
            {
                callback?.Invoke(texture2D);
                return texture2D;
            }


            var currentGO = UnityEngine.Object.Instantiate(eventCircleInstanceV2.gameObject);

            currentGO.transform.position = m_MapOutSide.graduationPhoto.transform.position;
            currentGO.transform.rotation = m_MapOutSide.graduationPhoto.transform.rotation;

            var presidentEntity = characters[0];



            EventCircleInstanceV2 circleInstance = currentGO.GetComponent<EventCircleInstanceV2>();

            circleInstance.mission = null;

            circleInstance.bindingCharacterData = new Dictionary<string, List<CharacterEntity>>();

            circleInstance.bindingCharacterData.Add("校长", new List<CharacterEntity> { presidentEntity });

            // Skip(1) drops the president. The students are then laid into rows with the same
            // 25-per-row, five-row limit as the live scene.
            List<CharacterEntity> graduateCharacterEntities = new List<CharacterEntity>(characters.Skip(1));

            for (var i = 0; i < graduateCharacterEntities.Count; i++)
            {

                int row = i / 25;
                if (row > 4) break;
                string id = $"毕业人员排" + row.ToString();
                if (!circleInstance.bindingCharacterData.TryGetValue(id, out var list))
                {
                    list = new List<CharacterEntity>();
                    circleInstance.bindingCharacterData[id] = list;
                }
                list.Add(graduateCharacterEntities[i]);
            }

            // After Awake, Play and one Update, the director is moved to the recorded ShotTime and
            // evaluated, so the timeline sits at the stored moment before the pose and emote are
            // applied. It is evaluated again after that.
            circleInstance.Awake();
            circleInstance.Play();
            circleInstance.Update();
            circleInstance.director.time = graduationPhotoData.ShotTime;

            circleInstance.director.Evaluate();

            SetPose(graduationPhotoData);


            // The emote goes straight onto the first president agent.
            circleInstance.ActorsDic["校长"].agentList[0].emote = graduationPhotoData.Emote;

            var graduationPhotoCutsceneRef = circleInstance.GetComponent<GraduationPhotoCutsceneRef>();
            Camera camera = graduationPhotoCutsceneRef.ShotCamera;

            circleInstance.director.Evaluate();


            // Rendering is deferred to the coroutine, so the texture returned below is not filled
            // yet.
            Singleton<CoroutineManager>.Instance.StartCoroutine(iTakePhoto());



            return texture2D;

            // FindIndex returns -1 for an unknown PoseId, and Clamp turns that into 0, so the
            // first configured pose is used. Clamp throws when the pose list is empty, because the
            // bounds would be 0 and -1. The chosen pose's id is written back into the data. Each
            // early return leaves the president on the cutscene's own animation.
            void SetPose(GraduationPhotoData graduationPhotoData)
            {

                var graduationPhotoConfig = Module<CharacterModule>.Instance.GetConfig<GraduationPhotoConfig>();

                int index = graduationPhotoConfig.poseConfig.FindIndex(t => t.Id == graduationPhotoData.PoseId);

                index = Math.Clamp(index, 0, graduationPhotoConfig.poseConfig.Count - 1);

                PoseConfig poseConfig = graduationPhotoConfig.poseConfig[index];

                var animationConfig = poseConfig.aniamtion.animationConfig;

                if (animationConfig == null)
                {
                    return;
                }

                if (!circleInstance.ActorsDic.TryGetValue("校长", out var presidentActor) ||
                    presidentActor?.agentList == null ||
                    presidentActor.agentList.Count <= 0
                    )
                {
                    return;
                }

                if (!circleInstance.porperty.TryGetPorpertyValue<CharacterPlayAnimationBehaviourV2>("PresidentAnimation", out var clip))
                {
                    return;
                }

                if (clip.clipAsset == null)
                {
                    return;
                }


                // Backdating the start makes the clip appear to have played for ShotAnimTime
                // seconds. For example, unscaledTime 100 and ShotAnimTime 1.5 give a start of
                // 98.5. A value of zero or less starts the clip now.
                float time = UnityEngine.Time.unscaledTime;

                if (graduationPhotoData.ShotAnimTime > 0)
                    time -= graduationPhotoData.ShotAnimTime;

                clip.clipAsset.animationId = poseConfig.aniamtion;

                clip.startTime = time;

                presidentActor.agentList[0].animationKey = animationConfig.CalcutaleAnimationKey(0f, 1f, 3f, false);
                presidentActor.agentList[0].animationStartTime = time;

                graduationPhotoData.PoseId = poseConfig.Id;


            }


            // Waits one frame and then for the end of the following frame before it changes the
            // environment and renders.
            IEnumerator iTakePhoto()
            {
                yield return null;

                yield return new WaitForEndOfFrame();


                // The recorded season is applied, and the using scope puts the current one back
                // when the iterator finishes or is disposed.
                var currentSeason = Module<MapModule>.Instance.SeasonModule.CurrentSeason;
                Module<MapModule>.Instance.SeasonModule.SetSeason(graduationPhotoData.Season);

                using var seasonAction = new ActionScope(() =>
                {
                    Module<MapModule>.Instance.SeasonModule.SetSeason(currentSeason);
                });

                // Like CreateGraduationPhotoData, this falls back to 0 when Weater is null.
                var currentWeather = Module<TennkiModule>.Instance.Weater?.weather ?? 0;
                Module<TennkiModule>.Instance.SetWeather(graduationPhotoData.Weather, true);
                using var weatherAction = new ActionScope(() =>
                {
                    Module<TennkiModule>.Instance.SetWeather(currentWeather, true);
                });


                // The render target is the same 960x540 size as texture2D, so ReadPixels copies
                // the full frame.
                RenderTexture renderTexture = new RenderTexture(960, 540, 1, RenderTextureFormat.ARGB32);


                // The cursor is hidden only for the one explicit Render and then set back to its
                // saved visibility.
                bool cursorVisible = Singleton<CursorManager>.Instance.CursorVisible;
                Singleton<CursorManager>.Instance.CursorVisible = false;

                // The camera is enabled and given the target only around Render, then detached and
                // disabled again.
                camera.enabled = true;

                camera.targetTexture = renderTexture;
                camera.Render();
                camera.targetTexture = null;
                camera.enabled = false;

                Singleton<CursorManager>.Instance.CursorVisible = cursorVisible;

                // ReadPixels reads from the active RenderTexture, so the target is made active for
                // the copy and reset afterwards. Apply then uploads the pixels.
                RenderTexture.active = renderTexture;

                texture2D.ReadPixels(new Rect(0, 0, 960, 540), 0, 0);

                RenderTexture.active = null;

                renderTexture.Release();
                UnityEngine.Object.Destroy(renderTexture);

                texture2D.Apply();

                // Each cleanup step is wrapped on its own, so a failure in one still lets the rest
                // run and the callback receive the rendered texture.
                try
                {
                    if (circleInstance)
                    {
                        circleInstance.Stop();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    Module<CharacterModule>.Instance.RemoveTempCharacterList(characters);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    UnityEngine.Object.Destroy(currentGO);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                currentGO = null;

                callback?.Invoke(texture2D);
            }

        }

        /// <summary>
        /// File photos are loaded before snapshot photos, and usedTerms lets the first entry for a
        /// term win. The term is marked before File.Exists is checked, so a term whose PNG is
        /// missing gets neither a file photo nor a snapshot photo. Every entry has its own try, so
        /// one bad item does not stop the others.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            using CollectionPool.HashSetScope<int> scope = CollectionPool.GetHashSetScope<int>(out var usedTerms);

            var data = archiveContext.GetData<PhotoArchiveData>();

            for (var i = 0; i < data.photoItem.Count; i++)
            {
                try
                {
                    var photoPO = data.photoItem[i];
                    if (!usedTerms.Add(photoPO.term))
                        continue;
                    string fileName = Path.Combine(Application.persistentDataPath, "Album", $"{photoPO.photoPath}.png");
                    if (!File.Exists(fileName))
                        continue;
                    byte[] bytes = File.ReadAllBytes(fileName);
                    // LoadImage replaces the texture's size and format with those of the PNG. The
                    // 960x540 size given here does not limit what the file can hold.
                    Texture2D texture = new Texture2D(960, 540);
                    this.dynamicAssetProvider.Register(texture);
                    ImageConversion.LoadImage(texture, bytes);
                    FilePhoto filePhoto = new FilePhoto(photoPO.photoPath, photoPO.term, photoPO.time, texture);
                    GraduationPhoto.Add(filePhoto);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            for (var i = 0; i < data.GraduationPhotos.Count; i++)
            {
                try
                {
                    var graduationPhotoData = data.GraduationPhotos[i];
                    if (!usedTerms.Add(graduationPhotoData.Term))
                        continue;
                    GraduationPhoto.Add(new DataPhoto(graduationPhotoData));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

        }

        /// <summary>
        /// Only the first photo for each term, in list order, is written. A DataPhoto stores its
        /// snapshot; a FilePhoto stores only its Id, because its PNG was written when it was added.
        /// Other Photo subclasses are not saved.
        /// </summary>
        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            using CollectionPool.HashSetScope<int> scope = CollectionPool.GetHashSetScope<int>(out var usedTerms);

            var data = archiveContext.GetData<PhotoArchiveData>();

            for (var i = 0; i < GraduationPhoto.Count; i++)
            {
                var albumPhoto = GraduationPhoto[i];
                if (usedTerms.Add(albumPhoto.Term))
                {
                    if (albumPhoto is DataPhoto dataPhoto)
                    {
                        data.GraduationPhotos.Add(dataPhoto.GraduationPhotoData);
                    }
                    else if (albumPhoto is FilePhoto filePhoto)
                    {
                        Photo_PO photo = new Photo_PO();
                        photo.time = albumPhoto.Time;
                        photo.term = albumPhoto.Term;
                        photo.photoPath = albumPhoto.Id;

                        data.photoItem.Add(photo);
                    }

                }
            }

        }

        /// <summary>
        /// The archive payload holds file-backed entries in photoItem and snapshot entries in
        /// GraduationPhotos. OnLoadArchive reads photoItem first.
        /// </summary>
        [Serializable]
        [ArchiveDataIdentity("AlbumModule.PhotoArchiveData", Priority = 0)]
        [ArchiveDataIdentity("School.Photo", Priority = 1)]
        private class PhotoArchiveData : ArchiveData
        {

            public List<Photo_PO> photoItem = new List<Photo_PO>(0);


            public List<GraduationPhotoData> GraduationPhotos = new List<GraduationPhotoData>(0);
        }

        [Serializable]
        private class Photo_PO
        {
            /// <summary>
            /// Holds the photo's Id, which is also the PNG file name without its extension.
            /// </summary>
            public long photoPath;
            public GameTimePoint time;
            public int term;
        }

    }


    /// <summary>
    /// Holds what TakePhoto needs to render a photo again. ShotTime is the director time of the
    /// shot, ShotAnimTime is how far into the president's animation the shot falls, and PoseId is
    /// resolved against GraduationPhotoConfig.
    /// </summary>
    [Serializable]
    public class GraduationPhotoData
    {
        public long Id;
        public GameTimePoint Time;
        public int Term;
        public Emote Emote;
        public long PoseId;
        public Season Season;
        public double ShotTime;
        public float ShotAnimTime;
        public TennkiConfig.Weather Weather;
        public Appearance President;
        public Appearance[] Students;
    }

    public class GraduationPhotoCutsceneRef : MonoBehaviour
    {
        public Camera ShotCamera;
    }

    /// <summary>
    /// Id, Term and Time are fixed at construction. ReqPhoto delivers the texture through its
    /// callback, which may run later.
    /// </summary>
    public abstract class Photo
    {

        public long Id
        {
            get;
            private set;
        }

        public int Term
        {
            get;
            private set;
        }

        public GameTimePoint Time
        {
            get;
            private set;
        }

        protected Photo(long id, int term, GameTimePoint time)
        {
            Id = id;
            Term = term;
            Time = time;
        }


        public abstract void ReqPhoto(Action<Texture> callback);
    }

    public class FilePhoto : Photo
    {
        Texture tex;
        public FilePhoto(long id, int term, GameTimePoint time, Texture2D tex) : base(id, term, time)
        {
            this.tex = tex;
        }

        /// <summary>
        /// The callback runs synchronously with the texture given at construction.
        /// </summary>
        public override void ReqPhoto(Action<Texture> callback)
        {
            callback?.Invoke(tex);
        }
    }

    public class DataPhoto : Photo
    {
        GraduationPhotoData graduationPhotoData;

        Texture texture;

        public GraduationPhotoData GraduationPhotoData
        {
            get
            {
                return graduationPhotoData;
            }
        }

        public DataPhoto(GraduationPhotoData data) : base(data.Id, data.Term, data.Time)
        {
            graduationPhotoData = data;
        }

        /// <summary>
        /// After the first render has finished, the cached texture is returned at once and
        /// TakePhoto is not called again.
        /// </summary>
        public override void ReqPhoto(Action<Texture> callback)
        {
            if (texture != null)
            {
                callback?.Invoke(texture);
                return;
            }
            Module<AlbumModule>.Instance.TakePhoto(graduationPhotoData, t =>
            {
                this.texture = t;
                callback?.Invoke(t);
            });
        }

    }

}
