/*
 * Switches a piece of furniture between open and closed and, when configured, feeds its noise,
 * brightness and temperature into the furniture through override delegates. OnInit installs the
 * overrides, subscribes to an optional condition group that opens or closes it automatically, sets
 * the starting state and hooks a five-minute tick. The tick moves TemperatureProgress toward 1
 * while open and toward 0 while closed, and the temperature override scales its value by that
 * progress. Open and Close notify the owning room, and OnAutoOpenClose lets the UI widget follow
 * automatic changes.
 */
using NPOI.SS.Formula.Functions;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.TimeNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs.WorldNs
{
    public class OpenCloseBehaviour : FurnitureBehaviour, ICommandProvider
    {
        public bool isOpen;
        public Command OpenCommand;
        public Command CloseCommand;
        public UnityEvent OnOpen;
        public UnityEvent OnClose;
        public bool controlTemperature = false;
        public bool controlBrightness = false;
        public bool controlNoise = false;
        /// <summary>
        /// 改变正负值
        /// </summary>
        public bool invertValue = false;
        public bool showInInspector;
        public bool autoTemperature;
        /// <summary>
        /// Each five-minute tick adds 5 / OpenTemperatureSpeed to the progress, so the default 120
        /// gives about 0.042 per tick and 24 ticks from 0 to 1; CloseTemperatureSpeed sets the fall
        /// the same way.
        /// </summary>
        public float OpenTemperatureSpeed = 120;
        public float CloseTemperatureSpeed = 120;
        /// <summary>
        /// Share of the temperature effect currently applied, kept within 0 to 1 by Update.
        /// </summary>
        private float TemperatureProgress;

        /// <summary>
        /// Optional; when set, its result decides the open state at start instead of the initial
        /// isOpen.
        /// </summary>
        public CommonConditionnGroup OpenCondition;
        /// <summary>
        /// Raised only on condition-driven changes, not on direct Open or Close calls.
        /// </summary>
        public Action OnAutoOpenClose;

        /// <summary>
        /// Returns the widget type only when showInInspector is set; null means no widget.
        /// </summary>
        public override Type GetUIWidget()
        {
            if (showInInspector)
                return typeof(OpenCloseBehaviourUIWidget);
            else
                return null;
        }

        protected override void OnInit()
        {
            base.OnInit();
            if (controlBrightness)
            {
                // Brightness and noise replace any existing override by plain assignment, while
                // temperature is added to its delegate with +=.
                this.CurrentFurniture.GetBrightnessOverwride = OnGetBrightness;
            }
            if (controlNoise)
            {
                this.CurrentFurniture.GetNoiseOverwride = OnGetNoise;
            }
            if (controlTemperature)
            {
                this.CurrentFurniture.GetTemperatureOverwride += OnGetTemperature;
            }

            if (OpenCondition != null)
            {
                OpenCondition.OnValueChange += this.CheckOpenCondition;
                OpenCondition.Start();
            }

            // Close runs first so every start passes through OnClose with isOpen false; the
            // condition check or initOpen then opens it, since CheckOpenCondition only acts when
            // the state differs.
            var initOpen = this.isOpen;
            Close();

            if (OpenCondition != null)
            {
                CheckOpenCondition(OpenCondition.isTrue, "");
            }
            else
            {
                if (initOpen)
                {
                    Open();
                }
            }


            var timeModule = FrameworkNs.Module<TimeModule>.Instance;
            // Removing before adding keeps a single Update subscription if OnInit runs more than
            // once.
            timeModule.TaskSubModule.FiveMinutesEvent.RemoveListener(Update);
            timeModule.TaskSubModule.FiveMinutesEvent.AddListener(Update);
        }

        /// <summary>
        /// Runs on each five-minute tick and does nothing unless temperature is controlled.
        /// </summary>
        private void Update()
        {
            if (controlTemperature == false)
                return;

            if (isOpen)
            {
                TemperatureProgress += 5 / OpenTemperatureSpeed;
                TemperatureProgress = MathF.Min(TemperatureProgress, 1);
            }
            else
            {
                TemperatureProgress -= 5 / CloseTemperatureSpeed;
                TemperatureProgress = MathF.Max(TemperatureProgress, 0);
            }
        }

        /// <summary>
        /// Acts only when the condition result differs from the current state, then raises
        /// OnAutoOpenClose so listeners such as the UI toggle can follow.
        /// </summary>
        private void CheckOpenCondition(bool canOpen, string reason)
        {
            if (this.isOpen != canOpen)
            {
                if (canOpen)
                {
                    Open();
                    OnAutoOpenClose?.Invoke();
                }
                else
                {
                    Close();
                    OnAutoOpenClose?.Invoke();
                }
            }
        }

        /// <summary>
        /// Ends the condition group and detaches all three overrides from the furniture.
        /// </summary>
        private void OnDestroy()
        {
            if (OpenCondition != null)
            {
                OpenCondition.End();
            }
            if (CurrentFurniture == null)
                return;

            CurrentFurniture.GetBrightnessOverwride -= OnGetBrightness;
            CurrentFurniture.GetNoiseOverwride -= OnGetNoise;
            CurrentFurniture.GetTemperatureOverwride -= OnGetTemperature;

            if (controlTemperature)
            {
                FrameworkNs.Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(Update);
            }
        }

        /// <summary>
        /// Noise is the furniture's augmentnoise while open and 0 while closed.
        /// </summary>
        private float OnGetNoise()
        {
            if (isOpen)
            {
                return CurrentFurniture.PlaceableBase.augmentnoise;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Starts from augmenttTmperature; with autoTemperature the base becomes 25 minus the
        /// owner's temperature, clamped to plus or minus augmenttTmperature, e.g. a facility at 20
        /// with augment 3 gives 5, clamped to 3. An owner matching none of the cases keeps the raw
        /// augment, and no owner returns 0.
        /// </summary>
        private float OnGetTemperature()
        {

            var tempOverWrite = CurrentFurniture.PlaceableBase.augmenttTmperature;
            if (autoTemperature)
            {
                if (CurrentFurniture.Owner != null)
                {

                    var owner = CurrentFurniture.Owner;
                    var room = owner as Zennerix.Map.Room;
                    if (room != null)
                    {
                        if (room.facility != null)
                        {
                            tempOverWrite = 25 - room.facility.Temperature;
                            tempOverWrite = Mathf.Clamp(tempOverWrite, -CurrentFurniture.PlaceableBase.augmenttTmperature, CurrentFurniture.PlaceableBase.augmenttTmperature);
                        }
                        else if (room.isBuildingPad)
                        {
                            tempOverWrite = 25 - room.ParientBuilding.Temperature;
                            tempOverWrite = Mathf.Clamp(tempOverWrite, -CurrentFurniture.PlaceableBase.augmenttTmperature, CurrentFurniture.PlaceableBase.augmenttTmperature);
                        }
                    }
                    else
                    {
                        var building = owner as Building;
                        if (building != null)
                        {
                            tempOverWrite = 25 - building.Temperature;
                            tempOverWrite = Mathf.Clamp(tempOverWrite, -CurrentFurniture.PlaceableBase.augmenttTmperature, CurrentFurniture.PlaceableBase.augmenttTmperature);
                        }
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Both branches return base times TemperatureProgress, negated when invertValue is
            // set, so a closed unit still contributes while its progress decays toward 0.
            if (isOpen)
            {
                var value = tempOverWrite * TemperatureProgress;
                if (invertValue)
                    value *= -1;
                return value;
            }
            else
            {
                var value = tempOverWrite * TemperatureProgress;
                if (invertValue)
                    value *= -1;
                return value;
            }

        }

        /// <summary>
        /// Brightness is AugmentBright while open and 0 while closed.
        /// </summary>
        private double OnGetBrightness()
        {
            if (isOpen)
            {
                return CurrentFurniture.PlaceableBase.AugmentBright;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets the state, fires OnOpen, then raises the owning Room's OnFurnitureListChanged only
        /// if this behaviour controls noise, brightness or temperature and the owner is a Room.
        /// </summary>
        public void Open()
        {
            isOpen = true;
            OnOpen?.Invoke();
            if (CurrentFurniture.Owner != null)
            {
                if (controlNoise || controlBrightness || controlTemperature)
                {
                    var room = CurrentFurniture.Owner as Zennerix.Map.Room;
                    if (room != null)
                    {
                        room.OnFurnitureListChanged?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Open for the closed state.
        /// </summary>
        public void Close()
        {
            isOpen = false;
            OnClose?.Invoke();
            if (CurrentFurniture.Owner != null)
            {
                if (controlNoise || controlBrightness || controlTemperature)
                {
                    var room = CurrentFurniture.Owner as Zennerix.Map.Room;
                    if (room != null)
                    {
                        room.OnFurnitureListChanged?.Invoke();
                    }
                }
            }
        }


        /// <summary>
        /// Offers the command for the opposite action, Close when open and Open when closed;
        /// nothing is added when that command is null.
        /// </summary>
        void ICommandProvider.GetCommands(ICollection<Command> commands)
        {
            var command = isOpen ? CloseCommand : OpenCommand;
            if (command == null)
                return;
            commands.Add(command);
        }
    }
}
