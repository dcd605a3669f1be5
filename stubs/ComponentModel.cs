// Stand-in for the host environment: the component model. It finds the host's and the plug-ins'
// classes by their [TypeGuid], creates them and fills the services that a class asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Core.Components
{
    /// <summary>
    /// The identity of a class for the component model; only classes that carry it are found.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string stGuid)
        {
            Guid = new Guid(stGuid);
        }

        public Guid Guid { get; private set; }
    }

    /// <summary>
    /// Marks a class as the system instance of the named system interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string stInterfaceName)
        {
            InterfaceName = stInterfaceName;
        }

        public string InterfaceName { get; private set; }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }
}

namespace PELTELOR.ElreVia.Core.ComponentModel
{
    public interface IDependencyInjectable
    {
        void InjectionComplete();
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectSingleInstanceAttribute : Attribute
    {
        public bool Shared { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectActiveProfileAttribute : Attribute
    {
    }

    public interface ISharedSingleInstanceProvider<T>
    {
        T Value { get; }
    }

    public interface ISingleInstanceProvider<T>
    {
        T Create();
    }

    public interface IProfileInformation
    {
        string ProfileName { get; }
    }

    public class ComponentModel
    {
        public static readonly ComponentModel Singleton = new ComponentModel();

        private readonly Dictionary<Type, object> _dictSharedInstances = new Dictionary<Type, object>();
        private List<Type> _liTypes;

        /// <summary>
        /// The profile that the host runs with.
        /// </summary>
        public IProfileInformation ActiveProfile { get; } = new Profile("ElreVia V3.5.14");

        /// <summary>
        /// Non-abstract classes with a [TypeGuid], from the stand-in and from every assembly in the
        /// program's folder that builds on the stand-in (the plug-ins).
        /// </summary>
        private IEnumerable<Type> Types
        {
            get
            {
                if (_liTypes == null)
                {
                    Assembly host = typeof(ComponentModel).Assembly;
                    List<Assembly> liAssemblies = new List<Assembly> { host };
                    foreach (string stFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    {
                        try
                        {
                            Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(stFile));
                            if (assembly != host && assembly.GetReferencedAssemblies().Any(name => name.Name == host.GetName().Name))
                            {
                                liAssemblies.Add(assembly);
                            }
                        }
                        catch (Exception)
                        {
                            // Not a loadable .NET assembly: no plug-in.
                        }
                    }
                    _liTypes = liAssemblies.SelectMany(assembly => assembly.GetTypes())
                        .Where(type => type.IsClass && !type.IsAbstract && type.GetCustomAttribute<TypeGuidAttribute>() != null)
                        .ToList();
                }
                return _liTypes;
            }
        }

        private Type[] FindTypes(Type typeAsked)
        {
            return Types.Where(type => typeAsked.IsAssignableFrom(type)).ToArray();
        }

        private Type FindType(Type typeAsked)
        {
            Type type = FindTypes(typeAsked).FirstOrDefault();
            if (type == null)
            {
                throw new InvalidOperationException("No class implements " + typeAsked.FullName);
            }
            return type;
        }

        /// <summary>
        /// The one shared instance of the class that implements T.
        /// </summary>
        public T GetSharedInstance<T>()
        {
            Type type = FindType(typeof(T));
            object instance;
            if (!_dictSharedInstances.TryGetValue(type, out instance))
            {
                instance = Activator.CreateInstance(type, true);
                _dictSharedInstances.Add(type, instance);
            }
            return (T)instance;
        }

        /// <summary>
        /// A new instance of the class that implements T.
        /// </summary>
        public T CreateInstance<T>()
        {
            return (T)Activator.CreateInstance(FindType(typeof(T)), true);
        }

        /// <summary>
        /// A new instance of every class that implements T, as the host asks all factories or
        /// callbacks of a kind.
        /// </summary>
        public T[] CreateInstances<T>()
        {
            return FindTypes(typeof(T)).Select(type => (T)Activator.CreateInstance(type, true)).ToArray();
        }

        public void InjectDependencies(object obj, Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                InjectSingleInstanceAttribute inject = property.GetCustomAttribute<InjectSingleInstanceAttribute>();
                if (inject != null)
                {
                    Type typeProvider = inject.Shared ? typeof(SharedProvider<>) : typeof(Provider<>);
                    typeProvider = typeProvider.MakeGenericType(property.PropertyType.GetGenericArguments()[0]);
                    property.SetValue(obj, Activator.CreateInstance(typeProvider, this));
                }
                else if (property.GetCustomAttribute<InjectActiveProfileAttribute>() != null)
                {
                    property.SetValue(obj, ActiveProfile);
                }
            }
            IDependencyInjectable injectable = obj as IDependencyInjectable;
            if (injectable != null)
            {
                injectable.InjectionComplete();
            }
        }

        /// <summary>
        /// Creates every system instance, found by its [SystemInterface], and initializes those
        /// that ask for it once all exist.
        /// </summary>
        public object[] StartSystemInstances()
        {
            object[] aInstances = Types.Where(type => type.GetCustomAttribute<SystemInterfaceAttribute>() != null)
                .Select(type => Activator.CreateInstance(type, true)).ToArray();
            foreach (ISystemInstanceRequiresInitialization instance in aInstances.OfType<ISystemInstanceRequiresInitialization>())
            {
                instance.OnAllSystemInstancesAvailable();
            }
            return aInstances;
        }

        private class Profile : IProfileInformation
        {
            public Profile(string stProfileName)
            {
                ProfileName = stProfileName;
            }

            public string ProfileName { get; private set; }
        }

        private class SharedProvider<T> : ISharedSingleInstanceProvider<T>
        {
            private readonly ComponentModel _model;

            public SharedProvider(ComponentModel model)
            {
                _model = model;
            }

            public T Value
            {
                get { return _model.GetSharedInstance<T>(); }
            }
        }

        private class Provider<T> : ISingleInstanceProvider<T>
        {
            private readonly ComponentModel _model;

            public Provider(ComponentModel model)
            {
                _model = model;
            }

            public T Create()
            {
                return _model.CreateInstance<T>();
            }
        }
    }
}
