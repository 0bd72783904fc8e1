// Small working replacement for StrangeIoC (strange), which no registry serves: a context whose
// injection binder makes singletons and fills [Inject] properties, the ContextView that holds a
// context, and View, which is injected by its context in Awake.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using strange.extensions.context.impl;
using strange.extensions.injector.impl;

[AttributeUsage(AttributeTargets.Property)]
public class InjectAttribute : Attribute
{
    public InjectAttribute() { }

    public InjectAttribute(object name) => this.name = name;

    public object name { get; }
}

namespace strange.extensions.command.api { }

namespace strange.extensions.dispatcher.api { }

namespace strange.extensions.context.api
{
    public enum ContextKeys { CONTEXT_VIEW }
}

namespace strange.extensions.injector.impl
{
    public class InjectionBinding
    {
        internal readonly Type type;
        internal object name, value;
        internal bool singleton;

        internal InjectionBinding(Type type) => this.type = type;

        public InjectionBinding ToSingleton()
        {
            singleton = true;
            return this;
        }

        public InjectionBinding ToValue(object value)
        {
            this.value = value;
            return this;
        }

        public InjectionBinding ToName(object name)
        {
            this.name = name;
            return this;
        }
    }

    public class InjectionBinder
    {
        readonly List<InjectionBinding> bindings = new List<InjectionBinding>();

        public InjectionBinding Bind<T>()
        {
            var binding = new InjectionBinding(typeof(T));
            bindings.Add(binding);
            return binding;
        }

        public T GetInstance<T>() => (T)GetInstance(typeof(T), null);

        object GetInstance(Type type, object name)
        {
            // A missing binding throws InvalidOperationException in this stub, whereas StrangeIoC
            // throws its own InjectionException.
            var binding = bindings.FirstOrDefault(b => b.type == type && Equals(b.name, name))
                ?? throw new InvalidOperationException("No binding for " + type.Name + (name == null ? "" : " named " + name));
            if (binding.value != null)
                return binding.value;
            var instance = Activator.CreateInstance(type);
            if (binding.singleton)
                binding.value = instance;
            Inject(instance);
            return instance;
        }

        public void Inject(object target)
        {
            foreach (var property in target.GetType().GetProperties())
            {
                if (property.GetCustomAttribute<InjectAttribute>() is InjectAttribute inject)
                    property.SetValue(target, GetInstance(property.PropertyType, inject.name));
            }
        }
    }
}

namespace strange.extensions.context.impl
{
    public class Context
    {
        public static Context firstContext;

        public Context()
        {
            if (firstContext == null)
                firstContext = this;
        }

        public InjectionBinder injectionBinder { get; } = new InjectionBinder();
    }

    public class ContextView : MonoBehaviour
    {
        public Context context { get; set; }
    }
}

namespace strange.extensions.mediation.impl
{
    public class View : MonoBehaviour
    {
        protected ContextView contextView { get; set; }

        // Injected by the context of the nearest ContextView above, else by the first context made.
        protected virtual void Awake()
        {
            for (var t = transform; t != null && contextView == null; t = t.parent)
                contextView = t.GetComponent<ContextView>();
            (contextView != null ? contextView.context : Context.firstContext)?.injectionBinder.Inject(this);
        }

        protected virtual void Start() { }

        protected virtual void OnDestroy() { }
    }
}
