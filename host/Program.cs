// The start: a short program that does the engine's part of the start scene and no more. It creates the objects
// that the start scene holds, sets their serialized fields and wires their events as the scene would, puts the
// main menu panel into the "Main" scene and the game's objects into "NewWorld" when those scenes load, and runs the engine stand-in's frame loop until
// the application quits or the number of frames given on the command line has passed.
using System;
using System.Reflection;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace ProjectSchoolHost
{
    public static class Program
    {
        internal const float FrameTime = 1f / 60f;

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
            Boot();
            bool reached = false;
            for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
            {
                EngineLoop.Step(FrameTime);
                if (!reached && MainMenuOpen())
                {
                    reached = true;
                    Console.WriteLine($"Main menu reached after {i + 1} frames: {nameof(StartMainPanel)} is open.");
                }
            }
            EngineLoop.Shutdown();
            if (!reached)
            {
                Console.WriteLine("The main menu was not reached.");
            }
            return reached ? 0 : 1;
        }

        /// <summary>Builds the start scene: the event system, the task runner, the framework set-up and the launcher.</summary>
        internal static void Boot()
        {
            EngineLoop.BuildScenes.AddRange(new[] { "Start", "NewWorld", "Main", "Empty" });
            SceneManager.sceneLoaded += OnSceneLoaded;
            // The project's render pipeline, as the project settings name it.
            UnityEngine.Rendering.GraphicsSettings.renderPipelineAsset = Resources.Load<UnityEngine.Rendering.RenderPipelineAsset>("Settings/UniversalRenderPipelineAsset");
            new GameObject("EventSystem", typeof(EventSystem));
            // The task runner is kept across scenes: a game's modules clean it when they stop, and message boxes use it in the menus.
            new GameObject("TaskRunner", typeof(Zennerix.TaskRunner));
            var launcher = new GameObject("GameLauncher").AddComponent<GameLauncher>();
            var setupGo = new GameObject("FrameworkSetup");
            setupGo.SetActive(false);
            var setup = setupGo.AddComponent<FrameworkSetup>();
            Set(setup, "setupByAwake", true);
            Set(setup, "archiveVersion", 1u);
            Set(setup, "localizationFactory", new FrameworkNs.LocalizationNs.LocalizationFactory());
            Set(setup, "overrideLocalizations", new FrameworkNs.LocalizationNs.ISubLocalizationFactory[]
            {
                new ProjectSchoolNs.FrameworkExNs.TraditionalLocalizationFactory { Type = 0 },
                new ProjectSchoolNs.FrameworkExNs.TraditionalLocalizationFactory { Type = 1 },
                new ProjectSchoolNs.FrameworkExNs.TraditionalLocalizationFactory { Type = 2 },
            });
            setup.OnSetupCompleted = new UnityEngine.Events.UnityEvent();
            setup.OnSetupCompleted.AddListener(launcher.Launcher);
            setupGo.SetActive(true);
            EngineLoop.RaiseSceneLoaded();
        }

        /// <summary>True once the loading has ended with the main menu panel in the loaded scene as the game's state.</summary>
        internal static bool MainMenuOpen()
        {
            var panel = UnityEngine.Object.FindObjectOfType<StartMainPanel>();
            return panel && panel.isActiveAndEnabled && !GameLoadingManager.Instance.IsLoading && FrameworkNs.Module<GameStateModule>.Instance?.gameState.currentState == (IGameState)panel;
        }

        // The "Main" scene holds the main menu panel; the game's scene "NewWorld" holds the objects of its folder.
        static void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "Main")
            {
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.GraphicRaycaster));
                SceneManager.MoveGameObjectToScene(canvas, scene);
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Main/StartMainPanel"), canvas.transform);
            }
            else if (scene.name == "NewWorld")
            {
                foreach (var prefab in Resources.LoadAll<GameObject>("Scenes/NewWorld"))
                {
                    var go = UnityEngine.Object.Instantiate(prefab);
                    go.name = prefab.name;
                    SceneManager.MoveGameObjectToScene(go, scene);
                }
            }
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
