/*
 * Builds and displays a per-application tree that shows which memory areas hold compiled POU code
 * and lets the user pin POUs to a chosen area. A root node, made with the application constructor,
 * is filled by CreateTree from a compile context. Each compiled POU is hung under a library node,
 * a parent class/FB/interface node, a SystemPOUs node or the root, and its code size and area are
 * added to every node on that path. Stored nodes that carry user-configured areas are then matched
 * to the new tree by identifiable name through SetStoredLocations; matched ones hand over their
 * configured area, and unmatched ones are warned about and dropped. Through ITreeTableNode the
 * node feeds column values to a tree table. SetValue wraps each edit in a compound undo action and
 * saves once, and SetValueUndoable applies the chosen area and pushes it down to the children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.EmbeddedRuntimeExtension.Data;
using PELTELOR.ElreVia.Core.Components;
using System.Linq;
using System.Collections.Immutable;

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.POULocation
{
    /// <summary>
    /// A node is an application root, a grouping node for a library or for a scope's SystemPOUs, or
    /// a POU node built from a signature. All kinds share these fields, and matching, sorting and
    /// Equals compare them by IdentifyableName. Fields marked DefaultSerialization are persisted
    /// under the given keys.
    /// </summary>
    [TypeGuid("{9C9336DF-AA7A-4329-865C-9EBB57ADE677}")]
    [StorageVersion("3.5.11.0")]
    class POUCodeLocTreeTableNode : GenericObject2, ITreeTableNode, IComparable, IEquatable<POUCodeLocTreeTableNode>
    {
        /// <summary>
        /// Used by SetValue to group edits into one undo step. The constructors hand the root's
        /// manager to every node created beneath it.
        /// </summary>
        internal IUndoManager4 _undoManager;

        /// <summary>
        /// Kept in insertion order until CreateTree sorts the root's direct children. GetChild,
        /// GetIndex and SwapChildren all index into this list.
        /// </summary>
        private LList<POUCodeLocTreeTableNode> _Children = new LList<POUCodeLocTreeTableNode>();

        /// <summary>
        /// Set by the application constructor and copied from the parent by the two parent-based
        /// constructors, so a tree built from a root shares that root's model.
        /// </summary>
        public POUCodeLocEditorModel Model;

        /// <summary>
        /// Null for a root. Parent and POULocParent both return it, and SetValueUndoable reads it
        /// to inherit an area.
        /// </summary>
        private POUCodeLocTreeTableNode _Parent;

        /// <summary>
        /// For a library node this is the signature's LibraryPath, for a POU node the signature's
        /// OrgName, and for the fixed grouping node it is "SystemPOUs", which GetOrCreateSystemPOU
        /// searches for.
        /// </summary>
        [DefaultSerialization("_strName")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        private string _strName = "";

        /// <summary>
        /// Every constructor with arguments sets this, so it is null only after the parameterless
        /// constructor or when loaded without this key. In that case LongName derives a substitute.
        /// </summary>
        [DefaultSerialization("_strLongName")]
        [StorageVersion("4.0.0.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(null)]
        private string _strLongName = null;

        /// <summary>
        /// Shown in column 1 and compared by Equals. It holds "Library", "SystemPOU" or the POU
        /// type's ToString; the application root leaves it empty.
        /// </summary>
        [DefaultSerialization("_strVisibleType")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        private string _strVisibleType = "";

        /// <summary>
        /// Only stored nodes with the same application are matched or removed by CreateTree and
        /// SetStoredLocations. The device and application names in messages are also resolved from
        /// this value.
        /// </summary>
        [DefaultSerialization("_AppGuid")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        private Guid _AppGuid = Guid.Empty;

        /// <summary>
        /// Read only by the LongName fallback, where -1 means no id is available.
        /// </summary>
        [DefaultSerialization("_SignID")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        private int _SignID_Obsolete = -1;

        [DefaultSerialization("_LiSignID")]
        [StorageVersion("3.5.13.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValueEmptyCollection]
        private LList<int> _LiSignID_Obsolete = new LList<int>();

        /// <summary>
        /// Empty for application-level POUs and the root. GetOrCreateLibPOU finds an existing
        /// library node by comparing this with a signature's LibraryPath.
        /// </summary>
        [DefaultSerialization("_strLibraryPath")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        private string _strSignatureLibraryPath = "";

        /// <summary>
        /// Null means unset, and LongLibraryPath then builds a value from SignatureLibraryPath.
        /// </summary>
        [DefaultSerialization("_strLongLibraryPath")]
        [StorageVersion("4.0.0.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(null)]
        private string _strLongLibraryPath = null;

        /// <summary>
        /// These flags are public fields, but the class itself writes them only in the constructors
        /// and in Disable.
        /// </summary>
        [DefaultSerialization("IsSystemPOU")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(false)]
        public bool _IsSystemPOU = false;

        [DefaultSerialization("IsLibrary")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(false)]
        public bool _IsLibrary = false;

        [DefaultSerialization("Implicit")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(false)]
        public bool _Implicit = false;

        [DefaultSerialization("IsDisabled")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(false)]
        public bool _Disabled = false;

        /// <summary>
        /// The fallback applies only when _strLongName is null. For example, Name "FB_A" with id 12
        /// gives "FB_A__12", and with id -1 gives "FB_A__NOSIGNID".
        /// </summary>
        public string LongName
        {
            get
            {
                if (_strLongName == null)
                {
                    if (_SignID_Obsolete != -1)
                    {
                        return Name + "__" + _SignID_Obsolete.ToString();
                    }
                    else
                    {
                        return Name + "__NOSIGNID";
                    }
                }
                else
                {
                    return _strLongName;
                }
            }
        }

        /// <summary>
        /// For library and SystemPOU nodes, LongName is split at the first separator into at most
        /// two parts, the first part is replaced by ExtractLibraryNameVendor of it, and the parts
        /// are rejoined. If there is no separator, the whole LongName passes through that helper.
        /// </summary>
        public string LongNameNoVersion
        {
            get
            {
                if (IsLibrary || IsSystemPOU)
                {
                    string[] splitLongName = LongName.Split(new string[] { Helper.SIGNATURE_PATH_SEPARATOR }, 2, StringSplitOptions.None);
                    string libraryName = Helper.ExtractLibraryNameVendor(splitLongName[0]);
                    splitLongName[0] = libraryName;
                    return string.Join(Helper.SIGNATURE_PATH_SEPARATOR, splitLongName);
                }
                else
                    return LongName;
            }
        }

        /// <summary>
        /// This key drives MatchesSignatureId, CompareTo and Equals. It combines the long library
        /// path with the long name through the helper.
        /// </summary>
        public string IdentifyableName
        {
            get
            {
                return Helper.GetSignatureIdentifyableName(LongLibraryPath, LongName);
            }
        }

        /// <summary>
        /// Built from LibraryId and LongNameNoVersion, so two nodes that differ only in what
        /// ExtractLibraryNameVendor strips get the same key. SetStoredLocations uses this to treat
        /// such a node as the same library node.
        /// </summary>
        public string IdentifyableNameNoVersion
        {
            get
            {
                return Helper.GetSignatureIdentifyableName(LibraryId, LongNameNoVersion);
            }
        }

        /// <summary>
        /// Not serialized. CreateTree sets it to true on each stored node of the application before
        /// matching, and SetStoredLocations clears it on a match. A node still true afterwards gets
        /// a location-lost warning and is removed; DebugName shows it as "Unc".
        /// </summary>
        private bool _bIsUnclaimed = true;

        public Guid AppGuid
        {
            get
            {
                return _AppGuid;
            }
        }

        public string SignatureLibraryPath
        {
            get
            {
                return _strSignatureLibraryPath;
            }
        }

        /// <summary>
        /// When the field is null, the result is "&lt;&gt;", or "&lt;&gt;" joined by the separator
        /// to SignatureLibraryPath if that is non-empty. For example, with an empty
        /// SignatureLibraryPath the result is just "&lt;&gt;". A set field is returned as stored,
        /// including the empty string set on a root.
        /// </summary>
        private string LongLibraryPath
        {
            get
            {
                if (_strLongLibraryPath == null)
                {
                    string longLibraryPath = "<>";

                    if (SignatureLibraryPath != "")
                    {
                        longLibraryPath = string.Join(Helper.SIGNATURE_PATH_SEPARATOR, new string[] { longLibraryPath, SignatureLibraryPath });
                    }

                    return longLibraryPath;
                }
                else
                {
                    if (_strLongLibraryPath.Contains(Helper.SIGNATURE_PATH_SEPARATOR))
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                    return _strLongLibraryPath;
                }
            }
        }

        /// <summary>
        /// Reduces the long library path through ExtractLibraryNameVendor.
        /// IdentifyableNameNoVersion pairs it with LongNameNoVersion.
        /// </summary>
        public string LibraryId
        {
            get
            {
                return Helper.ExtractLibraryNameVendor(LongLibraryPath);
            }
        }

        public bool IsSystemPOU
        {
            get { return _IsSystemPOU; }
        }

        public bool IsLibrary
        {
            get { return _IsLibrary; }
        }

        public bool Implicit
        {
            get { return _Implicit; }
        }

        public bool IsDisabled
        {
            get { return _Disabled; }
        }

        /// <summary>
        /// Only GetOrCreateSystemPOU calls this, for the SystemPOUs node at application level. That
        /// node is then drawn gray.
        /// </summary>
        public void Disable()
        {
            _Disabled = true;
        }

        /// <summary>
        /// True means no area is configured, and column 3 shows 0. SetStoredLocations clears it
        /// when a stored node supplies an area, and SetValueUndoable sets it from the user's
        /// choice.
        /// </summary>
        [DefaultSerialization("_bUseDefaultLocation")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(true)]
        private bool _bUseDefaultLocation = true;
        public bool UseDefaultLocation
        {
            get
            {
                return _bUseDefaultLocation;
            }
            set
            {
                _bUseDefaultLocation = value;
            }
        }

        /// <summary>
        /// Not serialized. CreateNodeFromCPOU records here the areas of code counted under this
        /// node. AddAreaIndex keeps each area only once, in order of first appearance.
        /// </summary>
        private List<uint> _liuiCurrentAreaIndex_Internal = new List<uint>();

        /// <summary>
        /// Every read builds a new immutable copy. In SetStoredLocations, the Count check and the
        /// indexer therefore each take their own snapshot.
        /// </summary>
        private ImmutableList<uint> liCurrentAreaIndex
        {
            get
            {
                return _liuiCurrentAreaIndex_Internal.ToImmutableList<uint>();
            }
        }

        private void AddAreaIndex(uint areaIndex)
        {
            if (!_liuiCurrentAreaIndex_Internal.Contains(areaIndex))
            {
                _liuiCurrentAreaIndex_Internal.Add(areaIndex);
            }
        }

        /// <summary>
        /// Stored as int but exposed as uint through casts in ConfiguredAreaIndex. The index is
        /// zero-based, while column 3 shows it one-based.
        /// </summary>
        [DefaultSerialization("_iConfiguredAreaIndex")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(0)]
        private int _iConfiguredAreaIndex = 0;

        public uint ConfiguredAreaIndex
        {
            get { return (uint)_iConfiguredAreaIndex; }
            set { _iConfiguredAreaIndex = (int)value; }
        }

        /// <summary>
        /// For example, area 2 gives "area_2", the same form that CurrentAreaIndexString uses, so
        /// the two sides of a mismatch warning read alike.
        /// </summary>
        public string ConfiguredAreaIndexString
        {
            get { return string.Format("area_{0}", ConfiguredAreaIndex); }
        }

        /// <summary>
        /// Accumulated by CreateNodeFromCPOU. A root's size is the total of every compiled POU that
        /// has a signature and compiled code, while a library or parent node holds the sum of the
        /// POUs counted under it.
        /// </summary>
        [DefaultSerialization("_uiSize")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.ReferenceAlways)]
        [StorageDefaultValue(0u)]
        private uint _uiSize = 0;
        public uint Size
        {
            get { return _uiSize; }
        }

        public bool EntryNode { get; set; }

        /// <summary>
        /// True only while SetValue owns the compound action it opened. Nested SetValue calls on
        /// children therefore don't close the action or save.
        /// </summary>
        private bool bEntryNode = false;

        public string Name
        {
            get
            {
                return _strName;
            }
        }

        /// <summary>
        /// For example, an implicit library node still on its default location and unclaimed shows
        /// "&lt;IdentifyableName&gt; [Imp,Lib,Def,Unc] : [Library]".
        /// </summary>
        public string DebugName
        {
            get
            {
                string name = IdentifyableName;
                LList<string> list = new LList<string>();
                if (Implicit)
                    list.Add("Imp");
                if (IsSystemPOU)
                    list.Add("Sys");
                if (IsLibrary)
                    list.Add("Lib");
                if (UseDefaultLocation)
                    list.Add("Def");
                if (_bIsUnclaimed)
                    list.Add("Unc");
                name += " [" + string.Join(",", list) + "]";
                if (_strVisibleType != "")
                    name += " : [" + _strVisibleType + "]";
                if (IsLibrary && Name != LongName)
                    System.Diagnostics.Debugger.Break();
                return name;
            }
        }

        /// <summary>
        /// A root's library path is the empty string, so it shows only LongName. A node whose path
        /// field is null shows at least " (&lt;&gt;)".
        /// </summary>
        public string LongDisplayName
        {
            get
            {
                string name = LongName;
                if (LongLibraryPath != "")
                    name += String.Format(" ({0})", LongLibraryPath);
                return name;
            }
        }

        public string ApplicationName
        {
            get { return Helper.GetApplicationName(AppGuid); }
        }

        public string DeviceName
        {
            get { return Helper.GetDeviceName(AppGuid); }
        }

        public Icon Icon
        {
            get;
            set;
        }

        /// <summary>
        /// Only the application-level SystemPOUs node is disabled in this class, so it alone is
        /// drawn gray here.
        /// </summary>
        public Color Color
        {
            get
            {
                if (!IsDisabled)
                {
                    return Color.Black;
                }
                return Color.Gray;
            }
        }

        /// <summary>
        /// These icons are loaded once for the type and shared by every node. SetIcon picks one of
        /// them.
        /// </summary>
        internal static readonly Icon ApplicationSmall = Resources.ApplicationSmall;
        internal static readonly Icon LibManEditorSmall = Resources.LibManEditorSmall;
        internal static readonly Icon SystemPOUSmall = Resources.Refactoring16x16;
        internal static readonly Icon STSmall = Resources.STSmall;

        /// <summary>
        /// Leaves every field at its initializer, so parent, model and undo manager stay null until
        /// set elsewhere.
        /// </summary>
        public POUCodeLocTreeTableNode()
            : base()
        {
        }

        /// <summary>
        /// Builds an application root. Its empty LongName lets the second constructor give
        /// top-level children a LongName equal to their own Name, and its empty long library path
        /// keeps SystemPOUs nodes at application level without a library path.
        /// </summary>
        public POUCodeLocTreeTableNode(POUCodeLocEditorModel Model, string Name, bool bImplicit, Guid guidApp, IUndoManager4 undoManager)
            : base()
        {
            _strName = Name;
            _strLongName = "";
            _strSignatureLibraryPath = "";
            _strLongLibraryPath = "";
            _Implicit = bImplicit;
            this.Model = Model;
            SetIcon("Application");
            _undoManager = undoManager;
            _AppGuid = guidApp;
        }

        /// <summary>
        /// Builds a grouping node. Type must be "SystemPOU" or "Library", and both make the node
        /// implicit. LongName chains onto a non-empty parent LongName: a library node "L" under a
        /// root gets "L", and its SystemPOUs child gets "L" + separator + "SystemPOUs".
        /// </summary>
        public POUCodeLocTreeTableNode(POUCodeLocTreeTableNode Parent, string strLongLibraryPath, string Name, string Type, Guid guidApp, IUndoManager4 undoManager)
            : base()
        {
            _Parent = Parent;
            if (Parent != null)
                Model = Parent.Model;
            SetIcon(Type);
            switch (Type)
            {
            case "SystemPOU":
                _Implicit = true;
                _IsSystemPOU = true;
                break;
            case "Library":
                _Implicit = true;
                _IsLibrary = true;
                break;
            default:
                System.Diagnostics.Debugger.Break();
                break;
            }
            _strName = Name;

            if (_Parent != null)
            {
                if (_Parent.LongName != "")
                {
                    _strLongName = _Parent.LongName + Helper.SIGNATURE_PATH_SEPARATOR + Name;
                }
                else
                {
                    _strLongName = Name;
                }
            }
            else
            {
                _strLongName = Name;
            }

            _strSignatureLibraryPath = strLongLibraryPath;
            _strLongLibraryPath = strLongLibraryPath;
            _strVisibleType = Type;
            _undoManager = undoManager;
            _AppGuid = guidApp;
        }

        /// <summary>
        /// Builds a POU node from a signature. Interfaces are marked implicit, which matters for
        /// matching because SetStoredLocations requires equal Implicit flags. Long name and library
        /// path come from Helper for this application.
        /// </summary>
        public POUCodeLocTreeTableNode(POUCodeLocTreeTableNode Parent, ISignature Sign, Guid guidApp, IUndoManager4 undoManager)
            : base()
        {
            _Parent = Parent;
            if (Parent != null)
                Model = Parent.Model;

            if (Sign.POUType == Operator.Interface)
            {
                _Implicit = true;
            }
            else
            {
                _Implicit = false;
            }

            _strName = Sign.OrgName;
            _strSignatureLibraryPath = Sign.LibraryPath;
            _strLongName = Helper.GetLongSignatureName(guidApp, Sign);
            _strLongLibraryPath = Helper.GetSignatureLongLibraryPath(guidApp, Sign);
            _strVisibleType = Sign.POUType.ToString();

            SetIcon(_strVisibleType);
            _undoManager = undoManager;
            _AppGuid = guidApp;
        }

        /// <summary>
        /// Compares this node's key with the key Helper builds for the signature under this node's
        /// application. A null signature never matches.
        /// </summary>
        public bool MatchesSignatureId(ISignature sign)
        {
            if (sign == null)
                return false;

            string signatureIdenfifyableName = Helper.GetSignatureIdentifyableName(this.AppGuid, sign);
            return string.Equals(IdentifyableName, signatureIdenfifyableName);
        }

        /// <summary>
        /// Used by SetStoredLocations to compare a new-tree node with a stored node.
        /// </summary>
        private bool MatchesSignatureId(POUCodeLocTreeTableNode other)
        {
            if (other == null)
                return false;

            return string.Equals(IdentifyableName, other.IdentifyableName);
        }

        private bool MatchesSignatureIdExceptVersion(POUCodeLocTreeTableNode other)
        {
            if (other == null)
                return false;

            return string.Equals(IdentifyableNameNoVersion, other.IdentifyableNameNoVersion);
        }

        /// <summary>
        /// Copies the other node's library paths onto this stored node. Library nodes also take its
        /// names, and SystemPOU nodes its long name, so this node's IdentifyableName afterwards
        /// follows the new tree.
        /// </summary>
        private void UpdateLibraryPath(POUCodeLocTreeTableNode otherNode)
        {
            _strSignatureLibraryPath = otherNode._strSignatureLibraryPath;
            _strLongLibraryPath = otherNode._strLongLibraryPath;
            if (IsLibrary)
            {
                _strName = otherNode._strName;
                _strLongName = otherNode._strLongName;
            }
            if (IsSystemPOU)
            {
                _strLongName = otherNode._strLongName;
            }
        }

        /// <summary>
        /// Only "Application", "SystemPOU" and "Library" have their own icons. Every POU type
        /// string falls to the ST icon.
        /// </summary>
        private void SetIcon(string type)
        {
            switch (type)
            {
                case "Application":
                    Icon = ApplicationSmall;
                    break;
                case "SystemPOU":
                    Icon = SystemPOUSmall;
                    break;
                case "Library":
                    Icon = LibManEditorSmall;
                    break;
                default:
                    Icon = STSmall;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds this root's subtree from the compile context, then matches the stored nodes in
        /// liLocationChangedNodes against it. Afterwards the list holds, of this application, only stored nodes that
        /// matched a node in the new tree. Each stored node that matched nothing gets a "location
        /// lost" warning and is removed from the list.
        /// </summary>
        public void CreateTree(ICompileContext12 cc, Guid guidApp, LList<POUCodeLocTreeTableNode> liLocationChangedNodes)
        {
            // The whole tree must be built before matching, because SetStoredLocations walks the
            // finished children. Sizes and areas accumulate onto nodes that already exist.
            foreach (ICompiledPOU4 cpou in cc.GetCompiledPOUsToCompileEx())
            {
                CreateNodeFromCPOU(cc, cpou, guidApp, _undoManager);
            }

            // Only this application's stored nodes are matched and checked here; each reload starts them unclaimed.
            foreach (POUCodeLocTreeTableNode node in liLocationChangedNodes)
            {
                if (node.AppGuid == guidApp)
                    node._bIsUnclaimed = true;
            }

            // Matching starts at the root's children, so the root itself is never matched against
            // a stored node.
            foreach (POUCodeLocTreeTableNode node in _Children)
            {
                node.SetStoredLocations(cc, ref liLocationChangedNodes);
            }

            // Unclaimed nodes are collected first, so that liLocationChangedNodes is not changed
            // while the foreach above enumerates it.
            List<POUCodeLocTreeTableNode> changedNodesToRemove = new List<POUCodeLocTreeTableNode>();

            foreach (POUCodeLocTreeTableNode node in liLocationChangedNodes)
            {
                if (node._bIsUnclaimed && node.AppGuid == guidApp)
                {
                    changedNodesToRemove.Add(node);
                }
            }

            foreach (POUCodeLocTreeTableNode node in changedNodesToRemove)
            {
                string strName = node.LongDisplayName;
                string strDevice = node.DeviceName;
                string strApp = node.ApplicationName;
                string configuredAreaIndexString = node.ConfiguredAreaIndexString;

                POULocationMessage.ShowMessage(String.Format(Resources.POULocObject_Warning_LocationLost, strName, configuredAreaIndexString, strDevice, strApp), Severity.Warning);

                liLocationChangedNodes.Remove(node);
            }

            // CompareTo sorts by IdentifyableName. Only the root's direct children are sorted;
            // deeper lists keep their insertion order.
            if (ChildCount > 0)
            {
                _Children.Sort();
            }
        }

        /// <summary>
        /// Hangs one compiled POU into the tree. POUs without a signature are skipped entirely and
        /// add to no size. Grouping nodes are created before the ignore checks, so even an ignored
        /// POU, such as any method whose type is not in IsSignatureToIgnore's list, still adds its
        /// size to its library, parent and root.
        /// </summary>
        private void CreateNodeFromCPOU(ICompileContext12 cc, ICompiledPOU4 cpou, Guid guidApp, IUndoManager4 undoManager)
        {
            bool bIgnoreCurrentSignature = false;

            ISignature sign = cc.GetSignatureById(cpou.SignatureId);
            if (sign == null)
                return;

            POUCodeLocTreeTableNode parentPOU = null;
            POUCodeLocTreeTableNode libPOU = null;
            POUCodeLocTreeTableNode systemPOU = null;
            ISignature parentSign = cc.GetSignatureById(sign.ParentSignatureId);

            // Done whether or not the POU is later ignored, so its library appears with the POU's
            // size counted in.
            if (!string.IsNullOrEmpty(sign.LibraryPath))
            {
                libPOU = GetOrCreateLibPOU(cc, sign, guidApp, undoManager);
            }

            // A parent named with "__", a parent that is not a class, FB or interface, or a hidden
            // parent makes this POU ignored. In that case no parent node is made, and its size
            // goes only to the library, the root and any SystemPOUs node.
            if (parentSign != null)
            {
                if (parentSign.OrgName.Contains("__"))
                {
                    bIgnoreCurrentSignature = true;
                }
                else if (parentSign.POUType != Operator.Class && parentSign.POUType != Operator.FBType && parentSign.POUType != Operator.Interface)
                {
                    bIgnoreCurrentSignature = true;
                }
                else if (APEnvironment.LanguageModelMgr.IsHiddenSignature(parentSign, GUIHidingFlags.All))
                {
                    bIgnoreCurrentSignature = true;
                }
                else
                {

                    parentPOU = GetOrCreateParentPOU(cc, parentSign, guidApp, undoManager);
                    // A parent from a library replaces libPOU with the parent's library node, so
                    // the parent's library receives the size.
                    if (!string.IsNullOrEmpty(parentSign.LibraryPath))
                    {
                        libPOU = GetOrCreateLibPOU(cc, parentSign, guidApp, undoManager);
                    }
                }
            }

            // Returns a SystemPOUs node only for names matching IsSystemPOUSignature. It is
            // created even when the POU is not ignored, but it receives size only in the ignored
            // branch below.
            systemPOU = GetOrCreateSystemPOU(libPOU, sign, guidApp, undoManager);

            // With no compiled code, any grouping nodes created above stay in the tree, but
            // nothing is added to sizes or areas.
            if (cpou.CompiledCode == null)
                return;

            // When the code has no location, area 0 is still added to the other nodes below,
            // though not to the root's own area list.
            ushort usArea = 0;

            if (cpou.CompiledCode.Location != null)
            {
                usArea = cpou.CompiledCode.Location.Area;
                AddAreaIndex(usArea);
            }
            else
            {
                System.Diagnostics.Debugger.Break();
            }

            uint uiCodeSize = (uint)(cpou.CompiledCode.CodeSize);

            // For example, a 40-byte method "Run" of FB "F" from library "L" adds 40 to L, F and
            // the root. If it were named "FB_INIT", it would also add 40 to the SystemPOUs node
            // under L, because such a method is ignored.
            if (libPOU != null)
            {
                libPOU._uiSize += uiCodeSize;
                libPOU.AddAreaIndex(usArea);
            }
            if (parentPOU != null)
            {
                parentPOU._uiSize += uiCodeSize;
                parentPOU.AddAreaIndex(usArea);
            }
            _uiSize += uiCodeSize;

            if (IsSignatureToIgnore(sign))
            {
                bIgnoreCurrentSignature = true;
            }

            if (parentSign != null && IsSignatureToIgnore(parentSign))
            {
                bIgnoreCurrentSignature = true;
            }

            if (bIgnoreCurrentSignature)
            {
                if (systemPOU != null)
                {
                    systemPOU._uiSize += uiCodeSize;
                    systemPOU.AddAreaIndex(usArea);
                }
                return;
            }

            // A non-ignored POU is placed under its parent if it has one, otherwise under its
            // library, otherwise directly under the root.
            POUCodeLocTreeTableNode configuredPOU = null;

            if (parentPOU != null)
            {
                configuredPOU = parentPOU;
            }
            else if (libPOU != null)
            {
                configuredPOU = libPOU;
            }
            else
            {
                configuredPOU = this;
            }

            // A class, FB or interface already has a node when one of its methods was compiled
            // before it; that node is used, so the unit keeps one row and its methods' sizes.
            POUCodeLocTreeTableNode node = null;
            // There is no break here, so if several children match, the last one is used.
            foreach (POUCodeLocTreeTableNode child in configuredPOU._Children)
            {
                if (child.MatchesSignatureId(sign))
                    node = child;
            }
            if (node == null)
            {
                node = new POUCodeLocTreeTableNode(configuredPOU, sign, guidApp, undoManager);
                configuredPOU._Children.Add(node);
            }
            node._uiSize += uiCodeSize;
            node.AddAreaIndex(usArea);
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper, and the first three names match anywhere
        /// in the name. For example, "fb_init" and "MyInitialize" both count, while "__" counts
        /// only at the start.
        /// </summary>
        public static bool IsSystemPOUSignature(ISignature sign)
        {
            if (sign == null)
                return false;

            if (sign.OrgName.ToUpper().Contains("FB_INIT") || sign.OrgName.ToUpper().Contains("FB_EXIT") || sign.OrgName.ToUpper().Contains("INITIALIZE") || sign.OrgName.ToUpper().StartsWith("__"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A signature is kept only if its type is in the listed set, it has neither the Data nor
        /// the Protected flag, its name has no "__", and it is not hidden.
        /// </summary>
        public static bool IsSignatureToIgnore(ISignature sign)
        {
            if (sign == null)
                return false;

            if (sign.POUType != Operator.Class && sign.POUType != Operator.FBType && sign.POUType != Operator.Interface && (sign.POUType != Operator.Parameter) && (sign.POUType != Operator.FBInstance) && ((int)(sign.POUType) != 187))
            {
                return true;
            }

            if (sign.GetFlag(SignatureFlag.Data) || sign.GetFlag(SignatureFlag.Protected))
            {
                return true;
            }

            if (sign.OrgName.Contains("__") || APEnvironment.LanguageModelMgr.IsHiddenSignature(sign, GUIHidingFlags.All))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// There is one "SystemPOUs" node per scope, found by Name: under the library node when
        /// there is one, otherwise under the root. An application-level one inherits the root's
        /// empty library path, so it is disabled and IsEditable refuses column 3.
        /// </summary>
        private POUCodeLocTreeTableNode GetOrCreateSystemPOU(POUCodeLocTreeTableNode libPOU, ISignature sign, Guid guidApp, IUndoManager4 undoManager)
        {
            POUCodeLocTreeTableNode systempou = null;

            POUCodeLocTreeTableNode parentPOU = this;

            if (!IsSystemPOUSignature(sign))
            {
                return null;
            }

            if (libPOU != null)
            {
                parentPOU = libPOU;
            }

            foreach (POUCodeLocTreeTableNode POUNode in parentPOU._Children)
            {
                if (POUNode.Name == "SystemPOUs")
                {
                    systempou = POUNode;
                    break;
                }
            }

            if (systempou == null)
            {
                if (parentPOU.SignatureLibraryPath != parentPOU.LongLibraryPath)
                {
                    System.Diagnostics.Debugger.Break();
                }

                string parentSignatureLongLibraryPath = parentPOU.LongLibraryPath;

                systempou = new POUCodeLocTreeTableNode(parentPOU, parentSignatureLongLibraryPath, "SystemPOUs", "SystemPOU", guidApp, undoManager);

                if (libPOU == null)
                {
                    systempou.Disable();
                }

                if ((libPOU != null) && (systempou.LongLibraryPath != libPOU.SignatureLibraryPath))
                {
                    System.Diagnostics.Debugger.Break();
                }

                parentPOU._Children.Add(systempou);
            }
            return systempou;
        }

        /// <summary>
        /// There is one library node per library path, directly under this root. The new node takes
        /// this root's own undo manager rather than the parameter.
        /// </summary>
        private POUCodeLocTreeTableNode GetOrCreateLibPOU(ICompileContext12 cc, ISignature sign, Guid guidApp, IUndoManager4 undoManager)
        {
            POUCodeLocTreeTableNode libPOU = null;
            foreach (POUCodeLocTreeTableNode POUNode in _Children)
            {
                if (POUNode.SignatureLibraryPath == sign.LibraryPath)
                {
                    libPOU = POUNode;
                    break;
                }
            }

            if (libPOU == null)
            {
                string libraryPath = Helper.GetSignatureLongLibraryPath(cc, sign);

                string strShortLibraryName = sign.LibraryPath;

                libPOU = new POUCodeLocTreeTableNode(this, libraryPath, strShortLibraryName, "Library", guidApp, _undoManager);

                if (sign.LibraryPath != libPOU.LongLibraryPath)
                {
                    System.Diagnostics.Debugger.Break();
                }

                _Children.Add(libPOU);
            }
            return libPOU;
        }

        /// <summary>
        /// For an application-level parent, the root's children are searched by key. For a library
        /// parent, only the children of the library node with the same path are searched. If
        /// nothing is found, a new node is created under the library node or under the root.
        /// </summary>
        private POUCodeLocTreeTableNode GetOrCreateParentPOU(ICompileContext12 cc, ISignature parentsign, Guid guidApp, IUndoManager4 undoManager)
        {
            POUCodeLocTreeTableNode parentPOU = null;
            foreach (POUCodeLocTreeTableNode parentPOUNode in _Children)
            {
                if (string.IsNullOrEmpty(parentsign.LibraryPath))
                {
                    //POU has no library path

                    if (parentPOUNode.MatchesSignatureId(parentsign))
                    {
                        parentPOU = parentPOUNode;
                    }
                }
                else
                {
                    //POU has a library path

                    if (parentPOUNode.SignatureLibraryPath == parentsign.LibraryPath)
                    {
                        foreach (POUCodeLocTreeTableNode POUNode in parentPOUNode._Children)
                        {
                            if (POUNode.MatchesSignatureId(parentsign))
                            {
                                parentPOU = POUNode;
                                break;
                            }
                        }
                    }
                }

                if (parentPOU != null)
                    break;
            }

            if (parentPOU == null)
            {
                if (!string.IsNullOrEmpty(parentsign.LibraryPath))
                {
                    //POU has a library path

                    POUCodeLocTreeTableNode libPOU = GetOrCreateLibPOU(cc, parentsign, guidApp, undoManager);

                    parentPOU = new POUCodeLocTreeTableNode(libPOU, parentsign, guidApp, _undoManager);
                    libPOU._Children.Add(parentPOU);
                }
                else
                {
                    //POU has no library path

                    parentPOU = new POUCodeLocTreeTableNode(this, parentsign, guidApp, _undoManager);
                    _Children.Add(parentPOU);
                }
            }
            return parentPOU;
        }

        /// <summary>
        /// A stored node matches when it belongs to the same application and has the same long
        /// library path, the same key and the same Implicit flag. A match that differs only in
        /// library version is first rewritten to the new path, reported, and then treated as the
        /// same node.
        /// </summary>
        private void SetStoredLocations(ICompileContext12 cc, ref LList<POUCodeLocTreeTableNode> liLocationChangedNodes)
        {
            foreach (POUCodeLocTreeTableNode changedNode in liLocationChangedNodes)
            {
                if (AppGuid != changedNode.AppGuid)
                    continue;

                bool bSameLibraryPath = LongLibraryPath == changedNode.LongLibraryPath;
                bool bSignId = MatchesSignatureId(changedNode);
                bool bSameImplicit = changedNode.Implicit == Implicit;
                bool bLibraryChanged = false;

                if (bSignId == false && MatchesSignatureIdExceptVersion(changedNode) == true)
                {
                    string strOldLibraryPath = changedNode.LongLibraryPath;
                    string strNewLibraryPath = LongLibraryPath;
                    string deviceName = DeviceName;
                    string applicationName = ApplicationName;

                    changedNode.UpdateLibraryPath(this);
                    bLibraryChanged = true;
                    POULocationMessage.ShowMessage(String.Format(Resources.POULocObject_Warning_LibraryVersionNotFound, changedNode.LongName, strOldLibraryPath, strNewLibraryPath, deviceName, applicationName), Severity.Warning);
                    bSignId = true;
                    bSameLibraryPath = true;
                }

                // Only the first matching stored node is applied, because each branch below ends
                // with a break. Its area replaces this node's area, and the node is no longer on
                // its default location.
                if (bSameLibraryPath && bSignId && bSameImplicit)
                {
                    changedNode._bIsUnclaimed = false;
                    ConfiguredAreaIndex = changedNode.ConfiguredAreaIndex;
                    _bUseDefaultLocation = false;

                    if (bLibraryChanged)
                    {
                        if (Model != null)
                            Model.RaiseChanged(changedNode);
                    }

                    // Implicit nodes take the area without any check of where their code currently
                    // lies.
                    if (Implicit)
                        break;

                    // No warning is shown when all code sits in exactly the configured area. For
                    // example, configured 2 with current [2] stays silent, while current [1, 2]
                    // warns with "area_2" against "area_1, area_2".
                    if (liCurrentAreaIndex.Count == 1 && liCurrentAreaIndex[0] == changedNode.ConfiguredAreaIndex)
                        break;
                    string strName = LongDisplayName;
                    string deviceName = DeviceName;
                    string applicationName = ApplicationName;
                    POULocationMessage.ShowMessage(String.Format(Resources.POULocObject_Warning_LocationMismatch, strName, changedNode.ConfiguredAreaIndexString, CurrentAreasString(), deviceName, applicationName), Severity.Warning);
                    break;
                }
            }

            // Recursion runs after this node's own match, so every descendant is also checked
            // against the full list.
            foreach (POUCodeLocTreeTableNode node in _Children)
            {
                node.SetStoredLocations(cc, ref liLocationChangedNodes);
            }
        }

        /// <summary>
        /// Adds "area_N" for each current area that is not yet in liAreas, so the caller's list
        /// stays free of duplicates.
        /// </summary>
        private void CurrentAreaIndexString(ref List<string> liAreas)
        {
            foreach (uint areaIndex in liCurrentAreaIndex)
            {
                string strAreaIndex = "area_" + areaIndex.ToString();
                if (!liAreas.Contains(strAreaIndex))
                {
                    liAreas.Add(strAreaIndex);
                }
            }
        }

        /// <summary>
        /// For example, areas [0, 3] give "area_0, area_3", and no areas give an empty string.
        /// </summary>
        public string CurrentAreasString()
        {
            List<string> liAreas = new List<string>();
            CurrentAreaIndexString(ref liAreas);

            return string.Join(", ", liAreas);
        }

        /// <summary>
        /// Counts by enumeration, so the result equals the number of entries in _Children.
        /// </summary>
        public int ChildCount
        {
            get
            {
                int iIndex = 0;

                foreach (POUCodeLocTreeTableNode POUNode in _Children)
                {
                    iIndex++;
                }

                return iIndex;
            }
        }

        /// <summary>
        /// Returns _Children[nIndex] for 0 to Count-1. A negative index never equals the counter,
        /// which starts at 0, so it yields null, as does an index past the end.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            if (nIndex < _Children.Count)
            {
                int iIndex = 0;

                for (int i = 0; i < _Children.Count; i++)
                {
                    if (iIndex == nIndex)
                    {
                        return _Children[i];
                    }
                    iIndex++;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns -1 for null, for a node of another type, or for a node that is not a direct
        /// child.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            if (node != null && _Children.Contains(node) == true && node is POUCodeLocTreeTableNode)
            {
                return _Children.IndexOf(node as POUCodeLocTreeTableNode);
            }
            return -1;
        }

        /// <summary>
        /// Column 0 gets a new data wrapper on each call. Column 3 is one-based with 0 meaning
        /// default, so area 2 shows 3. Column 4 shows the size, or an empty string when it is 0.
        /// Any other column gives an empty string.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            POUCodeLocNodeData nodeData = new POUCodeLocNodeData(this);
            object o = "";
            switch (nColumnIndex)
            {
                case 0:
                    return nodeData;
                case 1:
                    o = _strVisibleType;
                    break;
                case 2:
                    o = CurrentAreasString();
                    break;
                case 3:
                    if (UseDefaultLocation == true)
                    {
                        o = 0;
                    }
                    else
                    {
                        o = ((int)ConfiguredAreaIndex + 1);
                    }
                    break;
                case 4:
                    if (_uiSize != 0)
                    {
                        o = _uiSize;
                    }
                    else
                    {
                        o = "";
                    }
                    break;
            }
            return o;
        }

        public bool HasChildren
        {
            get
            {
                if (_Children.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only column 3, the configured area, is editable. The application-level SystemPOUs node
        /// is excluded because it has no library path.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case 3:
                    {
                        if (IsSystemPOU && string.IsNullOrEmpty(SignatureLibraryPath))
                        {
                            return false;
                        }
                        return true;
                    }
                default:
                    return false;
            }
        }

        public ITreeTableNode Parent
        {
            get
            {
                return _Parent;
            }
        }

        public POUCodeLocTreeTableNode POULocParent
        {
            get
            {
                return _Parent;
            }
        }

        /// <summary>
        /// The first SetValue call in a chain opens a compound action, and after Redo it closes the
        /// action and saves once. Child calls made while that action is open only add their own
        /// actions, so editing a subtree becomes one undo step.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            IUndoableAction action = new POUCodeLocTreeTableNodeAction_Set(this, nColumnIndex, value);

            if (_undoManager.InCompoundAction == false)
            {
                bEntryNode = true;
                _undoManager.BeginCompoundAction("All");
            }

            _undoManager.AddAction(action);
            action.Redo();

            if (bEntryNode == true)
            {
                _undoManager.EndCompoundAction();
                bEntryNode = false;
                Model.Editor.Save(true);
            }
        }

        /// <summary>
        /// A value of 0 takes the parent's area when the parent has one configured, and otherwise
        /// returns to the default. Any other value sets area value-1; for example, 3 gives area 2.
        /// The same value is then passed to each child, so a child given 0 inherits this node's new
        /// area.
        /// </summary>
        public void SetValueUndoable(int nColumnIndex, object value)
        {
            if (Convert.ToInt32(value) == 0)
            {
                if (POULocParent != null && POULocParent.UseDefaultLocation == false)
                {
                    _bUseDefaultLocation = POULocParent.UseDefaultLocation;
                    ConfiguredAreaIndex = POULocParent.ConfiguredAreaIndex;
                }
                else
                {
                    _bUseDefaultLocation = true;
                    ConfiguredAreaIndex = 0;
                }
            }
            else
            {
                _bUseDefaultLocation = false;
                ConfiguredAreaIndex = Convert.ToUInt32(value) - 1;
            }

            // This warning appears at most once per model, when the chosen area is one where this
            // node's code currently lies.
            if (liCurrentAreaIndex.Contains(ConfiguredAreaIndex) && !Model.bChangedWarningShown)
            {
                Model.bChangedWarningShown = true;

                POULocationMessage.ShowMessage(string.Format(Resources.POULocObject_Warning_LocationChanged), Severity.Warning);
            }

            foreach (POUCodeLocTreeTableNode child in _Children)
            {
                child.SetValue(nColumnIndex, value);
            }

            Model.RaiseChanged(this);
        }

        /// <summary>
        /// Does nothing when either index is at or beyond the child count.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            if ((nIndex1 < _Children.Count) && (nIndex2 < _Children.Count))
            {
                POUCodeLocTreeTableNode second = _Children[nIndex1];
                _Children[nIndex1] = _Children[nIndex2];
                _Children[nIndex2] = second;
            }
        }

        /// <summary>
        /// Uses a culture-sensitive comparison of the identifiable names. CreateTree relies on it
        /// to order the root's children.
        /// </summary>
        public override int CompareTo(object obj)
        {
            POUCodeLocTreeTableNode other = obj as POUCodeLocTreeTableNode;
            return string.Compare(IdentifyableName, other.IdentifyableName);
        }

        /// <summary>
        /// Builds a dot-separated path from the topmost ancestor down. For example, root "App",
        /// library "L" and node "F" give "App.L.F".
        /// </summary>
        private static string GetFullNodePath(POUCodeLocTreeTableNode node)
        {
            string strPath = "";

            if (node.Parent != null)
                strPath = GetFullNodePath(node._Parent) + ".";
            strPath = strPath + node._strName;

            return strPath;
        }

        /// <summary>
        /// Two nodes are equal when they have the same IdentifyableName and the same visible type.
        /// </summary>
        public bool Equals(POUCodeLocTreeTableNode other)
        {
            bool bIsEqual = true;

            bIsEqual &= MatchesSignatureId(other);

            if (_strVisibleType != other._strVisibleType)
                bIsEqual = false;

            return bIsEqual;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
