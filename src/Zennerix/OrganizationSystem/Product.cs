/*
 * Base class for runtime products. Each instance wraps its ProductConfig and exposes hooks for
 * pick, per-update progress, start, done and cancel that subclasses override. Only configIndex is
 * written to JSON, storing the config as its position in the producer currently being serialized.
 */
using FrameworkNs.EventNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace Zennerix.OrganizationSystem
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Product
    {
        protected Product(ProductConfig config)
        {
            this.config = config;
        }

        public ProductConfig config { get; private set; }

        /// <summary>
        /// Serialization must run while ProducerModule.currentSerializingProducer refers to the
        /// owning producer, because both directions resolve the index against that producer's
        /// candidates list.
        /// </summary>
        [JsonProperty]
        int configIndex
        {
            get => ProducerModule.currentSerializingProducer.candidates
                .FirstIndexOf(pc => pc.product == config);
            set => config = ProducerModule.currentSerializingProducer.candidates[value].product;
        }

        public virtual void OnPick()
        {
        }

        public abstract float OnUpdate(float proportioanlProgress);

        public virtual void OnStartProducing()
        {
        }

        public virtual void OnDone()
        {
        }

        public virtual void OnCancel(bool isProducing)
        {
        }

        /// <summary>
        /// The base returns null in every case.
        /// </summary>
        public virtual string OnAttemptCancel(bool isProducing)
        {
            return null;
        }
    }

    public abstract class Product<T> : Product where T : ProductConfig
    {
        protected Product(T config) : base(config)
        {
        }

        /// <summary>
        /// Hides the base property with a cast; as yields null if the stored config is not a T.
        /// </summary>
        public new T config => base.config as T;
    }
}
