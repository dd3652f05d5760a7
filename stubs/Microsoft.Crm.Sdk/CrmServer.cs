// Stand-in of the CRM server: it keeps the published customizations and the records created,
// and runs the publish pipeline's plug-in steps on one shared context.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;

namespace CrmServer
{
    /// <summary>
    /// The CRM service: exports an entity's published customizations and keeps what it is given
    /// to create.
    /// </summary>
    public class CrmService : ICrmService
    {
        public CrmService()
        {
            PublishedCustomizations = new Dictionary<string, string>();
            Created = new List<KeyValuePair<Guid, BusinessEntity>>();
        }

        /// <summary>
        /// Customization XML of each entity, by logical name.
        /// </summary>
        public Dictionary<string, string> PublishedCustomizations { get; private set; }

        /// <summary>
        /// Each created record with its new id, in order.
        /// </summary>
        public List<KeyValuePair<Guid, BusinessEntity>> Created { get; private set; }

        public Response Execute(Request request)
        {
            var export = (ExportCompressedXmlRequest) request;
            var entityName = XElement.Parse(export.ParameterXml).Descendants("entity").First().Value;
            var xml = Encoding.UTF8.GetBytes(PublishedCustomizations[entityName]);
            var zip = new MemoryStream();
            using (var zipStream = new ZipOutputStream(zip))
            {
                zipStream.PutNextEntry(new ZipEntry(export.EmbeddedFileName));
                zipStream.Write(xml, 0, xml.Length);
            }
            return new ExportCompressedXmlResponse { ExportCompressedXml = zip.ToArray() };
        }

        public Guid Create(BusinessEntity entity)
        {
            var id = Guid.NewGuid();
            Created.Add(new KeyValuePair<Guid, BusinessEntity>(id, entity));
            return id;
        }
    }

    public class MetadataService : IMetadataService
    {
    }

    /// <summary>
    /// The context of one message, handed to each of its plug-in steps.
    /// </summary>
    public class PluginExecutionContext : IPluginExecutionContext
    {
        private readonly ICrmService _crmService;

        public PluginExecutionContext(ICrmService crmService)
        {
            _crmService = crmService;
            InputParameters = new PropertyBag();
            SharedVariables = new PropertyBag();
        }

        public PropertyBag InputParameters { get; private set; }
        public PropertyBag SharedVariables { get; private set; }

        public ICrmService CreateCrmService(bool useSystemUser)
        {
            return _crmService;
        }

        public IMetadataService CreateMetadataService(bool useSystemUser)
        {
            return new MetadataService();
        }
    }

    /// <summary>
    /// The publish message: its pre-stage steps run before the new customization is published,
    /// its post-stage steps after, all on one context.
    /// </summary>
    public class PublishPipeline
    {
        private readonly List<IPlugin> _preStage = new List<IPlugin>();
        private readonly List<IPlugin> _postStage = new List<IPlugin>();
        private readonly CrmService _service;

        public PublishPipeline(CrmService service)
        {
            _service = service;
        }

        public void RegisterPreStage(IPlugin plugin)
        {
            _preStage.Add(plugin);
        }

        public void RegisterPostStage(IPlugin plugin)
        {
            _postStage.Add(plugin);
        }

        public PluginExecutionContext Publish(string entityName, string customizationXml)
        {
            var context = new PluginExecutionContext(_service);
            context.InputParameters["ParameterXml"] = string.Format(
                "<importexportxml><entities><entity>{0}</entity></entities><nodes /><securityroles /><workflows /><settings /></importexportxml>",
                entityName);
            _preStage.ForEach(plugin => plugin.Execute(context));
            _service.PublishedCustomizations[entityName] = customizationXml;
            _postStage.ForEach(plugin => plugin.Execute(context));
            return context;
        }
    }
}
