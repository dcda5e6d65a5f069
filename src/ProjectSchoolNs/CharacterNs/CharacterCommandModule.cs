/*
 * Runs a "dispatch" mode in which the player picks a spot or object on the map and sends the
 * current character there through a pop-up command menu. StartDispatchMode switches the mode on,
 * turns off normal map selection and dragging, and shows a shared marker icon. Each frame, Update
 * moves the marker to the cursor until a left click builds the menu. Each menu entry runs its
 * action and then calls EndDispatchMode, which closes the menu and restores map input. Dispatch,
 * CleanArea and FindCharacterAndDoSomething turn a target into memory links and queue a behaviour
 * group on the character.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using UnityEngine.AI;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UtilitiesNs;
using Unity.Mathematics;
using UnityEngine.Serialization;
using MemoryLink = CharacterBehaviour.MemoryLink;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// A single command entry for the data table, found by its Id when it is loaded into
    /// CharacterCommandModule.
    /// </summary>
    [CreateAssetMenu(fileName = "new CharacterCommand", menuName = "DataTable/Character/CharacterCommandConfig")]
    public class CharacterCommandConfig : Sirenix.OdinInspector.SerializedScriptableObject
    {
        [UniqueId]
        public long Id;

        public I18nText Text;

        public Sprite Icon;

        public Command Command;
    }
    public class CharacterCommandModule : Module<CharacterCommandModule>, IUpdatable
    {
        /// <summary>
        /// Filled in OnLoad from the config's array, keyed by Id; a later entry with the same Id
        /// replaces an earlier one.
        /// </summary>
        public Dictionary<long, CharacterCommandConfig> CharacterCommandConfigDict = new Dictionary<long, CharacterCommandConfig>();

        public CharacterBehaviour.CharacterBehaviourGroupV2 DispatchBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 CorrectSkipClassBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 CleanBehaviour;
        /// <summary>
        /// Update does nothing while this is false, so every dispatch input depends on
        /// StartDispatchMode having been called.
        /// </summary>
        public bool isDispatch;
        public GameObject DispatchIcon;
        // 当前对象
        public CharacterEntity currentCharacter;

        /// <summary>
        /// Non-null while a command menu is open; while it is set, the marker stops following the
        /// cursor and stays where it was clicked.
        /// </summary>
        private CommonUIMenu DispatchMenu;

        /// <summary>
        /// Reads the module config once: the command table, the three behaviour groups and one
        /// marker instance that is kept across scene loads and hidden until dispatch mode starts.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();
            var config = GetConfig<CharacterCommandModuleConfig>();
            CharacterCommandConfigDict.Clear();
            if (config.CharacterCommandConfigs != null)
            {
                foreach (var item in config.CharacterCommandConfigs)
                {
                    CharacterCommandConfigDict[item.Id] = item;
                }
            }
            DispatchBehaviour = config.DispatchBehaviour;
            CorrectSkipClassBehaviour = config.CorrectSkipClassBehaviour;
            CleanBehaviour = config.CleanBehaviour;
            DispatchIcon = GameObject.Instantiate(config.DispatchIcon,Vector3.zero,quaternion.identity);
            if(DispatchIcon != null)
            {
                GameObject.DontDestroyOnLoad(DispatchIcon);
                DispatchIcon.SetActive(false);
            }
            
        }

        /// <summary>
        /// Leaves dispatch mode off and destroys the marker made in OnLoad, so the next OnLoad
        /// makes a new one.
        /// </summary>
        protected override void OnUnload()
        {
            isDispatch = false;
            if(DispatchIcon != null)
            {
                GameObject.DestroyImmediate(DispatchIcon);
            }
            base.OnUnload();
        }
        /// <summary>
        /// Map selection and dragging stay off for the whole mode, so map clicks reach Update and
        /// not the selector.
        /// </summary>
        public void StartDispatchMode(CharacterEntity currentCharacter)
        {
            isDispatch = true;
            DispatchIcon.SetActive(true);
            this.currentCharacter = currentCharacter;
            MapModule.Instance.MapSelecterSubModule.CanSelect = false;
            MapModule.Instance.MapSelecterSubModule.CanDrag = false;
        }

        /// <summary>
        /// Undoes StartDispatchMode and also closes any open menu; menu callbacks call it last
        /// because it clears currentCharacter.
        /// </summary>
        public void EndDispatchMode()
        {
            DestroyMenu();
            isDispatch = false;
            if (DispatchIcon)
            {
                DispatchIcon.SetActive(false);
            }
            currentCharacter = null;
            MapModule.Instance.MapSelecterSubModule.CanSelect = true;
            MapModule.Instance.MapSelecterSubModule.CanDrag = true;
        }
        public void OnUpdate(float dt)
        {
            Update();
        }
        /// <summary>
        /// Measured with unscaled time, so the click test below still works when the game's time
        /// scale is changed or paused.
        /// </summary>
        private float rightButtonDownTime;
        private void Update()
        {
            if(isDispatch == false)
            {
                return;
            }
            if(DispatchMenu == null)
            {
                Vector3 mousePosition = TiledMapTransfrom.GridPosToworldPos(MapModule.Instance.MapInputSubModule.mousePosition);
                Vector3 localPosition = mousePosition;
                // Snaps the cursor's world point to a nearby navigation-mesh point; if none is
                // found, the raw point is used, so the marker can still sit on areas that cannot
                // be reached.
                if (MapModule.Instance.NavMeshSubModule.SamplePosition(mousePosition, out localPosition, 10, -1) == false)
                {   // 如果是位于 无法被选择到的区域
                    localPosition = mousePosition;
                }
                DispatchIcon.transform.position = localPosition;
            }
            
            // Clicks over UI are ignored, so clicking a menu entry does not also count as a map
            // click.
            if(UiStatic.IsOnUI)
            {
                return;
            }

            if(InputModule.Instance.RightButtonDown)
            {
                rightButtonDownTime = Time.unscaledTime;
            }
            else if(InputModule.Instance.RightButtonUp)
            {
                var timeOffset = Time.unscaledTime - rightButtonDownTime;
                // Only a short right click counts: pressing at 5.00 and releasing at 5.15 gives
                // 0.15, which closes the menu, or ends the mode if no menu is open; releasing at
                // 5.30 gives 0.30 and does nothing.
                if(timeOffset < 0.2f)
                {
                    if(DispatchMenu)
                    {
                        DestroyMenu();
                    }
                    else
                    {
                        EndDispatchMode();
                    }
                    
                }
            }
            
            else if (InputModule.Instance.LeftButtonDown)
            {
                Vector3 mousePosition = TiledMapTransfrom.GridPosToworldPos(MapModule.Instance.MapInputSubModule.mousePosition);
                Vector3 localPosition = mousePosition;
                if (MapModule.Instance.NavMeshSubModule.SamplePosition(mousePosition, out localPosition, 10, -1) == false)
                {   // 如果是位于 无法被选择到的区域
                    localPosition = mousePosition;
                }
                DispatchIcon.transform.position = localPosition;

                var menuList = new List<CommonUIMenu.CommonUIMenuElement>();
                // Commands come from the hovered map target, if it can run commands; a command is
                // listed when it has no condition or when the first value of its condition check
                // for currentCharacter is true.
                if(MapModule.Instance.MapSelecterSubModule.overtarget is ICharacterCommandExecutor commandable)
                {
                    using (CollectionPool.GetCollectionScope(out List<Command> commands))
                    {
                        commandable.GetCommands(commands);
                        foreach (var item in commands)
                        {
                            if (item.condition == null || item.condition.CheckCondition(currentCharacter).Item1)
                            {
                                menuList.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement(item.icon.Key,item.NameI18n.GetText(),()=>
                                {
                                    // Reads the character before EndDispatchMode sets
                                    // currentCharacter to null; the order of the next two calls
                                    // depends on this.
                                    var c = currentCharacter;
                                    commandable.Executor(c,item);
                                    EndDispatchMode();
                                }));

                            }
                        }
                    }
                }

                // 可以被指派走 那么就执行下面的过程
                {
                    string menuName = Framework.I18nMgr.GetText("指派至此处");
                    // Always offered, and it sends the character to where the marker was placed
                    // when the menu was built.
                    menuList.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement("DispatchIcon",menuName,()=>{
                        Dispatch(currentCharacter, DispatchIcon.transform.position);
                        EndDispatchMode();
                    }));
                }
                
                {
                    var block = MapModule.Instance.GetBlock(TiledMapTransfrom.WorldPosToGridPosToInt3(DispatchIcon.transform.position));
                    // The cleaning entry appears only for a block below 0.8 cleanliness, for
                    // example 0.75 shows it and 0.8 does not.
                    if(block != null && block.Cleanliness < 0.8f)
                    {
                        string menuName = Framework.I18nMgr.GetText("清扫区域");
                        menuList.Add(CommonUIMenu.CommonUIMenuElement.NewCommonUIMenuElement("CleanessNeededIcon",menuName,()=>{
                            CleanArea(currentCharacter, DispatchIcon.transform.position);
                            EndDispatchMode();
                        }));
                    }
                }
                
                {
                    string menuName = Framework.I18nMgr.GetText("指派");
                    DispatchMenu = CommonUIMenu.NewMenu(menuName,menuList,nameof(CommonUIMenu));
                }
            }
            
        }

        private void DestroyMenu()
        {
            if(DispatchMenu)
            {
                DispatchMenu.DestoryCurrentMenu();
                DispatchMenu = null;
            }
        }
        /// <summary>
        /// The behaviour reads the position under the link name "Target" and, when a slot is given,
        /// the slot under "InteractiveSlot".
        /// </summary>
        public void Dispatch(CharacterEntity character,Vector3 position,InteractiveSlot slot = null)
        {
            MemoryLink[] memoryLinks;
            if(slot != null)
            {
                memoryLinks = new MemoryLink[]{
                    new MemoryLink(position,"Target"),
                    new MemoryLink(slot,"InteractiveSlot")
                };
            }
            else
            {
                memoryLinks = new MemoryLink[]{
                    new MemoryLink(position,"Target")
                };
            }
            character.AddBehaviourGroup(DispatchBehaviour,memoryLinks);
        }
        /// <summary>
        /// Builds "Target" and, when a slot is given, "InteractiveSlot" links as Dispatch does, but
        /// queues CleanBehaviour.
        /// </summary>
        public void CleanArea(CharacterEntity character,Vector3 position,InteractiveSlot slot = null)
        {
            MemoryLink[] memoryLinks;
            if(slot != null)
            {
                memoryLinks = new MemoryLink[]{
                    new MemoryLink(position,"Target"),
                    new MemoryLink(slot,"InteractiveSlot"),
                    default
                };
            }
            else
            {
                memoryLinks = new MemoryLink[]{
                    new MemoryLink(position,"Target")
                };
            }
            character.AddBehaviourGroup(CleanBehaviour,memoryLinks);
        }
        /// <summary>
        /// Gives the behaviour group one "TargetCharacter" link, so the chosen group must read that
        /// name.
        /// </summary>
        public void FindCharacterAndDoSomething(CharacterEntity character,CharacterEntity targetcharacter,CharacterBehaviour.CharacterBehaviourGroupV2 behaviour)
        {
            MemoryLink[] memoryLinks;
            memoryLinks = new MemoryLink[]{
                new MemoryLink(targetcharacter,"TargetCharacter")
            };
            character.AddBehaviourGroup(behaviour,memoryLinks);
        }
    }

    /// <summary>
    /// Config asset read by CharacterCommandModule.OnLoad; DispatchIcon here is the prefab that
    /// gets instantiated, not the live marker.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Character/CharacterCommandModuleConfig", fileName = "CharacterCommandModuleConfig")]
    public class CharacterCommandModuleConfig : ScriptableObject, FrameworkNs.ConfigNs.IConfig, FrameworkNs.ConfigNs.IBeforeBuildConfig
    {
        public CharacterBehaviour.CharacterBehaviourGroupV2 DispatchBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 CorrectSkipClassBehaviour;
        public CharacterBehaviour.CharacterBehaviourGroupV2 CleanBehaviour;

        public GameObject DispatchIcon;

        public CharacterCommandConfig[] CharacterCommandConfigs;
    }
}
