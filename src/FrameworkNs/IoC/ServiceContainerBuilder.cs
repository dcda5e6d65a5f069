using System;
using System.Collections.Generic;

namespace FrameworkNs.IoC
{
    /// <summary>
    /// Collects the registrations before the framework starts; Build turns them into the container
    /// the framework resolves its services from.
    /// </summary>
    public class ServiceContainerBuilder
    {
        private readonly List<ServiceRegistration> registrations = new List<ServiceRegistration>();

        public ServiceRegistration Register<T>()
        {
            return Register(typeof(T));
        }

        public ServiceRegistration Register(Type type)
        {
            var registration = new ServiceRegistration(type);
            registrations.Add(registration);
            return registration;
        }

        public ServiceContainer Build()
        {
            return new ServiceContainer(registrations);
        }
    }
}
