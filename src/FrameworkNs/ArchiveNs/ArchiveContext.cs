using System.Collections;
using System.Collections.Generic;

namespace FrameworkNs.ArchiveNs
{
    /// <summary>
    /// What the modules see of the archive while saving or loading. Coroutines started here are
    /// run by the module manager before the after-load hooks.
    /// </summary>
    public class ArchiveContext
    {
        private readonly Queue<IEnumerator> coroutines = new Queue<IEnumerator>();

        public Archive Archive { get; }

        public bool IsNewArchive => Archive.IsNewArchive;

        public ArchiveContext(Archive archive)
        {
            Archive = archive;
        }

        public T GetData<T>() where T : IArchiveData, new()
        {
            return Archive.GetData<T>();
        }

        public void StartCoroutine(IEnumerator coroutine)
        {
            if (coroutine != null)
            {
                coroutines.Enqueue(coroutine);
            }
        }

        public bool TryTakeCoroutine(out IEnumerator coroutine)
        {
            return coroutines.TryDequeue(out coroutine);
        }
    }
}
