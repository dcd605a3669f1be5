using System;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceDatabase;
using PELTELOR.ElreVia.DeviceObject;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.EmbeddedRuntimeExtension.Tests
{
    /// <summary>
    /// A new primary project in the host stand-in: device, folder and one application with the
    /// areas 0 (default code area) to 2 located and the data area 3.
    /// </summary>
    internal class HostProject
    {
        public readonly Project Project;
        public readonly Guid DeviceGuid;
        public readonly Guid ApplicationGuid;
        public readonly ApplicationProgram Program;
        public readonly TargetSettings TargetSettings = new TargetSettings();

        public HostProject()
        {
            Messages.ClearMessages(POULocationMessageCategory.Singleton);
            Project = Get<ProjectManager>().CreateProject("/projects/Test.project");
            DeviceIdentification deviceId = new DeviceIdentification(4096, "Device" + Project.Handle, "1.0");
            TargetSettings.Values["runtime_identification\\version"] = "3.5.13.0";
            TargetSettings.Values["memory-layout\\code-segment-header-size"] = "112";
            Get<TargetSettingsManager>().SetTargetSettings(deviceId, TargetSettings);
            DeviceGuid = Objects.AddObject(Project.Handle, Guid.Empty, Guid.Empty, new DeviceObject.DeviceObject(deviceId), "Device");
            Guid folderGuid = Objects.AddObject(Project.Handle, DeviceGuid, Guid.Empty, new FolderObject(), "Plc Logic");
            ApplicationGuid = Objects.AddObject(Project.Handle, folderGuid, Guid.Empty, new ApplicationObject.ApplicationObject(), "Application");
            Project.ActiveApplication = ApplicationGuid;
            Program = Get<LanguageModelManager>().GetProgram(ApplicationGuid);
            Program.Areas.AddRange(new DataSegmentFlags[] { DataSegmentFlags.Code | DataSegmentFlags.Data | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Located, DataSegmentFlags.Code | DataSegmentFlags.Constant | DataSegmentFlags.Located, DataSegmentFlags.Data | DataSegmentFlags.Retain });
        }

        public static T Get<T>()
        {
            return ComponentModel.Singleton.GetSharedInstance<T>();
        }

        public static ObjectManager Objects
        {
            get { return Get<ObjectManager>(); }
        }

        public static MessageStorage Messages
        {
            get { return Get<MessageStorage>(); }
        }

        public static string[] MessageTexts(IMessageCategory category)
        {
            return Messages.GetMessages(category).Select(message => message.Text).ToArray();
        }

        /// <summary>
        /// Adds the POU location object under the device as the host's "Add Object" does.
        /// </summary>
        public Guid AddPOULocation()
        {
            IObjectFactory factory = Objects.GetObjectFactories(Project.Handle, DeviceGuid).Single();
            return Objects.AddObject(Project.Handle, DeviceGuid, factory);
        }

        public IEditorView Open(Guid objectGuid)
        {
            return Get<Frame>().OpenEditorView(Project.Handle, objectGuid);
        }

        public void Build()
        {
            Get<LanguageModelManager>().GenerateCode(ApplicationGuid, false, false);
        }

        /// <summary>
        /// The area that the build placed the signature's code in.
        /// </summary>
        public ushort CurrentArea(Signature sign)
        {
            ICompileContext12 context = (ICompileContext12)Get<LanguageModelManager>().GetCompileContext(ApplicationGuid);
            return context.GetCompiledPOUsToCompileEx().Single(cpou => cpou.SignatureId == sign.Id).CompiledCode.Location.Area;
        }
    }
}
