// Stand-in for Ikotools.Shared.Mvvm: the model-container interface of item view models and the
// ToViewModels extension that wraps each model of a list in a new view model.
using System.Collections.Generic;

namespace Ikotools.Shared.Mvvm.Interfaces
{
    public interface IModelContainer<T>
    {
        T Model { get; set; }
    }
}

namespace Ikotools.Shared.Mvvm.Extensions
{
    using Ikotools.Shared.Mvvm.Interfaces;

    public static class ModelContainerExtensions
    {
        /// <summary>One new view model a model, in order, nulls included (the view model then has a null Model).</summary>
        public static List<TViewModel> ToViewModels<TModel, TViewModel>(this IEnumerable<TModel> models)
            where TViewModel : IModelContainer<TModel>, new()
        {
            var viewModels = new List<TViewModel>();
            foreach (var model in models)
                viewModels.Add(new TViewModel { Model = model });
            return viewModels;
        }
    }
}
