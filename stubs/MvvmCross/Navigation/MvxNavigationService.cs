// Stand-in for MvvmCross: headless navigation. It builds view models through IoC, runs their lifecycle,
// keeps the stack of open view models and tells the registered IMvxViewPresenter (if any).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>() where TViewModel : IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param);
        Task<TResult> Navigate<TResult>(Type viewModelType);
        Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    // Navigate: IoCConstruct, Prepare(), Prepare(param) (the overload is picked by the parameter's
    // runtime type), await Initialize() (a failure is written to the error output, as the screen still
    // opens), push on Stack, presenter Show, ViewCreated/ViewAppearing/ViewAppeared; Task<bool> forms then
    // complete. Result forms complete when the view model is closed: with the value given to
    // Close(vm, result), or default when it is closed any other way. Close: remove from Stack, presenter
    // Close, ViewDisappearing/ViewDisappeared, ViewDestroy. A view model closed while still initializing
    // is never shown. Only the view model navigated to or closed gets these hooks, not the one beneath it.
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly object gate = new object();
        private readonly List<IMvxViewModel> stack = new List<IMvxViewModel>();
        private readonly HashSet<IMvxViewModel> opening = new HashSet<IMvxViewModel>(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<IMvxViewModel, TaskCompletionSource<object>> results = new Dictionary<IMvxViewModel, TaskCompletionSource<object>>(ReferenceEqualityComparer.Instance);

        // The open view models, bottom first; the last one is on top.
        public IReadOnlyList<IMvxViewModel> Stack
        {
            get { lock (gate) return stack.ToArray(); }
        }

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Open(Build(typeof(TViewModel)), null);

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter> =>
            Navigate(typeof(TViewModel), param);

        public Task<TResult> Navigate<TViewModel, TResult>() where TViewModel : IMvxViewModelResult<TResult> =>
            Navigate<TResult>(typeof(TViewModel));

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult> =>
            Navigate<TParameter, TResult>(typeof(TViewModel), param);

        public Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param)
        {
            var viewModel = Build(viewModelType);
            return Open(viewModel, () => Prepare(viewModel, param, typeof(TParameter)));
        }

        public Task<TResult> Navigate<TResult>(Type viewModelType) => OpenForResult<TResult>(Build(viewModelType), null);

        public Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param)
        {
            var viewModel = Build(viewModelType);
            return OpenForResult<TResult>(viewModel, () => Prepare(viewModel, param, typeof(TParameter)));
        }

        public Task<bool> Close(IMvxViewModel viewModel) => Task.FromResult(CloseCore(viewModel, null));

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            // Set first, so that a ViewDestroy which cancels a pending source finds it completed.
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return Task.FromResult(CloseCore(viewModel, result));
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint) =>
            hint is MvxClosePresentationHint close ? Close(close.ViewModelToClose) : Task.FromResult(false);

        private static IMvxViewModel Build(Type viewModelType) =>
            Mvx.IoCProvider.IoCConstruct(viewModelType) as IMvxViewModel ?? throw new ArgumentException($"{viewModelType.FullName} is not an IMvxViewModel.", nameof(viewModelType));

        private static IMvxViewPresenter Presenter => Mvx.IoCProvider.TryResolve(out IMvxViewPresenter presenter) ? presenter : null;

        // Calls Prepare(param) through the most specific IMvxViewModel<T> that the parameter fits.
        private static void Prepare(IMvxViewModel viewModel, object param, Type parameterType)
        {
            Type best = null;
            foreach (var candidate in viewModel.GetType().GetInterfaces())
            {
                if (!candidate.IsGenericType || candidate.GetGenericTypeDefinition() != typeof(IMvxViewModel<>)) continue;
                var accepted = candidate.GetGenericArguments()[0];
                if (param != null ? !accepted.IsInstanceOfType(param) : !accepted.IsAssignableFrom(parameterType)) continue;
                if (best == null || best.GetGenericArguments()[0].IsAssignableFrom(accepted)) best = candidate;
            }
            if (best == null) throw new InvalidOperationException($"{viewModel.GetType().FullName} takes no parameter of type {param?.GetType() ?? parameterType}.");
            best.GetMethod(nameof(IMvxViewModel<object>.Prepare)).Invoke(viewModel, BindingFlags.DoNotWrapExceptions, null, new[] { param }, null);
        }

        // Returns whether the view model was shown (false when it was closed while initializing).
        private async Task<bool> Open(IMvxViewModel viewModel, Action prepare)
        {
            lock (gate) opening.Add(viewModel);
            try
            {
                viewModel.Prepare();
                prepare?.Invoke();
            }
            catch
            {
                lock (gate) opening.Remove(viewModel);
                throw;
            }
            try
            {
                await viewModel.Initialize();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"MvxNavigationService: {viewModel.GetType().Name}.Initialize failed: {e}");
            }
            lock (gate)
            {
                if (!opening.Remove(viewModel)) return false;
                stack.Add(viewModel);
            }
            Presenter?.Show(viewModel);
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
            return true;
        }

        private async Task<TResult> OpenForResult<TResult>(IMvxViewModel viewModel, Action prepare)
        {
            var closed = new TaskCompletionSource<object>();
            lock (gate) results[viewModel] = closed;
            if (viewModel is IMvxViewModelResult<TResult> resultViewModel) resultViewModel.CloseCompletionSource = new TaskCompletionSource<object>();
            try
            {
                await Open(viewModel, prepare);
            }
            catch
            {
                lock (gate) results.Remove(viewModel);
                throw;
            }
            return await closed.Task is TResult result ? result : default;
        }

        private bool CloseCore(IMvxViewModel viewModel, object result)
        {
            bool shown;
            TaskCompletionSource<object> closed;
            lock (gate)
            {
                var index = stack.FindLastIndex(v => ReferenceEquals(v, viewModel));
                shown = index >= 0;
                if (shown) stack.RemoveAt(index);
                if (!opening.Remove(viewModel) && !shown) return false;
                results.Remove(viewModel, out closed);
            }
            if (shown)
            {
                Presenter?.Close(viewModel);
                viewModel.ViewDisappearing();
                viewModel.ViewDisappeared();
            }
            viewModel.ViewDestroy(true);
            closed?.TrySetResult(result);
            return true;
        }
    }
}
