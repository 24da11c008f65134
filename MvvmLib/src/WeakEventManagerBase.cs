/*
 * Typed base for weak event managers: one manager instance per TManager, listeners added by
 * source, and the subclass saying how to hook and unhook a source. A null source stands for a
 * static event.
 */
using System.Windows;

namespace MvvmLib
{
    public abstract class WeakEventManagerBase<TManager, TSource> : WeakEventManager
        where TManager : WeakEventManagerBase<TManager, TSource>, new()
    {
        public static void AddListener(TSource source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        static TManager CurrentManager
        {
            get
            {
                var manager = (TManager)GetCurrentManager(typeof(TManager));
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(typeof(TManager), manager);
                }
                return manager;
            }
        }

        protected abstract void StartListeningTo(TSource source);

        protected abstract void StopListeningTo(TSource source);

        protected sealed override void StartListening(object source)
        {
            StartListeningTo((TSource)source);
        }

        protected sealed override void StopListening(object source)
        {
            StopListeningTo((TSource)source);
        }
    }
}
