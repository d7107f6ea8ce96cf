// Replacement for Zenject, which no registry serves here: a small working dependency-injection container,
// written from how the game's code calls it, with installers and SceneContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }

        public bool Optional { get; protected set; }
    }

    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface IInstaller
    {
        void InstallBindings();
    }

    public abstract class InstallerBase : IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container => _container;

        public abstract void InstallBindings();
    }

    public abstract class Installer<TDerived> : InstallerBase
    {
    }

    public abstract class Installer<TParam1, TDerived> : InstallerBase
    {
    }

    public class MonoInstaller : MonoBehaviour, IInstaller
    {
        [Inject] private DiContainer _container;

        protected DiContainer Container => _container;

        public virtual void InstallBindings()
        {
        }
    }

    public class SceneContext : MonoBehaviour
    {
        public DiContainer Container { get; protected set; }

        public bool HasInstalled { get; private set; }

        public event Action PostInstall;

        protected void OnInstalled()
        {
            HasInstalled = true;
            PostInstall?.Invoke();
        }

        protected void Update()
        {
            if (HasInstalled)
            {
                Container.Tick();
            }
        }
    }

    /// <summary>
    /// One binding; every step of a binding chain returns it.
    /// </summary>
    public class ConcreteIdBinderNonGeneric
    {
        internal readonly Type[] contractTypes;
        internal object id;
        internal bool isNonLazy;
        private Type _concreteType;
        private Func<DiContainer, object> _factory;
        private bool _isSingle;
        private object _instance;

        internal ConcreteIdBinderNonGeneric(Type[] contractTypes, Type concreteType)
        {
            this.contractTypes = contractTypes;
            _concreteType = concreteType;
        }

        public ConcreteIdBinderNonGeneric WithId(object identifier)
        {
            id = identifier;
            return this;
        }

        public ConcreteIdBinderNonGeneric To<TConcrete>()
        {
            _concreteType = typeof(TConcrete);
            return this;
        }

        public ConcreteIdBinderNonGeneric FromNew()
        {
            _factory = null;
            return this;
        }

        public ConcreteIdBinderNonGeneric FromInstance(object instance)
        {
            _factory = _ => instance;
            return this;
        }

        public ConcreteIdBinderNonGeneric FromScriptableObject(ScriptableObject asset) => FromInstance(asset);

        public ConcreteIdBinderNonGeneric FromResolveGetter<TObj, TResult>(Func<TObj, TResult> getter)
        {
            _factory = container => getter((TObj)container.Resolve(typeof(TObj), null, false));
            return this;
        }

        public ConcreteIdBinderNonGeneric AsSingle()
        {
            _isSingle = true;
            return this;
        }

        public ConcreteIdBinderNonGeneric NonLazy()
        {
            isNonLazy = true;
            return this;
        }

        internal object GetInstance(DiContainer container)
        {
            if (_instance != null)
            {
                return _instance;
            }
            var instance = _factory != null ? _factory(container) : container.Instantiate(_concreteType);
            _instance = _isSingle ? instance : null;
            return instance;
        }
    }

    public class DiContainer : IDisposable
    {
        private readonly DiContainer _parent;
        private readonly List<ConcreteIdBinderNonGeneric> _bindings = new List<ConcreteIdBinderNonGeneric>();
        private readonly List<object> _injectQueue = new List<object>();
        private List<ITickable> _tickables = new List<ITickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public DiContainer(DiContainer parent = null)
        {
            _parent = parent;
            Bind<DiContainer>().FromInstance(this);
        }

        public ConcreteIdBinderNonGeneric Bind<TContract>() => Bind(typeof(TContract));

        public ConcreteIdBinderNonGeneric Bind(params Type[] contractTypes) => AddBinding(contractTypes, contractTypes[0]);

        public ConcreteIdBinderNonGeneric BindInterfacesTo<TConcrete>() => AddBinding(typeof(TConcrete).GetInterfaces(), typeof(TConcrete));

        public ConcreteIdBinderNonGeneric BindInterfacesAndSelfTo<TConcrete>() => AddBinding(typeof(TConcrete).GetInterfaces().Append(typeof(TConcrete)).ToArray(), typeof(TConcrete));

        public TContract Resolve<TContract>() => (TContract)Resolve(typeof(TContract), null, false);

        public TContract TryResolve<TContract>() where TContract : class => (TContract)Resolve(typeof(TContract), null, true);

        /// <summary>
        /// The one binding of the type and id here, else in a parent; a List of T gathers every binding of T.
        /// </summary>
        public object Resolve(Type contractType, object id, bool optional)
        {
            if (contractType.IsGenericType && contractType.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(contractType);
                foreach (var instance in ResolveAll(contractType.GetGenericArguments()[0], id, true))
                {
                    list.Add(instance);
                }
                return list;
            }
            for (var container = this; container != null; container = container._parent)
            {
                var matches = container.Matches(contractType, id).ToList();
                if (matches.Count > 1)
                {
                    throw new InvalidOperationException($"Found multiple matches for {contractType} with id '{id}'");
                }
                if (matches.Count == 1)
                {
                    return matches[0].GetInstance(container);
                }
            }
            return optional ? null : throw new InvalidOperationException($"Unable to resolve {contractType}" + (id != null ? $" with id '{id}'" : ""));
        }

        public void Inject(object injectable)
        {
            for (var type = injectable.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attribute = field.GetCustomAttribute<InjectAttribute>();
                    var value = attribute != null ? Resolve(field.FieldType, attribute.Id, attribute.Optional) : null;
                    // A missing optional value leaves the field's own default in place.
                    if (value != null)
                    {
                        field.SetValue(injectable, value);
                    }
                }
            }
        }

        public void QueueForInject(object injectable) => _injectQueue.Add(injectable);

        /// <summary>
        /// Injects the queued objects, creates the NonLazy bindings, initializes every IInitializable bound
        /// here, and takes up the ITickable and IDisposable ones.
        /// </summary>
        public void ResolveRoots()
        {
            _injectQueue.ForEach(Inject);
            _injectQueue.Clear();
            foreach (var binding in _bindings.Where(binding => binding.isNonLazy).ToList())
            {
                binding.GetInstance(this);
            }
            foreach (var initializable in ResolveAll(typeof(IInitializable), null, false).Cast<IInitializable>())
            {
                initializable.Initialize();
            }
            _tickables = ResolveAll(typeof(ITickable), null, false).Cast<ITickable>().ToList();
            _disposables = ResolveAll(typeof(IDisposable), null, false).Cast<IDisposable>().ToList();
        }

        public void Tick() => _tickables.ForEach(tickable => tickable.Tick());

        public void Dispose()
        {
            _disposables.AsEnumerable().Reverse().ToList().ForEach(disposable => disposable.Dispose());
            _disposables.Clear();
        }

        internal object Instantiate(Type concreteType)
        {
            var constructor = concreteType.GetConstructors().OrderByDescending(candidate => candidate.GetParameters().Length).FirstOrDefault();
            var instance = constructor == null ? Activator.CreateInstance(concreteType)
                : constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, constructor.GetParameters().Select(ResolveParameter).ToArray(), null);
            Inject(instance);
            return instance;
        }

        private object ResolveParameter(ParameterInfo parameter)
        {
            var attribute = parameter.GetCustomAttribute<InjectAttribute>();
            return Resolve(parameter.ParameterType, attribute?.Id, parameter.HasDefaultValue || attribute?.Optional == true) ?? (parameter.HasDefaultValue ? parameter.DefaultValue : null);
        }

        private ConcreteIdBinderNonGeneric AddBinding(Type[] contractTypes, Type concreteType)
        {
            var binding = new ConcreteIdBinderNonGeneric(contractTypes, concreteType);
            _bindings.Add(binding);
            return binding;
        }

        private IEnumerable<ConcreteIdBinderNonGeneric> Matches(Type contractType, object id) => _bindings.Where(binding => binding.contractTypes.Contains(contractType) && Equals(binding.id, id));

        private List<object> ResolveAll(Type contractType, object id, bool includeParents)
        {
            var instances = Matches(contractType, id).Select(binding => binding.GetInstance(this)).ToList();
            if (includeParents && _parent != null)
            {
                instances.AddRange(_parent.ResolveAll(contractType, id, true));
            }
            return instances;
        }
    }
}
