/*
 * Contract that resolves install locations: read-only folder and template paths, help and
 * description strings, two identity values, and lookups that lead from element types to files or
 * type names.
 */
using System.Collections.Generic;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IComponentResolver
    {
        string ProjectTemplatesFolder { get; }
        string ModuleTemplatesFolder { get; }
        string SamplesFolder { get; }
        string ReleaseFolder { get; }
        string BrivoViaLicenseFolder { get; }
        string TutorialFolder { get; }
        string StandardDataMapFolder { get; }
        string FbrtFbFolder { get; }
        string FzFbFolder { get; }
        string FzRuntimeFolder { get; }
        string RuntimesFolder { get; }
        string TemplateDevice { get; }
        string TemplateApplication { get; }
        string TemplateFunctionBlock { get; }
        string TemplateLuaLibrary { get; }
        string TemplateRunEnvironment { get; }
        string TemplateServiceContract { get; }
        string TemplateWebServer { get; }
        string TemplateMapping { get; }
        string AllTemplateFilesFolder { get; }
        string HelpURL { get; }
        string ProjectDescriptionFile { get; }
        string LocalAppFolder { get; }
        string DescriptionHome { get; }
        string DescriptionNotAvailable { get; }
        /// <summary>
        /// Both identity values come back as plain strings, not as typed keys.
        /// </summary>
        string GetWindowProductKey();
        string GetUUID();
        /// <summary>
        /// Pairs a type name with a ProjectElementType, such as FunctionBlock or DataMap, to find
        /// one file path.
        /// </summary>
        string GetFileForType(string typeName, ProjectElementType projectElementType);
        /// <summary>
        /// Returns the type names known for a single ProjectElementType.
        /// </summary>
        List<string> GetTypesForElement(ProjectElementType projectElementType);
        /// <summary>
        /// Returns data-map type names without needing an element type to be passed in.
        /// </summary>
        List<string> GetTypesForAllDataMaps();
    }
}
