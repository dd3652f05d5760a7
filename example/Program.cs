/*
 * Runs one publish of an entity's customization through PublishPipeline and prints what the audit
 * created. The BEFORE text is seeded as the published customization, and the pre-stage plug-in
 * runs while it is still in place. Publish then stores AFTER, and both post-stage plug-ins run on
 * the same context, the audit last. Notes print indented with their subject and text; every other
 * created record prints its name and each property value.
 */
using System;
using System.IO;
using AlvoZa.Crm.JavascriptAudit;
using CrmServer;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;

namespace AlvoZa.Crm.JavascriptAudit.Example
{
    /// <summary>
    /// Does the host's part: registers the three plug-ins on the publish pipeline, publishes AFTER
    /// over BEFORE for ENTITY and prints what the audit created.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly four arguments are needed; any other count prints the usage and exits with
            // 1.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: ENTITY BEFORE.xml AFTER.xml UNSECURE-CONFIG");
                return 1;
            }
            var service = new CrmService();
            // Must come before Publish, because the pre-stage export reads this entry and
            // CrmService.Execute looks it up by key.
            service.PublishedCustomizations[args[0]] = File.ReadAllText(args[1]);
            var pipeline = new PublishPipeline(service);
            pipeline.RegisterPreStage(new RetrievePrePublishCustomizationPlugin());
            pipeline.RegisterPostStage(new RetrievePostPublishCustomizationPlugin());
            // Registered after the post-publish retrieval, so it runs once both stages have run;
            // the fourth argument is its configuration string.
            pipeline.RegisterPostStage(new JavascriptAuditPlugin(args[3], null));
            pipeline.Publish(args[0], File.ReadAllText(args[2]));

            if (service.Created.Count == 0)
                Console.WriteLine("no audit records");
            foreach (var created in service.Created)
            {
                var note = created.Value as annotation;
                if (note != null)
                {
                    Console.WriteLine("  note {0}: {1}", note.subject, note.notetext);
                    continue;
                }
                var record = (DynamicEntity) created.Value;
                Console.WriteLine(record.Name);
                foreach (var property in record.Properties)
                    Console.WriteLine("  {0} = {1}", property.Name, ValueOf(property));
            }
            return 0;
        }

        /// <summary>
        /// Unwraps each property kind to a plain value: the option number of a picklist, the bool
        /// of a CrmBoolean and the string form of a CrmDateTime.
        /// </summary>
        private static object ValueOf(Property property)
        {
            if (property is StringProperty)
                return ((StringProperty) property).Value;
            if (property is PicklistProperty)
                return ((PicklistProperty) property).Value.Value;
            if (property is CrmBooleanProperty)
                return ((CrmBooleanProperty) property).Value.Value;
            return ((CrmDateTimeProperty) property).Value.Value;
        }
    }
}
