/*
 * Gives mods read access to the game clock and speed, plus tick, second, minute and hour events.
 * Clock properties read TimeModule's current date on every access rather than caching it. Each
 * event subscribes this object to the matching TimeModule update only while it has at least one
 * handler. The interface callbacks then forward each update to the handlers without its arguments.
 */
using System;
using FrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.TimeNs;
using Type = System.Type;

namespace ProjectSchoolNs.ModNs
{
    
    public class TimeContext : M_ITimeContext,
        IGameTickUpdate,
        IGameSecondUpdate,
        IGameMinuteUpdate,
        IGameHourUpdate
    {
        /// <summary>
        /// Looked up on every access rather than stored.
        /// </summary>
        TimeModule module => Module<TimeModule>.Instance;
        public long Ticks => module.GameDateTime.Ticks;
        public int Year => module.GameDateTime.Year;
        public int Month => module.GameDateTime.Month;
        public int Day => module.GameDateTime.Day;
        public int Hour => module.GameDateTime.Hour;
        public int Minute => module.GameDateTime.Minute;
        public int Second => module.GameDateTime.Second;

        public bool IsRestOrPause => module.IsRestOrPause;

        /// <summary>
        /// Copies the mod's speed type and custom speed into the game's SimulationSpeed before
        /// applying it.
        /// </summary>
        public void SetSimulationSpeed(M_SimulationSpeed simulationSpeed)
        {
            var speed = new SimulationSpeed()
            {
                Type        = simulationSpeed.Type,
                CustomSpeed = simulationSpeed.CustomSpeed,
            };
            module.SetSimulationSpeed(speed);
        }

        public event Action OnGameTicksUpdate
        {
            // Registration happens only for the first handler. For example, adding two handlers
            // registers once; removing one keeps the registration, and removing the second
            // unregisters.
            add
            {
                if (onGameTicksUpdate == null)
                {
                    module.RegisterGameTickUpdate(this);
                }

                onGameTicksUpdate += value;
            }
            remove
            {
                // Removing a handler while none are attached leaves the delegate null, so
                // unregister is still called.
                onGameTicksUpdate -= value;
                if (onGameTicksUpdate == null)
                {
                    module.UnregisterGameTickUpdate(this);
                }
            }
        }

        public event Action OnSecondUpdate
        {
            // Same first-handler registration and last-handler unregistration as
            // OnGameTicksUpdate, applied to second updates.
            add
            {
                if (onSecondUpdate == null)
                {
                    module.RegisterSecondUpdate(this);
                }

                onSecondUpdate += value;
            }
            remove
            {
                onSecondUpdate -= value;
                if (onSecondUpdate == null)
                {
                    module.UnregisterSecondUpdate(this);
                }
            }
        }

        public event Action OnMinuteUpdate
        {
            // Same first-handler registration and last-handler unregistration, applied to minute
            // updates.
            add
            {
                if (onMinuteUpdate == null)
                {
                    module.RegisterMinuteUpdate(this);
                }

                onMinuteUpdate += value;
            }
            remove
            {
                onMinuteUpdate -= value;
                if (onMinuteUpdate == null)
                {
                    module.UnregisterMinuteUpdate(this);
                }
            }
        }

        public event Action OnHourUpdate
        {
            // Same first-handler registration and last-handler unregistration, applied to hour
            // updates.
            add
            {
                if (onHourUpdate == null)
                {
                    module.RegisterHourUpdate(this);
                }

                onHourUpdate += value;
            }
            remove
            {
                onHourUpdate -= value;
                if (onHourUpdate == null)
                {
                    module.UnregisterHourUpdate(this);
                }
            }
        }

        /// <summary>
        /// Backing delegates; null means no handler and, through the accessors, no registration
        /// with TimeModule.
        /// </summary>
        private Action onGameTicksUpdate;
        private Action onSecondUpdate;
        private Action onMinuteUpdate;
        private Action onHourUpdate;

        void IGameHourUpdate.OnHourUpdate(GameUpdateArgs args)
        {
            onHourUpdate?.Invoke();
        }

        void IGameMinuteUpdate.OnMinuteUpdate(GameUpdateArgs args)
        {
            onMinuteUpdate?.Invoke();
        }

        void IGameSecondUpdate.OnSecondUpdate(GameUpdateArgs args)
        {
            onSecondUpdate?.Invoke();
        }

        /// <summary>
        /// The game args are dropped; handlers receive no arguments.
        /// </summary>
        void IGameTickUpdate.OnTickUpdate(GameUpdateArgs args)
        {
            onGameTicksUpdate?.Invoke();
        }
        
    }
}
