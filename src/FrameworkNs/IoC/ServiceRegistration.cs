using System;
using System.Collections.Generic;

namespace FrameworkNs.IoC
{
    /// <summary>
    /// One registration of the service container: the type to build, whether a single instance is
    /// shared, and the service types it answers for.
    /// </summary>
    public class ServiceRegistration
    {
        private readonly List<Type> serviceTypes = new List<Type>();

        public Type ImplementationType { get; }
        public bool IsSingleton { get; private set; }
        public object Instance { get; internal set; }
        public IReadOnlyList<Type> ServiceTypes => serviceTypes;

        public ServiceRegistration(Type implementationType)
        {
            ImplementationType = implementationType ?? throw new ArgumentNullException(nameof(implementationType));
            serviceTypes.Add(implementationType);
        }

        /// <summary>
        /// The first resolve builds the instance, later resolves return the same one.
        /// </summary>
        public ServiceRegistration AsSingleton()
        {
            IsSingleton = true;
            return this;
        }

        /// <summary>
        /// Uses an already built instance as the singleton, so none is built from the type.
        /// </summary>
        public ServiceRegistration AsSingleton(object instance)
        {
            if (instance != null && !ImplementationType.IsInstanceOfType(instance))
            {
                throw new ArgumentException($"{instance.GetType()} is not a {ImplementationType}");
            }
            IsSingleton = true;
            Instance = instance;
            return this;
        }

        /// <summary>
        /// The registration also answers for the service type T.
        /// </summary>
        public ServiceRegistration AsService<T>()
        {
            return AsService(typeof(T));
        }

        public ServiceRegistration AsService(Type serviceType)
        {
            if (!serviceType.IsAssignableFrom(ImplementationType))
            {
                throw new ArgumentException($"{ImplementationType} does not implement {serviceType}");
            }
            if (!serviceTypes.Contains(serviceType))
            {
                serviceTypes.Add(serviceType);
            }
            return this;
        }
    }
}
