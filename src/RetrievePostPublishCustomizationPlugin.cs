/*
 * Runs after a publish: reads the entity name from the request's ParameterXml, exports that
 * entity's customizations as a compressed zip through CustomizationExportManager, and puts the
 * resulting bytes in the shared variables under the PostPublishCustomization key.
 * JavascriptAuditPlugin later reads these bytes together with the pre-publish copy to find script
 * changes.
 */
using System;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using AlvoZa.Crm.JavascriptAudit.Common;

namespace AlvoZa.Crm.JavascriptAudit
{
    /// <summary>
    /// Event Post operation on Org: PublishAll
    /// </summary>
    public class RetrievePostPublishCustomizationPlugin : IPlugin
    {
        public void Execute(IPluginExecutionContext context)
        {
            var contextHelper = new ContextHelper(context);
            var service = contextHelper.CrmService;

            if (!context.InputParameters.Contains(Constants.ParameterXml))
                return;
            try
            {
                var parameterXml = context.InputParameters[Constants.ParameterXml].ToString();
                var parameterParser = new ParameterXmlParser(parameterXml);
                // When the parameter xml does not parse, EntityName stays null and the export is
                // still attempted with an empty entity element.
                var entityName = parameterParser.EntityName;

                // get export xml
                var exportManager = new CustomizationExportManager();
                var exportResponse = exportManager.Export(service, entityName);
                // An existing entry is replaced, so only the newest export stays under the key.
                if (context.SharedVariables.Contains(Constants.PostPublishCustomization))
                {
                    context.SharedVariables[Constants.PostPublishCustomization] = exportResponse.ExportCompressedXml;
                }
                else
                {
                    context.SharedVariables.Properties.Add(new PropertyBagEntry(Constants.PostPublishCustomization,
                                                                            exportResponse.ExportCompressedXml));
                }
            }
            catch (Exception)
            {
                // ignored...
            }
        }
    }
}
