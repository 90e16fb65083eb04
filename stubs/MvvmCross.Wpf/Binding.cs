// Stand-in for MvvmCross.Binding (fluent binding sets) as the WPF program uses them:
// view.CreateBindingSet<TView, TViewModel>().Bind(target).For(t => t.Property).To(vm => vm.Path).OneWay()/TwoWay(), Apply().
// A binding copies the value at the path on the view's DataContext into the target property, again whenever a
// property on that path changes or the DataContext is replaced; TwoWay also writes target changes back when the
// target reports them (INotifyPropertyChanged or a dependency property).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using Expression = System.Linq.Expressions.Expression;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwningTarget, TSource> CreateBindingSet<TOwningTarget, TSource>(this FrameworkElement owner)
            where TOwningTarget : class
        {
            return new MvxFluentBindingDescriptionSet<TOwningTarget, TSource>(owner);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class
    {
        private readonly FrameworkElement owner;
        private readonly List<IMvxBinding> bindings = new List<IMvxBinding>();

        public MvxFluentBindingDescriptionSet(FrameworkElement owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> Bind<TTarget>(TTarget target)
            where TTarget : class
        {
            var description = new MvxFluentBindingDescription<TTarget, TOwningTarget, TSource>(this, target);
            bindings.Add(description);
            return description;
        }

        public void Apply()
        {
            foreach (var binding in bindings)
                binding.Start(owner);
            bindings.Clear();
        }
    }

    internal interface IMvxBinding
    {
        void Start(FrameworkElement owner);
    }

    public class MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> : IMvxBinding
        where TTarget : class
        where TOwningTarget : class
    {
        private readonly MvxFluentBindingDescriptionSet<TOwningTarget, TSource> set;
        private readonly TTarget target;
        private PropertyInfo targetProperty;
        private string[] sourcePath = new string[0];
        private bool twoWay;
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        private object dataContext;
        private bool updating;

        public MvxFluentBindingDescription(MvxFluentBindingDescriptionSet<TOwningTarget, TSource> set, TTarget target)
        {
            this.set = set;
            this.target = target;
        }

        public MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> For<TTargetValue>(Expression<Func<TTarget, TTargetValue>> targetProperty)
        {
            this.targetProperty = (PropertyInfo)((MemberExpression)Strip(targetProperty.Body)).Member;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> To<TSourceValue>(Expression<Func<TSource, TSourceValue>> sourcePath)
        {
            var path = new List<string>();
            for (var node = Strip(sourcePath.Body) as MemberExpression; node != null; node = Strip(node.Expression) as MemberExpression)
                path.Insert(0, node.Member.Name);
            this.sourcePath = path.ToArray();
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> OneWay()
        {
            twoWay = false;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TOwningTarget, TSource> TwoWay()
        {
            twoWay = true;
            return this;
        }

        public MvxFluentBindingDescription<TTarget2, TOwningTarget, TSource> Bind<TTarget2>(TTarget2 target)
            where TTarget2 : class
        {
            return set.Bind(target);
        }

        public void Apply()
        {
            set.Apply();
        }

        void IMvxBinding.Start(FrameworkElement owner)
        {
            owner.DataContextChanged += (sender, e) => Attach(e.NewValue);
            if (twoWay)
                WatchTarget();
            Attach(owner.DataContext);
        }

        private void Attach(object newDataContext)
        {
            dataContext = newDataContext;
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            foreach (var item in watched)
                item.PropertyChanged -= Source_PropertyChanged;
            watched.Clear();

            var value = dataContext;
            foreach (var name in sourcePath)
            {
                if (value == null)
                    return;
                if (value is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += Source_PropertyChanged;
                    watched.Add(notifying);
                }

                value = value.GetType().GetProperty(name)?.GetValue(value);
            }

            if (dataContext == null)
                return;
            if (value != null && !targetProperty.PropertyType.IsInstanceOfType(value))
            {
                if (value is not IConvertible)
                    return;
                value = Convert.ChangeType(value, targetProperty.PropertyType, CultureInfo.InvariantCulture);
            }

            updating = true;
            try
            {
                targetProperty.SetValue(target, value);
            }
            finally
            {
                updating = false;
            }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf(sourcePath, e.PropertyName) >= 0)
                UpdateTarget();
        }

        private void WatchTarget()
        {
            if (target is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == targetProperty.Name)
                        UpdateSource();
                };
            }
            else if (target is DependencyObject)
            {
                var descriptor = DependencyPropertyDescriptor.FromName(targetProperty.Name, targetProperty.DeclaringType, target.GetType());
                descriptor?.AddValueChanged(target, (sender, e) => UpdateSource());
            }
        }

        private void UpdateSource()
        {
            if (updating || dataContext == null || sourcePath.Length == 0)
                return;

            var owner = dataContext;
            for (var i = 0; i < sourcePath.Length - 1 && owner != null; i++)
                owner = owner.GetType().GetProperty(sourcePath[i])?.GetValue(owner);

            var property = owner?.GetType().GetProperty(sourcePath[sourcePath.Length - 1]);
            if (property != null && property.CanWrite)
                property.SetValue(owner, targetProperty.GetValue(target));
        }

        private static Expression Strip(Expression expression)
        {
            while (expression is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                expression = unary.Operand;
            return expression;
        }
    }
}
