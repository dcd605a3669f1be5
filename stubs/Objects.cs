// Stand-in for the host environment: the object model and the object manager, an in-memory tree of
// objects per project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELTELOR.ElreVia.Core.Components;
using ComponentModelHost = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>
    /// An object of the project tree.
    /// </summary>
    public interface IObject
    {
        bool CheckName(string stName);
    }

    public interface IEmbeddedObject
    {
    }

    public interface IObjectFactory
    {
        string ObjectBaseName { get; }

        bool AcceptsParentObject(IObject parentObject);

        IObject Create();
    }

    public interface IMetaObjectStub
    {
        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        Type ObjectType { get; }

        object GetProperty(Guid guidProperty);
    }

    public interface IMetaObject
    {
        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        IObject Object { get; }

        bool IsToModify { get; }
    }

    public interface IGuidList : IEnumerable<Guid>
    {
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(int nProjectHandle, Guid objectGuid)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public interface IObjectManager13
    {
        event ObjectEventHandler ObjectLoaded;

        IGuidList GetAllObjects(int nProjectHandle);

        IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid);

        void SetObject(IMetaObject metaObject, bool bCommit, object editor);

        bool ExistsObject(int nProjectHandle, Guid objectGuid);

        string GetFullName(int nProjectHandle, Guid objectGuid);
    }

    /// <summary>
    /// Base of the plug-ins' objects. IObject is hybrid and dual: a call of an IObject member reaches
    /// the derived class's own public member of that name.
    /// </summary>
    public abstract class GenericObject2 : IObject
    {
        bool IObject.CheckName(string stName)
        {
            MethodInfo method = GetType().GetMethod("CheckName", new Type[] { typeof(string) });
            if (method == null)
            {
                throw new MissingMethodException(GetType().FullName, "CheckName");
            }
            return (bool)method.Invoke(this, new object[] { stName });
        }

        /// <summary>
        /// Generic objects have no order of their own.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            return 0;
        }
    }

    public enum DuplicationMethod
    {
        Shallow,
        ReferenceAlways
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public sealed class StorageVersionAttribute : Attribute
    {
        public StorageVersionAttribute(string stVersion)
        {
            Version = stVersion;
        }

        public string Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultSerializationAttribute : Attribute
    {
        public DefaultSerializationAttribute(string stName)
        {
            Name = stName;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultDuplicationAttribute : Attribute
    {
        public DefaultDuplicationAttribute(DuplicationMethod method)
        {
            Method = method;
        }

        public DuplicationMethod Method { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StorageDefaultValueAttribute : Attribute
    {
        public StorageDefaultValueAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StorageDefaultValueEmptyCollectionAttribute : Attribute
    {
    }

    /// <summary>
    /// The object manager: every project's objects in memory, each with its parent, name, object
    /// and properties.
    /// </summary>
    [TypeGuid("{0E2B93D8-4F61-4D3B-9B2C-6A51F0C8A310}")]
    public class ObjectManager : IObjectManager13
    {
        private readonly List<MetaObjectStub> _liStubs = new List<MetaObjectStub>();

        public event ObjectEventHandler ObjectLoaded;

        /// <summary>
        /// Adds an object under a parent (Guid.Empty: at the top of the project), named as the
        /// object's CheckName allows. Returns its guid, a new one when objectGuid is empty.
        /// </summary>
        public Guid AddObject(int nProjectHandle, Guid parentGuid, Guid objectGuid, IObject obj, string stName)
        {
            if (!obj.CheckName(stName))
            {
                throw new ArgumentException("Invalid object name: " + stName);
            }
            if (parentGuid != Guid.Empty && !ExistsObject(nProjectHandle, parentGuid))
            {
                throw new ArgumentException("Unknown parent object " + parentGuid);
            }
            MetaObjectStub stub = new MetaObjectStub(nProjectHandle, objectGuid == Guid.Empty ? Guid.NewGuid() : objectGuid, parentGuid, stName, obj);
            _liStubs.Add(stub);
            return stub.ObjectGuid;
        }

        /// <summary>
        /// The factories that offer an object under the parent, as the host's "Add Object" lists
        /// them.
        /// </summary>
        public IObjectFactory[] GetObjectFactories(int nProjectHandle, Guid parentGuid)
        {
            IObject parent = Find(nProjectHandle, parentGuid).Object;
            return ComponentModelHost.Singleton.CreateInstances<IObjectFactory>().Where(factory => factory.AcceptsParentObject(parent)).ToArray();
        }

        /// <summary>
        /// Adds the factory's new object under the parent, named with the factory's base name.
        /// </summary>
        public Guid AddObject(int nProjectHandle, Guid parentGuid, IObjectFactory factory)
        {
            return AddObject(nProjectHandle, parentGuid, Guid.Empty, factory.Create(), factory.ObjectBaseName);
        }

        public void SetProperty(int nProjectHandle, Guid objectGuid, Guid guidProperty, object property)
        {
            Find(nProjectHandle, objectGuid).Properties[guidProperty] = property;
        }

        /// <summary>
        /// Tells the listeners that each object of the project has been loaded, as on opening it.
        /// </summary>
        public void RaiseObjectsLoaded(int nProjectHandle)
        {
            foreach (Guid objectGuid in GetAllObjects(nProjectHandle))
            {
                if (ObjectLoaded != null)
                {
                    ObjectLoaded(this, new ObjectEventArgs(nProjectHandle, objectGuid));
                }
            }
        }

        public IGuidList GetAllObjects(int nProjectHandle)
        {
            GuidList list = new GuidList();
            list.AddRange(_liStubs.Where(stub => stub.ProjectHandle == nProjectHandle).Select(stub => stub.ObjectGuid));
            return list;
        }

        public IMetaObjectStub GetMetaObjectStub(int nProjectHandle, Guid objectGuid)
        {
            return Find(nProjectHandle, objectGuid);
        }

        public IMetaObject GetObjectToRead(int nProjectHandle, Guid objectGuid)
        {
            return new MetaObject(Find(nProjectHandle, objectGuid), false);
        }

        public IMetaObject GetObjectToModify(int nProjectHandle, Guid objectGuid)
        {
            return new MetaObject(Find(nProjectHandle, objectGuid), true);
        }

        public void SetObject(IMetaObject metaObject, bool bCommit, object editor)
        {
            MetaObject mo = (MetaObject)metaObject;
            if (!mo.IsToModify)
            {
                throw new InvalidOperationException("The object was not taken to modify.");
            }
            mo.Stub.Object = mo.Object;
        }

        public bool ExistsObject(int nProjectHandle, Guid objectGuid)
        {
            return _liStubs.Any(stub => stub.ProjectHandle == nProjectHandle && stub.ObjectGuid == objectGuid);
        }

        /// <summary>
        /// The names from the top of the project down to the object, joined by dots.
        /// </summary>
        public string GetFullName(int nProjectHandle, Guid objectGuid)
        {
            MetaObjectStub stub = Find(nProjectHandle, objectGuid);
            if (stub.ParentObjectGuid == Guid.Empty)
            {
                return stub.Name;
            }
            return GetFullName(nProjectHandle, stub.ParentObjectGuid) + "." + stub.Name;
        }

        private MetaObjectStub Find(int nProjectHandle, Guid objectGuid)
        {
            MetaObjectStub found = _liStubs.FirstOrDefault(stub => stub.ProjectHandle == nProjectHandle && stub.ObjectGuid == objectGuid);
            if (found == null)
            {
                throw new ArgumentException("Unknown object " + objectGuid);
            }
            return found;
        }

        private class GuidList : List<Guid>, IGuidList
        {
        }

        private class MetaObjectStub : IMetaObjectStub
        {
            public readonly Dictionary<Guid, object> Properties = new Dictionary<Guid, object>();

            public MetaObjectStub(int nProjectHandle, Guid objectGuid, Guid parentGuid, string stName, IObject obj)
            {
                ProjectHandle = nProjectHandle;
                ObjectGuid = objectGuid;
                ParentObjectGuid = parentGuid;
                Name = stName;
                Object = obj;
            }

            public int ProjectHandle { get; private set; }

            public Guid ObjectGuid { get; private set; }

            public Guid ParentObjectGuid { get; private set; }

            public string Name { get; private set; }

            public IObject Object { get; set; }

            public Type ObjectType
            {
                get { return Object.GetType(); }
            }

            public object GetProperty(Guid guidProperty)
            {
                object property;
                Properties.TryGetValue(guidProperty, out property);
                return property;
            }
        }

        private class MetaObject : IMetaObject
        {
            public MetaObject(MetaObjectStub stub, bool bToModify)
            {
                Stub = stub;
                Object = stub.Object;
                IsToModify = bToModify;
            }

            public MetaObjectStub Stub { get; private set; }

            public Guid ObjectGuid
            {
                get { return Stub.ObjectGuid; }
            }

            public Guid ParentObjectGuid
            {
                get { return Stub.ParentObjectGuid; }
            }

            public string Name
            {
                get { return Stub.Name; }
            }

            public IObject Object { get; private set; }

            public bool IsToModify { get; private set; }
        }
    }
}
