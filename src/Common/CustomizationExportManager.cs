using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Customization export manager
    /// </summary>
    public class CustomizationExportManager
    {
        /// <summary>
        /// Returns crm exported response... Compressed(zip).
        /// </summary>
        /// <param name="crmService"> crm service</param>
        /// <param name="entityName"> client entity name e.g. account, contact, ttp_customentity</param>
        /// <returns>compressed export response</returns>
        public ExportCompressedXmlResponse Export(ICrmService crmService, string entityName)
        {
            // The entity name is put into the template unescaped, so a name with XML characters
            // yields an invalid request.
            var exportCompressedDocument = new ExportCompressedXmlRequest
            {
                EmbeddedFileName = Constants.CrmCustomizationFileName,
                ParameterXml = string.Format(Constants.CrmExportParameterByEntityName, entityName)
            };
            // The response holds a zip archive with a single entry named by EmbeddedFileName.
            return (ExportCompressedXmlResponse) crmService.Execute(exportCompressedDocument);
        }
    }
}
