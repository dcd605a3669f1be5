// Stand-in for the host environment: the language model and the compiler. It holds each
// application's program as the user wrote it, builds it into a compile context and places its code
// in the memory areas that the memory allocation callbacks choose.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using ComponentModelHost = PELTELOR.ElreVia.Core.ComponentModel.ComponentModel;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>
    /// Kinds of POU. 187 is the method, whose units are grouped under their parent's row.
    /// </summary>
    public enum Operator
    {
        Program = 1,
        Function = 2,
        FBType = 3,
        Class = 4,
        Interface = 5,
        Parameter = 6,
        FBInstance = 7,
        Method = 187
    }

    [Flags]
    public enum DataSegmentFlags
    {
        Code = 0x1,
        Data = 0x2,
        Constant = 0x4,
        Retain = 0x8,
        Located = 0x10
    }

    [Flags]
    public enum SignatureFlag
    {
        Data = 0x1,
        Protected = 0x2
    }

    [Flags]
    public enum GUIHidingFlags
    {
        All = 0x1
    }

    public enum TokenType
    {
        Identifier
    }

    public static class CGConstants
    {
        public const string TRG_MOTOROLABYTEORDER = "codegenerator\\motorola-byteorder";
    }

    public interface IToken
    {
    }

    public interface IScanner
    {
        /// <summary>
        /// The length of the token of that type at the start of the text, 0 when there is none.
        /// </summary>
        int Match(TokenType type, bool bWholeText, out IToken token);
    }

    public interface ISignature
    {
        string Name { get; }

        string OrgName { get; }

        string LibraryPath { get; }

        int ParentSignatureId { get; }

        Operator POUType { get; }

        bool HasAttribute(string stAttribute);

        bool GetFlag(SignatureFlag flag);
    }

    public interface ISignature3 : ISignature
    {
    }

    public interface IVariable3
    {
    }

    public interface IArea
    {
        ushort Index { get; }

        DataSegmentFlags Flags { get; }
    }

    public interface IDataManager2
    {
        int AreaCount { get; }

        IArea[] Areas { get; }
    }

    public interface ICodeLocation
    {
        ushort Area { get; }
    }

    public interface ICompiledCode
    {
        long CodeSize { get; }

        ICodeLocation Location { get; }
    }

    public interface ICompiledPOU4
    {
        int SignatureId { get; }

        ICompiledCode CompiledCode { get; }
    }

    public interface IExternalReference
    {
        string Name { get; }
    }

    public interface ICompileContext
    {
        ISignature GetSignatureById(int nId);
    }

    public interface ICompileContext6 : ICompileContext
    {
        Guid ApplicationGuid { get; }
    }

    public interface ICompileContext12 : ICompileContext6
    {
        ISignature[] AllSignatures { get; }

        IDataManager2 GetDataManager();

        ICompiledPOU4[] GetCompiledPOUsToCompileEx();
    }

    public interface IMemoryAllocationCallback
    {
        void OnBeforeCodeAllocation(List<ICompiledPOU4> cpous, ICompileContext6 comcon);
    }

    public interface IMemoryAllocationCallbackEmbedded
    {
        DataSegmentFlags GetDataSegmentFlagForCode(ICompiledPOU4 cpou, ISignature3 sign, ICompileContext6 comcon, DataSegmentFlags dsDefault);

        int GlobalCodeReserve(ICompileContext12 comcon);
    }

    public class CompileEventArgs : EventArgs
    {
        public CompileEventArgs(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
        }

        public Guid ApplicationGuid { get; private set; }
    }

    public delegate void CompileEventHandler(object sender, CompileEventArgs e);

    public interface IBuildProperty3
    {
    }

    public interface ICompilerVersionManager6
    {
    }

    public interface ILanguageModelManager28
    {
        event CompileEventHandler BeforeCompile;

        event CompileEventHandler AfterGenerateCode;

        event EventHandler AfterClearAll;

        event EventHandler AfterLazyLibraryLoad;

        IScanner CreateScanner(string stText, bool b1, bool b2, bool b3, bool b4);

        ICompileContext GetCompileContext(Guid applicationGuid);

        bool IsHiddenSignature(ISignature sign, GUIHidingFlags flags);

        IExternalReference[] GetExternalReferences(ICompileContext12 comcon, bool bAll);

        void GenerateCode(Guid applicationGuid, bool b1, bool b2);
    }

    /// <summary>
    /// A signature of the user's program.
    /// </summary>
    public class Signature : ISignature3
    {
        public Signature(int nId, string stName, Operator pouType)
        {
            Id = nId;
            OrgName = stName;
            POUType = pouType;
            LibraryPath = "";
            ParentSignatureId = -1;
            Attributes = new List<string>();
        }

        public int Id { get; private set; }

        public string Name
        {
            get { return OrgName; }
        }

        public string OrgName { get; private set; }

        public string LibraryPath { get; set; }

        public int ParentSignatureId { get; set; }

        public Operator POUType { get; private set; }

        public List<string> Attributes { get; private set; }

        public SignatureFlag Flags { get; set; }

        public bool Hidden { get; set; }

        public bool HasAttribute(string stAttribute)
        {
            return Attributes.Contains(stAttribute);
        }

        public bool GetFlag(SignatureFlag flag)
        {
            return (Flags & flag) != 0;
        }
    }

    /// <summary>
    /// An application's program: signatures, code units, memory areas and external references.
    /// </summary>
    public class ApplicationProgram
    {
        public readonly List<Signature> Signatures = new List<Signature>();
        public readonly List<KeyValuePair<Signature, long>> CodeUnits = new List<KeyValuePair<Signature, long>>();
        public readonly List<DataSegmentFlags> Areas = new List<DataSegmentFlags>();
        public readonly List<string> ExternalReferences = new List<string>();

        public Signature AddSignature(string stName, Operator pouType, Signature parent = null, string stLibraryPath = "")
        {
            Signature sign = new Signature(Signatures.Count + 1, stName, pouType);
            sign.ParentSignatureId = parent == null ? -1 : parent.Id;
            sign.LibraryPath = stLibraryPath;
            Signatures.Add(sign);
            return sign;
        }

        public void AddCodeUnit(Signature sign, long nCodeSize)
        {
            CodeUnits.Add(new KeyValuePair<Signature, long>(sign, nCodeSize));
        }
    }

    /// <summary>
    /// The language model manager and compiler.
    /// </summary>
    [TypeGuid("{3D4E5F60-7182-4934-A5B6-C7D8E9F0A1B2}")]
    public class LanguageModelManager : ILanguageModelManager28
    {
        private readonly Dictionary<Guid, ApplicationProgram> _dictPrograms = new Dictionary<Guid, ApplicationProgram>();
        private readonly Dictionary<Guid, CompileContext> _dictCompileContexts = new Dictionary<Guid, CompileContext>();

        public event CompileEventHandler BeforeCompile;

        public event CompileEventHandler AfterGenerateCode;

        public event EventHandler AfterClearAll;

        public event EventHandler AfterLazyLibraryLoad;

        /// <summary>
        /// The program of the application, empty until the user writes it.
        /// </summary>
        public ApplicationProgram GetProgram(Guid applicationGuid)
        {
            ApplicationProgram program;
            if (!_dictPrograms.TryGetValue(applicationGuid, out program))
            {
                program = new ApplicationProgram();
                _dictPrograms.Add(applicationGuid, program);
            }
            return program;
        }

        public IScanner CreateScanner(string stText, bool b1, bool b2, bool b3, bool b4)
        {
            return new Scanner(stText);
        }

        public ICompileContext GetCompileContext(Guid applicationGuid)
        {
            CompileContext context;
            _dictCompileContexts.TryGetValue(applicationGuid, out context);
            return context;
        }

        public bool IsHiddenSignature(ISignature sign, GUIHidingFlags flags)
        {
            Signature signature = sign as Signature;
            return signature != null && signature.Hidden;
        }

        public IExternalReference[] GetExternalReferences(ICompileContext12 comcon, bool bAll)
        {
            return ((CompileContext)comcon).ExternalReferences;
        }

        /// <summary>
        /// Builds the application from what the open editors save: every code unit is placed in the first area whose flags equal
        /// the flags that the memory allocation callbacks answer, else in the default code area
        /// (the first area that holds code), and the global code reserve is posted as a build
        /// message that replaces the last build's.
        /// </summary>
        public void GenerateCode(Guid applicationGuid, bool b1, bool b2)
        {
            MessageStorage storage = ComponentModelHost.Singleton.GetSharedInstance<MessageStorage>();
            storage.ClearMessages(BuildMessageCategory.Singleton);
            ComponentModelHost.Singleton.GetSharedInstance<Views.Frame>().SaveEditors();
            if (BeforeCompile != null)
            {
                BeforeCompile(this, new CompileEventArgs(applicationGuid));
            }
            CompileContext context = new CompileContext(applicationGuid, GetProgram(applicationGuid));
            _dictCompileContexts[applicationGuid] = context;

            IMemoryAllocationCallback[] aCallbacks = ComponentModelHost.Singleton.CreateInstances<IMemoryAllocationCallback>();
            List<ICompiledPOU4> liCompiledPOUs = context.GetCompiledPOUsToCompileEx().ToList();
            foreach (IMemoryAllocationCallback callback in aCallbacks)
            {
                callback.OnBeforeCodeAllocation(liCompiledPOUs, context);
            }

            IArea defaultArea = context.DataManager.Areas.First(area => (area.Flags & DataSegmentFlags.Code) != 0);
            foreach (CompiledPOU cpou in liCompiledPOUs)
            {
                DataSegmentFlags flags = defaultArea.Flags;
                foreach (IMemoryAllocationCallbackEmbedded callback in aCallbacks.OfType<IMemoryAllocationCallbackEmbedded>())
                {
                    flags = callback.GetDataSegmentFlagForCode(cpou, (ISignature3)context.GetSignatureById(cpou.SignatureId), context, flags);
                }
                IArea area = context.DataManager.Areas.FirstOrDefault(a => a.Flags == flags) ?? defaultArea;
                cpou.Code.Location = new CodeLocation(area.Index);
            }

            int nReserve = 0;
            foreach (IMemoryAllocationCallbackEmbedded callback in aCallbacks.OfType<IMemoryAllocationCallbackEmbedded>())
            {
                nReserve += callback.GlobalCodeReserve(context);
            }
            storage.AddMessage(BuildMessageCategory.Singleton, new HostMessage(string.Format("Global code reserve: {0} bytes", nReserve), Severity.Information));

            if (AfterGenerateCode != null)
            {
                AfterGenerateCode(this, new CompileEventArgs(applicationGuid));
            }
        }

        /// <summary>
        /// Drops the application's compile information.
        /// </summary>
        public void ClearAll(Guid applicationGuid)
        {
            _dictCompileContexts.Remove(applicationGuid);
            if (AfterClearAll != null)
            {
                AfterClearAll(this, EventArgs.Empty);
            }
        }

        private class Scanner : IScanner
        {
            private readonly string _stText;

            public Scanner(string stText)
            {
                _stText = stText ?? "";
            }

            public int Match(TokenType type, bool bWholeText, out IToken token)
            {
                token = null;
                int nLength = 0;
                if (type == TokenType.Identifier && _stText.Length > 0 && (char.IsLetter(_stText[0]) || _stText[0] == '_'))
                {
                    nLength = 1;
                    while (nLength < _stText.Length && (char.IsLetterOrDigit(_stText[nLength]) || _stText[nLength] == '_'))
                    {
                        nLength++;
                    }
                }
                if (nLength == 0 || (bWholeText && nLength != _stText.Length))
                {
                    return 0;
                }
                token = new Token();
                return nLength;
            }
        }

        private class Token : IToken
        {
        }

        private class Area : IArea
        {
            public Area(ushort nIndex, DataSegmentFlags flags)
            {
                Index = nIndex;
                Flags = flags;
            }

            public ushort Index { get; private set; }

            public DataSegmentFlags Flags { get; private set; }
        }

        private class DataManager : IDataManager2
        {
            public DataManager(IArea[] aAreas)
            {
                Areas = aAreas;
            }

            public int AreaCount
            {
                get { return Areas.Length; }
            }

            public IArea[] Areas { get; private set; }
        }

        private class CodeLocation : ICodeLocation
        {
            public CodeLocation(ushort nArea)
            {
                Area = nArea;
            }

            public ushort Area { get; private set; }
        }

        private class CompiledCode : ICompiledCode
        {
            public long CodeSize { get; set; }

            public ICodeLocation Location { get; set; }
        }

        private class CompiledPOU : ICompiledPOU4
        {
            public int SignatureId { get; set; }

            public CompiledCode Code { get; set; }

            public ICompiledCode CompiledCode
            {
                get { return Code; }
            }
        }

        private class ExternalReference : IExternalReference
        {
            public ExternalReference(string stName)
            {
                Name = stName;
            }

            public string Name { get; private set; }
        }

        private class CompileContext : ICompileContext12
        {
            private readonly Dictionary<int, Signature> _dictSignatures;
            private readonly ICompiledPOU4[] _aCompiledPOUs;

            public CompileContext(Guid applicationGuid, ApplicationProgram program)
            {
                ApplicationGuid = applicationGuid;
                _dictSignatures = program.Signatures.ToDictionary(sign => sign.Id);
                _aCompiledPOUs = program.CodeUnits.Select(unit => (ICompiledPOU4)new CompiledPOU { SignatureId = unit.Key.Id, Code = new CompiledCode { CodeSize = unit.Value } }).ToArray();
                DataManager = new DataManager(program.Areas.Select((flags, nIndex) => (IArea)new Area((ushort)nIndex, flags)).ToArray());
                ExternalReferences = program.ExternalReferences.Select(stName => (IExternalReference)new ExternalReference(stName)).ToArray();
            }

            public Guid ApplicationGuid { get; private set; }

            public DataManager DataManager { get; private set; }

            public IExternalReference[] ExternalReferences { get; private set; }

            public ISignature[] AllSignatures
            {
                get { return _dictSignatures.Values.ToArray<ISignature>(); }
            }

            public ISignature GetSignatureById(int nId)
            {
                Signature sign;
                _dictSignatures.TryGetValue(nId, out sign);
                return sign;
            }

            public IDataManager2 GetDataManager()
            {
                return DataManager;
            }

            public ICompiledPOU4[] GetCompiledPOUsToCompileEx()
            {
                return _aCompiledPOUs;
            }
        }
    }
}
