using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace SafeMoveCommon.Extensions
{
    public static class DispatcherExtensions
    {
        /// <summary>Runs the action on the dispatcher's thread: at once when already there, otherwise queued (and waited for when <paramref name="waitForExecution"/>).</summary>
        /// <param name="catchExceptions">When true an exception of the action is swallowed; otherwise it reaches the caller (or the dispatcher when not waited for).</param>
        public static void RunActionInMainThread(this Dispatcher dispatcher, Action action, bool waitForExecution = false, bool catchExceptions = false)
        {
            Action run = action;
            if (catchExceptions)
            {
                run = () =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                    }
                };
            }

            if (dispatcher.CheckAccess())
                run();
            else if (waitForExecution)
                dispatcher.Invoke(run);
            else
                dispatcher.BeginInvoke(run);
        }
    }

    public static class ReaderWriterLockSlimExtensions
    {
        public static void PerformActionWithWriteLock(this ReaderWriterLockSlim readerWriterLock, Action action)
        {
            readerWriterLock.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                readerWriterLock.ExitWriteLock();
            }
        }

        public static T PerformFunctionWithReadLock<T>(this ReaderWriterLockSlim readerWriterLock, Func<T> function)
        {
            readerWriterLock.EnterReadLock();
            try
            {
                return function();
            }
            finally
            {
                readerWriterLock.ExitReadLock();
            }
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>Calls <paramref name="raise"/> with the name of each public instance property of <paramref name="obj"/>.</summary>
        public static void RaisePropertyChangedForAllProperties(this object obj, Action<string> raise)
        {
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0))
            {
                raise(property.Name);
            }
        }
    }
}
