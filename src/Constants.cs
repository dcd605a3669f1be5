using System;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension
{
    /// <summary>
    /// Fixed identifiers shared across the extension. Changing any guid or string breaks lookups of
    /// objects and signatures already stored under the old value.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Signature attribute "register_in_runtime"
        /// </summary>
        public static readonly string SignatureAttribute_RegisterInRuntime = "register_in_runtime";

        /// <summary>
        /// Guid of project info object
        /// </summary>
        public static readonly System.Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");

        /// <summary>
        /// Guid property holds application info object, only valid on down load
        /// </summary>
        public static readonly System.Guid GUID_APPLICATIONINFOOBJECTPROPERTY = new Guid("{86B3EDF4-9DCC-4f07-85B0-CCB2D559C8B0}");
    }
}
