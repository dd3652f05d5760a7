/*
 * Runs before a publish and records what the publish will change: it notes the current local time,
 * exports the named entity's customizations as a compressed zip, and stores the bytes and the time
 * in the shared variables under the PrePublishCustomization and PublishedOn keys.
 * JavascriptAuditPlugin compares these bytes with the post-publish export and stamps each audit
 * record with this time.
 */
using System;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using AlvoZa.Crm.JavascriptAudit.Common;

namespace AlvoZa.Crm.JavascriptAudit
{
    /// <summary>
    /// Even Pre operation on Org: PublishAll
    /// </summary>
    public class RetrievePrePublishCustomizationPlugin : IPlugin
    {
        public void Execute(IPluginExecutionContext context)
        {
            // Taken first, so the recorded publish time is when this step started rather than when
            // the export finished.
            var timeStamp = DateTime.Now;
            var contextHelper = new ContextHelper(context);
            var service = contextHelper.CrmService;
            if (!context.InputParameters.Contains(Constants.ParameterXml))
                return;
            try
            {
                var parameterXml = context.InputParameters[Constants.ParameterXml].ToString();
                var parameterParser = new ParameterXmlParser(parameterXml);
                var entityName = parameterParser.EntityName;

                // get export xml
                var exportManager = new CustomizationExportManager();
                var exportResponse = exportManager.Export(service, entityName);
                if (context.SharedVariables.Contains(Constants.PrePublishCustomization))
                {
                    context.SharedVariables[Constants.PrePublishCustomization] = exportResponse.ExportCompressedXml;
                }
                else
                {
                    context.SharedVariables.Properties.Add(new PropertyBagEntry(Constants.PrePublishCustomization,
                                                                            exportResponse.ExportCompressedXml));
                }
                // Set only after the export succeeds; if the export throws, neither key is
                // written.
                if (context.SharedVariables.Contains(Constants.PublishedOn))
                {
                    context.SharedVariables[Constants.PublishedOn] = timeStamp;
                }
                else
                {
                    context.SharedVariables.Properties.Add(new PropertyBagEntry(Constants.PublishedOn, timeStamp));
                }
            }
            catch (Exception)
            {
                // ignored...
            }
        }
    }
}
