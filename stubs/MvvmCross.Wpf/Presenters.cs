// Stand-in for MvvmCross.Platforms.Wpf (presenters): the presentation attributes, the view loader that finds a view by
// its view model's name (FooViewModel -> FooView) and gives it the view model as DataContext, and MvxWpfViewPresenter,
// which shows a view in a window or as the content of a content control, as its presentation attribute says.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Attributes
{
    public interface IMvxPresentationAttribute
    {
        Type ViewModelType { get; set; }
        Type ViewType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxBasePresentationAttribute : Attribute, IMvxPresentationAttribute
    {
        public Type ViewModelType { get; set; }
        public Type ViewType { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    public class MvxPresentationAttributeAction
    {
        public Func<Type, IMvxPresentationAttribute, MvxViewModelRequest, Task<bool>> ShowAction { get; set; }
        public Func<IMvxViewModel, IMvxPresentationAttribute, Task<bool>> CloseAction { get; set; }
    }

    public static class MvxPresentationAttributeActionExtensions
    {
        public static void Register<TMvxPresentationAttribute>(this IDictionary<Type, MvxPresentationAttributeAction> dictionary,
            Func<Type, TMvxPresentationAttribute, MvxViewModelRequest, Task<bool>> showAction,
            Func<IMvxViewModel, TMvxPresentationAttribute, Task<bool>> closeAction)
            where TMvxPresentationAttribute : class, IMvxPresentationAttribute
        {
            dictionary[typeof(TMvxPresentationAttribute)] = new MvxPresentationAttributeAction
            {
                ShowAction = (viewType, attribute, request) => showAction(viewType, (TMvxPresentationAttribute)attribute, request),
                CloseAction = (viewModel, attribute) => closeAction(viewModel, (TMvxPresentationAttribute)attribute)
            };
        }
    }
}

namespace MvvmCross.Platforms.Wpf.Presenters.Attributes
{
    public class MvxWindowPresentationAttribute : MvxBasePresentationAttribute
    {
        public string Identifier { get; set; }
        public bool Modal { get; set; }
    }

    public class MvxContentPresentationAttribute : MvxBasePresentationAttribute
    {
        public string WindowIdentifier { get; set; }
    }
}

namespace MvvmCross.Platforms.Wpf.Presenters
{
    public interface IMvxWpfViewLoader
    {
        Type GetViewType(Type viewModelType);
        FrameworkElement CreateView(MvxViewModelRequest request);
    }

    public class MvxWpfViewLoader : IMvxWpfViewLoader
    {
        private readonly Dictionary<string, Type> viewTypes;

        public MvxWpfViewLoader(IEnumerable<Assembly> viewAssemblies)
        {
            viewTypes = viewAssemblies
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsAbstract && typeof(FrameworkElement).IsAssignableFrom(t) && typeof(IMvxWpfView).IsAssignableFrom(t))
                .GroupBy(t => t.Name)
                .ToDictionary(g => g.Key, g => g.First());
        }

        public Type GetViewType(Type viewModelType)
        {
            var name = viewModelType.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
                name = name.Substring(0, name.Length - "Model".Length);

            if (!viewTypes.TryGetValue(name, out var viewType))
                throw new MvxException($"No view found for {viewModelType.Name}");
            return viewType;
        }

        public FrameworkElement CreateView(MvxViewModelRequest request)
        {
            var view = (FrameworkElement)Activator.CreateInstance(GetViewType(request.ViewModelType));
            var viewModel = Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            ((IMvxWpfView)view).ViewModel = viewModel;
            return view;
        }
    }

    public interface IMvxWpfViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxWpfViewPresenter : IMvxWpfViewPresenter
    {
        private Dictionary<Type, MvxPresentationAttributeAction> attributeTypesToActions;
        private IMvxWpfViewLoader wpfViewLoader;

        public MvxWpfViewPresenter(ContentControl contentControl)
        {
            if (contentControl != null)
                FrameworkElementsDictionary.Add(contentControl, new Stack<FrameworkElement>());
        }

        /// <summary>The windows and content controls shown, each with the stack of views shown in it.</summary>
        protected Dictionary<ContentControl, Stack<FrameworkElement>> FrameworkElementsDictionary { get; } =
            new Dictionary<ContentControl, Stack<FrameworkElement>>();

        protected IMvxWpfViewLoader WpfViewLoader => wpfViewLoader ??= Mvx.IoCProvider.Resolve<IMvxWpfViewLoader>();

        protected Dictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary
        {
            get
            {
                if (attributeTypesToActions == null)
                {
                    attributeTypesToActions = new Dictionary<Type, MvxPresentationAttributeAction>();
                    RegisterAttributeTypes();
                }

                return attributeTypesToActions;
            }
        }

        public virtual void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary.Register<MvxWindowPresentationAttribute>(
                (_, attribute, request) => ShowWindow(WpfViewLoader.CreateView(request), attribute, request),
                (viewModel, _) => CloseWindow(viewModel));
            AttributeTypesToActionsDictionary.Register<MvxContentPresentationAttribute>(
                (_, attribute, request) => ShowContentView(WpfViewLoader.CreateView(request), attribute, request),
                (viewModel, _) => CloseContentView(viewModel));
        }

        public virtual MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType)
        {
            if (viewType.IsSubclassOf(typeof(Window)))
                return new MvxWindowPresentationAttribute { ViewModelType = viewModelType, ViewType = viewType };
            return new MvxContentPresentationAttribute { ViewModelType = viewModelType, ViewType = viewType };
        }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            return OnUiThread(() =>
            {
                var attribute = GetPresentationAttribute(request.ViewModelType);
                return GetAction(attribute).ShowAction(attribute.ViewType, attribute, request);
            });
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            return OnUiThread(() =>
            {
                var attribute = GetPresentationAttribute(viewModel.GetType());
                return GetAction(attribute).CloseAction(viewModel, attribute);
            });
        }

        protected virtual Task<bool> ShowWindow(FrameworkElement element, MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var window = element as Window;
            if (window == null)
            {
                window = new MvxWindow { Content = element, DataContext = element.DataContext };
            }

            if (window is IMvxWindow mvxWindow && mvxWindow.Identifier == null)
                mvxWindow.Identifier = attribute.Identifier ?? element.GetType().Name;

            var stack = new Stack<FrameworkElement>();
            stack.Push(element);
            FrameworkElementsDictionary[window] = stack;
            window.Closed += (sender, e) => FrameworkElementsDictionary.Remove(window);

            if (attribute.Modal)
                window.ShowDialog();
            else
                window.Show();
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowContentView(FrameworkElement element, MvxContentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var contentControl = FrameworkElementsDictionary.Keys
                .FirstOrDefault(w => (w as IMvxWindow)?.Identifier == attribute.WindowIdentifier && attribute.WindowIdentifier != null)
                ?? FrameworkElementsDictionary.Keys.Last();

            FrameworkElementsDictionary[contentControl].Push(element);
            contentControl.Content = element;
            return Task.FromResult(true);
        }

        protected virtual Task<bool> CloseWindow(IMvxViewModel toClose)
        {
            var window = FrameworkElementsDictionary.Keys.OfType<Window>()
                .FirstOrDefault(w => w.DataContext == toClose
                                     || (FrameworkElementsDictionary[w].Count > 0 && FrameworkElementsDictionary[w].Peek().DataContext == toClose));
            if (window == null)
                return Task.FromResult(false);

            FrameworkElementsDictionary.Remove(window);
            window.Close();
            return Task.FromResult(true);
        }

        protected virtual Task<bool> CloseContentView(IMvxViewModel toClose)
        {
            foreach (var item in FrameworkElementsDictionary)
            {
                var stack = item.Value;
                if (stack.Count == 0 || stack.Peek().DataContext != toClose)
                    continue;

                stack.Pop();
                item.Key.Content = stack.Count > 0 ? stack.Peek() : null;
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        private MvxBasePresentationAttribute GetPresentationAttribute(Type viewModelType)
        {
            var viewType = WpfViewLoader.GetViewType(viewModelType);
            var attribute = viewType.GetCustomAttributes(typeof(MvxBasePresentationAttribute), true)
                                .OfType<MvxBasePresentationAttribute>().FirstOrDefault()
                            ?? CreatePresentationAttribute(viewModelType, viewType);
            attribute.ViewModelType = viewModelType;
            attribute.ViewType = viewType;
            return attribute;
        }

        private MvxPresentationAttributeAction GetAction(MvxBasePresentationAttribute attribute)
        {
            for (var type = attribute.GetType(); type != null; type = type.BaseType)
            {
                if (AttributeTypesToActionsDictionary.TryGetValue(type, out var action))
                    return action;
            }

            throw new MvxException($"No presentation action registered for {attribute.GetType().Name}");
        }

        private static Task<bool> OnUiThread(Func<Task<bool>> action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return action();
            return dispatcher.InvokeAsync(action).Task.Unwrap();
        }
    }
}
