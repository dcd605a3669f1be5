/*
 * Gives the extension static access to platform services, object factories and the active profile
 * through one lazily built DependencyBag. The first read of any member forces s_bag to build the
 * bag, and the bag's constructor has the component model singleton fill its attributed provider
 * properties; every later read reuses that same bag. Properties return the instance held by a
 * shared provider through its Value, while the Create methods call a non-shared provider's Create
 * on every call. ProfileName is the one member that reads injected data directly rather than
 * through a provider.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data
{
  /// <summary>
  /// Every member goes through s_bag.Value, so the first access anywhere pays for the whole
  /// injection pass, and every member after that shares its result.
  /// </summary>
  internal static class APEnvironment
  {
    public static string ProfileName
    {
      get
      {
        // ProfileInformation is injected as a plain object by InjectActiveProfile, so unlike the
        // other members there is no provider and no Value step here.
        return s_bag.Value.ProfileInformation.ProfileName;
      }
    }

    /// <summary>
    /// This getter and the others like it return the provider's Value, so callers get the shared
    /// instance rather than a new one.
    /// </summary>
    public static IEngine Engine
    {
      get
      {
        return s_bag.Value.EngineProvider.Value;
      }
    }

    public static IObjectManager13 ObjectMgr
    {
      get
      {
        return s_bag.Value.ObjectMgrProvider.Value;
      }
    }
    public static ILanguageModelManager28 LanguageModelMgr
    {
      get
      {
        return s_bag.Value.LanguageModelMgrProvider.Value;
      }
    }

    public static PELTELOR.ElreVia.Core.Online.IOnlineManager12 OnlineMgr
    {
      get
      {
        return s_bag.Value.OnlineMgrProvider.Value;
      }
    }

    public static IMessageServiceWithKeys MessageService
    {
      get
      {
        return s_bag.Value.MessageServiceProvider.Value;
      }
    }

    public static IMessageStorage MessageStorage
    {
      get
      {
        return s_bag.Value.MessageStorageProvider.Value;
      }
    }

    public static PELTELOR.ElreVia.Core.TargetSettings.ITargetSettingsManager2 TargetSettingsMgr
    {
      get
      {
        return s_bag.Value.TargetSettingsMgrProvider.Value;
      }
    }

    public static IOptionStorage OptionStorage
    {
      get
      {
        return s_bag.Value.OptionStorageProvider.Value;
      }
    }

    /// <summary>
    /// Calls Create on a non-shared ISingleInstanceProvider on every call, so callers should keep
    /// the result rather than call this again and expect the same object.
    /// </summary>
    public static IBuildProperty3 CreateBuildProperty()
    {
      return s_bag.Value.BuildPropertyProvider.Create();
    }

    public static ITargetSettingsProvider TargetSettingsProvider
    {
      get
      {
        return s_bag.Value.TargetSettingsProviderProvider.Value;
      }
    }
    public static IManagedLibraryManager ManagedLibraryMgr
    {
      get
      {
        return s_bag.Value.ManagedLibraryMgrProvider.Value;
      }
    }

    public static ILibraryLoader12 LibraryLoader
    {
      get
      {
        return s_bag.Value.LibraryLoaderProvider.Value;
      }
    }

    public static ILibraryPlaceholderResolution3 PlaceholderResolution
    {
      get
      {
        return s_bag.Value.PlaceholderResolutionProvider.Value;
      }
    }

    public static ICompilerVersionManager6 CompilerVersionManager
    {
      get
      {
        return s_bag.Value.CompilerVersionManagerProvider.Value;
      }
    }

    public static IMessageCategory BuildMessageCategory
    {
      get
      {
        return s_bag.Value.BuildMessageCategoryProvider.Value;
      }
    }

    /// <summary>
    /// The factory methods from here down to CreateUndoMgr each call Create on a non-shared
    /// provider, just as CreateBuildProperty does.
    /// </summary>
    public static IObjectFactory CreateObjectFactory()
    {
      return s_bag.Value.ObjectFactoryProvider.Create();
    }

    public static GVLObject.IGVLObject CreateGVLObject()
    {
      return s_bag.Value.GVLObjectProvider.Create();
    }

    public static POUObject.IPOUObject CreatePOUObject()
    {
      return s_bag.Value.POUObjectProvider.Create();
    }

    public static ImplementationObject.IImplementationObject CreateImplementationObject()
    {
      return s_bag.Value.ImplementationObjectProvider.Create();
    }

    public static MethodObject.IPOUMethodObject CreatePOUMethodObject()
    {
      return s_bag.Value.POUMethodObjectProvider.Create();
    }

    public static IUndoManager4 CreateUndoMgr()
    {
      return s_bag.Value.UndoMgrProvider.Create();
    }

    /// <summary>
    /// Lazy&lt;T&gt; built from a delegate defaults to thread-safe ExecutionAndPublication mode:
    /// only one thread runs the delegate, and all threads see the same bag. If the delegate throws,
    /// that exception is cached and thrown again on every later access.
    /// </summary>
    static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() =>
    {
      return new DependencyBag();
    });
  }

  /// <summary>
  /// Holds the providers that the component model injects. Each property has a private setter and
  /// is filled only by the injection call in the constructor.
  /// </summary>
  internal class DependencyBag : IDependencyInjectable
  {
    public DependencyBag()
    {
      // Passing the runtime type lets the injector find the attributed properties. The bag is
      // complete before the constructor returns, so by the time Lazy publishes it, every provider
      // has already been injected.
      PELTELOR.ElreVia.Core.ComponentModel.ComponentModel.Singleton.InjectDependencies(this, this.GetType());
    }

    /// <summary>
    /// Shared = true is paired with ISharedSingleInstanceProvider and read through Value.
    /// Attributes without it are paired with ISingleInstanceProvider and used through Create.
    /// </summary>
    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IEngine> EngineProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IObjectManager13> ObjectMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILanguageModelManager28> LanguageModelMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<PELTELOR.ElreVia.Core.Online.IOnlineManager12> OnlineMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IMessageServiceWithKeys> MessageServiceProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ITargetSettingsManager2> TargetSettingsMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ITargetSettingsProvider> TargetSettingsProviderProvider { get; private set; }

    /// <summary>
    /// The only property with this attribute; it receives the active profile itself rather than a
    /// provider.
    /// </summary>
    [InjectActiveProfile]
    public IProfileInformation ProfileInformation { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IOptionStorage> OptionStorageProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<IBuildProperty3> BuildPropertyProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IManagedLibraryManager> ManagedLibraryMgrProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILibraryLoader12> LibraryLoaderProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ILibraryPlaceholderResolution3> PlaceholderResolutionProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<ICompilerVersionManager6> CompilerVersionManagerProvider { get; private set; }

    [InjectSingleInstance(Shared = true)]
    public ISharedSingleInstanceProvider<IMessageCategory> BuildMessageCategoryProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<IObjectFactory> ObjectFactoryProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<GVLObject.IGVLObject> GVLObjectProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<POUObject.IPOUObject> POUObjectProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<ImplementationObject.IImplementationObject> ImplementationObjectProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<MethodObject.IPOUMethodObject> POUMethodObjectProvider { get; private set; }

    [InjectSingleInstance]
    public ISingleInstanceProvider<IUndoManager4> UndoMgrProvider { get; private set; }

    /// <summary>
    /// Has no body; nothing more is done once injection has finished.
    /// </summary>
    public void InjectionComplete()
    {
    }
  }
}
