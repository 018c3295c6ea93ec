/*
 * Disposable struct that runs the given callback on Dispose, so a using block can end a busy
 * state; a null callback does nothing.
 */
using System;
using TALNENOR.ViewModels.Helpers;

namespace TALNENOR.ViewModels.ViewModels.Base
{
    public struct BusyContext : IDisposable
    {
        public BusyContext(Action onFinished)
        {
            OnFinished = onFinished;
        }

        public Action OnFinished;

        public void Dispose()
        {
            OnFinished?.Invoke();
        }
    }
}
