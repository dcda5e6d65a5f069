using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// The live IObjects, registered when they appear and unregistered when they go.
    /// </summary>
    public class ObjectManager : Singleton<ObjectManager>
    {
        private readonly HashSet<IObject> objects = new HashSet<IObject>();

        public IReadOnlyCollection<IObject> Objects => objects;

        public void Register(IObject obj)
        {
            if (obj != null)
            {
                objects.Add(obj);
            }
        }

        public void Unregister(IObject obj)
        {
            if (obj != null)
            {
                objects.Remove(obj);
            }
        }
    }
}
