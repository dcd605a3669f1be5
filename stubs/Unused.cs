// Stand-in for the host environment: services that the plug-in names but never calls.
namespace PELTELOR.ElreVia.Core.Online
{
    public interface IOnlineManager12
    {
    }
}

namespace PELTELOR.ElreVia.Core.Options
{
    public interface IOptionStorage
    {
    }
}

namespace PELTELOR.ElreVia.GVLObject
{
    public interface IGVLObject
    {
    }
}

namespace PELTELOR.ElreVia.POUObject
{
    public interface IPOUObject
    {
    }
}

namespace PELTELOR.ElreVia.ImplementationObject
{
    public interface IImplementationObject
    {
    }
}

namespace PELTELOR.ElreVia.MethodObject
{
    public interface IPOUMethodObject
    {
    }
}
