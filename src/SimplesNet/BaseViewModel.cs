using System;

namespace SimplesNet
{
    /// <summary>
    /// Base of the view models: notifies the view and is disposed with its window.
    /// </summary>
    public abstract class BaseViewModel : Notify, IDisposable
    {
        /// <param name="owner">The view model that owns this one; the dialogs have none and pass null.</param>
        protected BaseViewModel(object owner)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
