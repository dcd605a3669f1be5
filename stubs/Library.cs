// Stand-in for the host environment: the library loader's parsing of library display names.
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManObject
{
    public interface IManagedLibraryManager
    {
    }

    public interface ILibraryPlaceholderResolution3
    {
    }

    public interface ILibraryLoader12
    {
        void ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stVendor);
    }

    [TypeGuid("{C3D4E5F6-0718-493A-A4B5-C6D7E8F90A1B}")]
    public class LibraryLoader : ILibraryLoader12
    {
        /// <summary>
        /// Splits "Title, Version (Vendor)"; a part that is missing comes back empty.
        /// </summary>
        public void ParseDisplayName(string stDisplayName, out string stTitle, out string stVersion, out string stVendor)
        {
            string stRest = stDisplayName.Trim();
            stVendor = "";
            int nOpen = stRest.LastIndexOf('(');
            if (nOpen >= 0 && stRest.EndsWith(")"))
            {
                stVendor = stRest.Substring(nOpen + 1, stRest.Length - nOpen - 2).Trim();
                stRest = stRest.Substring(0, nOpen).Trim();
            }
            int nComma = stRest.LastIndexOf(',');
            stVersion = nComma >= 0 ? stRest.Substring(nComma + 1).Trim() : "";
            stTitle = nComma >= 0 ? stRest.Substring(0, nComma).Trim() : stRest;
        }
    }
}
