using System;
using System.Runtime.CompilerServices;
using MvvmHelpers;

namespace Valrotra.XamSupport.ViewModel
{
    /// <summary>
    /// Base of the view models shown through the navigator.
    /// </summary>
    public abstract class BaseNavigationViewModel : BaseViewModel
    {
        /// <summary>
        /// Sets the property and runs callback when the value changed, for example
        /// SetProperty(ref _Pais, value, async () => await CargarEstados()).
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action callback, [CallerMemberName] string propertyName = "")
        {
            return SetProperty(ref backingStore, value, propertyName, callback);
        }
    }
}
