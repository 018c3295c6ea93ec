/*
 * Base view model that holds a typed model; every assignment to Model, even of the same value,
 * calls the OnModelSet hook and raises no property change.
 */
using Ikotools.Shared.Mvvm.Interfaces;
using MvvmCross.Navigation;

namespace TALNENOR.ViewModels.ViewModels.Base
{
    public abstract class BaseEntityViewModel<T> 
        : BaseViewModel
        , IModelContainer<T>
    {
        private T model;

        public T Model
        {
            get => model;
            set
            {
                model = value;
                OnModelSet();
            }
        }

        protected BaseEntityViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        { }

        protected BaseEntityViewModel()
        { }

        protected virtual void OnModelSet()
        { }
    }
}
