/*
 * Defines pooled event arguments for technology research, keyed by a long Id. Each concrete type
 * has its own static pool through TechnologyEA<T>. Get(long) takes an instance and sets Id, the
 * progress and state overloads add their own field on top, and Recycle hands the instance back,
 * where OnRecycle resets Id to 0.
 */
using System;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.TechnologyNs;

namespace ProjectSchoolNs.EventNs
{
    [Serializable]
    public abstract class TechnologyEA : IEventArgs, IEventCatego
    {
        public long Id;
    }

    [Serializable]
    public abstract class TechnologyEA<T> : TechnologyEA where T : TechnologyEA<T>, new()
    {
        private static readonly ObjectPool<T> pool = new ObjectPool<T>(
            () => new T(),
            null,
            t => t.OnRecycle()
        );

        public static T Get(long id)
        {
            var tech = pool.TakeOne();

            tech.Id = id;

            return tech;
        }

        public void Recycle()
        {
            pool.Recycle((T)this);
        }

        /// <summary>
        /// Only Id is cleared here. Progress and State keep their last values until the next Get
        /// overload overwrites them.
        /// </summary>
        protected virtual void OnRecycle()
        {
            Id = default;
        }
    }

    [Serializable]
    public class ResearchProgressChangedEA : TechnologyEA<ResearchProgressChangedEA>
    {
        public float Progress;

        public static ResearchProgressChangedEA Get(long id, float progress)
        {
            var researchProgressChangedEa = Get(id);
            researchProgressChangedEa.Progress = progress;
            return researchProgressChangedEa;
        }
    }

    [Serializable]
    public class ResearchStateChangedEA : TechnologyEA<ResearchStateChangedEA>
    {
        public TechnologyItemResearchState State;

        public static ResearchStateChangedEA Get(long id, TechnologyItemResearchState state)
        {
            var researchStateChangedEa = Get(id);
            researchStateChangedEa.State = state;
            return researchStateChangedEa;
        }
    }
}
