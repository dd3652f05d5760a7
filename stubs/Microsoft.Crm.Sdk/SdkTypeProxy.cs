// Stand-in of the CRM 4.0 SDK (Microsoft.Crm.SdkTypeProxy): only the types and members that the
// plug-ins call.
using Microsoft.Crm.Sdk;

namespace Microsoft.Crm.SdkTypeProxy
{
    /// <summary>
    /// Asks for the customizations that ParameterXml names, as a zip holding one file named
    /// EmbeddedFileName.
    /// </summary>
    public class ExportCompressedXmlRequest : Request
    {
        public string EmbeddedFileName { get; set; }
        public string ParameterXml { get; set; }
    }

    public class ExportCompressedXmlResponse : Response
    {
        /// <summary>
        /// The zip's bytes.
        /// </summary>
        public byte[] ExportCompressedXml { get; set; }
    }

    /// <summary>
    /// A note attached to a record.
    /// </summary>
    public class annotation : BusinessEntity
    {
        public string subject { get; set; }
        public string notetext { get; set; }
        public Lookup objectid { get; set; }
        public EntityNameReference objecttypecode { get; set; }
    }
}
