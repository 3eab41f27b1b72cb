namespace BrivoVia.Infrastructure.Common
{
    /// <summary>
    /// Conversions between the enums of the project tree and of the document framework.
    /// </summary>
    public static class EnumMappings
    {
        /// <summary>
        /// The document type whose editor factory opens an element of the project tree; folders
        /// and elements no editor opens give Unknown.
        /// </summary>
        public static DocumentType ProjectElementType2DocumentType(ProjectElementType elementType)
        {
            switch (elementType)
            {
                case ProjectElementType.DataMap:
                    return DocumentType.Mapping;
                case ProjectElementType.FunctionBlock:
                    return DocumentType.FunctionBlock;
                case ProjectElementType.ServiceContract:
                    return DocumentType.ServiceInterface;
                case ProjectElementType.ApplicationBlock:
                    return DocumentType.ApplicationBlock;
                case ProjectElementType.Device:
                    return DocumentType.Device;
                case ProjectElementType.RunEnvironment:
                    return DocumentType.RunEnvironment;
                case ProjectElementType.LuaLibrary:
                case ProjectElementType.Description:
                    return DocumentType.Text;
                default:
                    return DocumentType.Unknown;
            }
        }
    }
}
