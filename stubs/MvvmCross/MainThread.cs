// Stand-in for MvvmCross (core, main-thread dispatcher): the one way the stand-in runs work on the program's main
// thread, used by the messenger's main-thread subscriptions, MvxNotifyPropertyChanged.InvokeOnMainThread and
// MvxObservableCollection's change events. The platform setup hands it the main thread's dispatcher; on the main
// thread an action runs at once, from another thread it is handed to the main thread and waited for. Without a
// dispatcher (a host with no UI thread) actions run on the calling thread, one at a time.
using System;

namespace MvvmCross.Base
{
    public static class MvxMainThreadDispatcher
    {
        private static readonly object oneAtATime = new object();
        private static Func<bool> isOnMainThread;
        private static Action<Action> runOnMainThread;

        /// <summary>Takes the main thread's dispatcher: whether the caller is on it, and how an action is run there and waited for.</summary>
        public static void UseMainThread(Func<bool> isOnMainThread, Action<Action> runOnMainThread)
        {
            MvxMainThreadDispatcher.isOnMainThread = isOnMainThread;
            MvxMainThreadDispatcher.runOnMainThread = runOnMainThread;
        }

        /// <summary>Runs the action on the main thread and returns when it has run; with maskExceptions its exceptions are swallowed.</summary>
        public static void ExecuteOnMainThread(Action action, bool maskExceptions = true)
        {
            Action run = maskExceptions ? () => { try { action(); } catch (Exception) { } } : action;
            if (runOnMainThread == null)
            {
                lock (oneAtATime)
                    run();
            }
            else if (isOnMainThread())
                run();
            else
                runOnMainThread(run);
        }
    }
}
