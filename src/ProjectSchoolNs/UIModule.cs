/*
 * Routes the cancel input to BigBack, which unwinds one layer of UI or game mode per press in a
 * fixed priority order: message box, cutscene guard, third-person camera, scenery mode, wiki
 * panel, the main UI's state stacks, and finally the UI manager's current panel. OnLoad subscribes
 * BigBack to the input module's cancel event and OnUnload removes it, so the two must stay paired.
 * The module also ticks a list of number-change effects each update. It raises open, close and
 * changed events when panels report themselves through NotifyOpenPanel and NotifyClosePanel.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;

namespace ProjectSchoolNs
{
    [ModuleScene(new[] { -1 })]
    public class UIModule : Module<UIModule>, IUpdatable
    {
        public event Action<UIPanelBase> OnOpenPanel;
        public event Action<UIPanelBase> OnPanelChanged;
        public event Action<UIPanelBase> OnClosePanel;
        
        [NonSerialized]
        public bool isCutSceneNew;
        
        // Callers append effects here; OnUpdate removes each one once its key is gone or its
        // Update reports completion.
        public readonly List<ChangeNumberEffect> changeNumberEffects = new List<ChangeNumberEffect>();

        protected override void OnLoad()
        {
            base.OnLoad();
                     
            Module<InputModule>.Instance.OnCancel += BigBack;
        }

        protected override void OnUnload()
        {
            // Unsubscribe before the base unload so the input module no longer calls BigBack on an
            // unloaded module.
            Module<InputModule>.Instance.OnCancel -= BigBack;
            

            base.OnUnload();
        }

        public void BigBack()
        {
            // A visible message box takes priority: cancel closes it and does nothing else.
            if (UIManager.Instance.IsDisplayingMessageBox())
            {
                UIManager.Instance.CloseMessageBox();
                return;
            }

            CutsceneModule cutsceneModule = Module<CutsceneModule>.Instance;
            // During either kind of cutscene, cancel does nothing at all, not even closing the
            // manager's current panel.
            if (cutsceneModule is { IsInCutScene: true } || isCutSceneNew) return;
            
            ThirdPersonMode cameraController = Module<ThirdPersonMode>.Instance;
            if (cameraController is { isEnable: true })
            {
                Module<ThirdPersonMode>.Instance.ExitMode();
                return;
            }

            var ui = UI_Main.Instance;
                    
            if (ui!=null)
            {
                if (ui.SceneryModeWidget.IsEnter)
                {
                    ui.SceneryModeWidget.Exit();
                    return;
                }
                if (ui.wikiPanel.isOpen)
                {
                    ui.wikiPanel.ClosePanel();
                    return;
                }
                // On the main top state, an active builder tool is stopped first. Otherwise the
                // main state stack is unwound: a panel on top handles its own BigBack, any other
                // state is popped, then the object inspector is closed, and with nothing left the
                // pause panel opens.
                if (ui.UITopSSM.currentState==ui.UITopSSM.TopMainState)  
                {
                    if (GlobalToolsModule.instance.currentBuilderType!=GlobalToolsModule.BuilderType.None)  
                    {  
                        GlobalToolsModule.instance.StopActiveBuilder();  
                    }  
                    else  
                    {  
                        //先操作栈顶
                        var mainPanel = ui.currentState as UIPanelBase;
                        if (null!=mainPanel)
                        {
                            mainPanel.BigBack();
                            return;
                        }
                        if (ui.currentState != null)
                        { 
                            ui.PopState();
                        }
                        else if (ui.UIRightSSM.ObjectInspectorPanel.isOpen)
                        {
                            ui.UIRightSSM.ObjectInspectorPanel.BigBack();
                        }
                        else
                        {
                            Pause();
                        }
                    }
                    // Returning here keeps the main screen from ever falling through to the UI
                    // manager's current panel.
                    return;
                }
                else
                {
                    //不是主页吧就先退顶层
                    var topPanel = ui.UITopSSM.currentState as UIPanelBase;
                    // If the top state is not a panel, or its BigBack returns false, control falls
                    // through to the UI manager's current panel below.
                    if (null != topPanel)
                    {
                        if (topPanel.BigBack())  return ;
                    }
                }
                
                
            }

            // Last resort, reached when UI_Main does not exist or the top panel did not consume
            // the press.
            var panelBase = UIManager.Instance.CurrentPanel as UIPanelBase;
            if (null !=panelBase)
            {
                 panelBase.BigBack();   
            }
        }

        // Returns true without opening anything when the time module reports IsRest. Otherwise it
        // pushes the pause panel onto UI_Main's state stack and returns false.
        public bool Pause()
        {
            // A missing time module yields null, which is not equal to true, so the pause panel
            // still opens.
            if (Module<TimeModule>.Instance?.IsRest == true)
            {
                return true;
            }

            PauseUIPanel pauseUIPanel = ObjectTable.GetUIDataInstanceComponment<PauseUIPanel>("Pause", UILayer.TopUI);
            UI_Main.Instance.PushState(pauseUIPanel);
            // Moving it to the last sibling makes it draw over the other panels on the same layer.
            pauseUIPanel.transform.SetAsLastSibling();
            return false;
        }

        void IUpdatable.OnUpdate(float dt)
        {
            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (var i = changeNumberEffects.Count - 1; i >= 0; i--)
            {
                var effect = changeNumberEffects[i];
                // An effect whose key evaluates false is dropped without being updated; otherwise
                // Update returning true marks it finished.
                if (!effect.key || effect.Update()) 
                {
                    changeNumberEffects.RemoveAt(i);
                }
            }
        }

        #region 当前显示正在展示的主面板
        
        // Both notify methods raise OnPanelChanged after their specific event, so OnPanelChanged
        // listeners see opens and closes alike, with the same panel argument.
        public void NotifyOpenPanel(UIPanelBase uiPanelBase)
        {
            OnOpenPanel?.Invoke(uiPanelBase);
            OnPanelChanged?.Invoke(uiPanelBase);
        }

        public void NotifyClosePanel(UIPanelBase uiPanelBase)
        {
            OnClosePanel?.Invoke(uiPanelBase);
            OnPanelChanged?.Invoke(uiPanelBase);
        }
        #endregion
    }
}
