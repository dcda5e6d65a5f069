/*
 * Built once from the registrations, it maps each service type to a registration and resolves by
 * creating ImplementationType with Activator; a singleton's instance is stored on its registration
 * object. GetDependency lists the registrations in their given order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace FrameworkNs.IoC
{
    /// <summary>
    /// Resolves a service type to the last registration that answers for it. A singleton is built
    /// once; otherwise each resolve builds a new instance with the type's parameterless constructor.
    /// </summary>
    public class ServiceContainer
    {
        private readonly List<ServiceRegistration> registrations;
        private readonly Dictionary<Type, ServiceRegistration> serviceDict = new Dictionary<Type, ServiceRegistration>();

        public ServiceContainer(IEnumerable<ServiceRegistration> registrations)
        {
            // The registrations are copied into a new list, so adding to the source later changes
            // nothing here.
            this.registrations = new List<ServiceRegistration>(registrations);
            foreach (var registration in this.registrations)
            {
                foreach (var serviceType in registration.ServiceTypes)
                {
                    // When two registrations claim one service type, the later one in the list
                    // wins.
                    serviceDict[serviceType] = registration;
                }
            }
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type serviceType)
        {
            if (!serviceDict.TryGetValue(serviceType, out var registration))
            {
                throw new InvalidOperationException($"Service {serviceType} is not registered");
            }
            if (!registration.IsSingleton)
            {
                // Transient: a new instance on each call; the type needs a public parameterless
                // constructor, or Activator throws.
                return Activator.CreateInstance(registration.ImplementationType);
            }
            // Made on first resolve and stored on the registration, so every service type of one
            // registration shares the instance.
            registration.Instance ??= Activator.CreateInstance(registration.ImplementationType);
            return registration.Instance;
        }

        public bool TryResolve<T>(out T service)
        {
            // Only the exact type asked for is looked up; a registration under some other type
            // that T derives from or implements does not count.
            if (serviceDict.ContainsKey(typeof(T)))
            {
                service = Resolve<T>();
                return true;
            }
            service = default;
            return false;
        }

        /// <summary>
        /// One line per registration: the type, its lifetime and the services it answers for.
        /// </summary>
        public string GetDependency()
        {
            var sb = new StringBuilder();
            foreach (var registration in registrations)
            {
                // E.g. "Ns.Audio (singleton) -> Ns.IAudio, Ns.IMixer".
                sb.Append(registration.ImplementationType.FullName)
                    .Append(registration.IsSingleton ? " (singleton)" : " (transient)")
                    .Append(" -> ");
                for (int i = 0; i < registration.ServiceTypes.Count; i++)
                {
                    if (i > 0) sb.Append(", ");
                    sb.Append(registration.ServiceTypes[i].FullName);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
