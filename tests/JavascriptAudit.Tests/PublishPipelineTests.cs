/*
 * Drives the three plug-ins through PublishPipeline as the CRM host would and checks what they
 * leave behind. Customization builds account customization XML from nested pieces. Publish seeds
 * the before text, registers the plug-ins in pipeline order and publishes the after text, then
 * hands back the one context that every step shared. Tests read the zipped exports and the publish
 * time from its SharedVariables, while Audits joins each created audit record with the notes that
 * point at it and renders one line per record.
 */
using System;
using System.Linq;
using System.Text;
using AlvoZa.Crm.JavascriptAudit.Common;
using CrmServer;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using Xunit;

namespace AlvoZa.Crm.JavascriptAudit.Tests
{
    /// <summary>
    /// Customization XML in the shape ImportExportXmlParser reads: one main form of account.
    /// </summary>
    public static class Customization
    {
        /// <summary>
        /// The entity is always account, with ObjectTypeCode 1 and one main form. Arguments are
        /// spliced in unescaped, so scripts and names must already be valid XML text.
        /// </summary>
        public static string Xml(string formEvents, params string[] tabs)
        {
            return "<ImportExportXml><Entities><Entity><EntityInfo><entity Name=\"account\"><ObjectTypeCode>1</ObjectTypeCode></entity></EntityInfo>" +
                   "<FormXml><forms><entity name=\"account\"><form type=\"main\"><events>" + formEvents + "</events><tabs>" +
                   string.Concat(tabs) + "</tabs></form></entity></forms></FormXml></Entity></Entities></ImportExportXml>";
        }

        public static string Tab(params string[] cells)
        {
            return "<tab><sections><section><rows><row>" + string.Concat(cells) + "</row></rows></section></sections></tab>";
        }

        /// <summary>
        /// The label description is the field name plus " label" and the control id is the field
        /// name, which is why ParserTests expects FieldName "name label".
        /// </summary>
        public static string Cell(string field, params string[] events)
        {
            return "<cell><labels><label description=\"" + field + " label\" /></labels><control id=\"" + field +
                   "\" /><events>" + string.Concat(events) + "</events></cell>";
        }

        /// <summary>
        /// active defaults to true and is written in lowercase.
        /// </summary>
        public static string Event(string name, string code, bool active = true)
        {
            return "<event name=\"" + name + "\" active=\"" + (active ? "true" : "false") + "\"><script>" + code + "</script></event>";
        }
    }

    /// <summary>
    /// The plug-ins run as CRM joins them: the pre-stage export, then the post-stage export and the audit.
    /// </summary>
    public class PublishPipelineTests
    {
        /// <summary>
        /// With * in allow, account is audited without being named.
        /// </summary>
        private const string AllowAll = "<config><allow>*</allow></config>";

        private static readonly string Before = Customization.Xml(Customization.Event("onload", "a()"));
        private static readonly string After = Customization.Xml(Customization.Event("onload", "b()"));

        /// <summary>
        /// The returned context is the one Publish created and gave to every step, so shared
        /// variables set in the pre-stage can still be read here.
        /// </summary>
        private static CrmService Publish(string config, string before, string after, out PluginExecutionContext context)
        {
            var service = new CrmService();
            service.PublishedCustomizations["account"] = before;
            var pipeline = new PublishPipeline(service);
            pipeline.RegisterPreStage(new RetrievePrePublishCustomizationPlugin());
            pipeline.RegisterPostStage(new RetrievePostPublishCustomizationPlugin());
            pipeline.RegisterPostStage(new JavascriptAuditPlugin(config, null));
            context = pipeline.Publish("account", after);
            return service;
        }

        private static string Unzip(object export)
        {
            // The shared variable holds the zip bytes from CrmService.Execute, and the text is
            // read back as UTF-8, the encoding Execute wrote.
            return ZipStreamHelper.ExtractTextFile((byte[]) export, Constants.CrmCustomizationFileName, Encoding.UTF8);
        }

        private static string Value(DynamicEntity record, string name)
        {
            // Single requires the attribute to appear exactly once. Picklist and boolean values go
            // through ToString, so option 1 reads "1" and true reads "True".
            return record.Properties.Single(p => p.Name == name) switch
            {
                StringProperty text => text.Value,
                PicklistProperty picklist => picklist.Value.Value.ToString(),
                CrmBooleanProperty boolean => boolean.Value.Value.ToString(),
                CrmDateTimeProperty date => date.Value.Value,
                _ => null
            };
        }

        /// <summary>
        /// Each audit record as "name; active formtype javascripttype publishedon; notes".
        /// </summary>
        private static string[] Audits(CrmService service)
        {
            var notes = service.Created.Select(c => c.Value).OfType<annotation>().ToList();
            return service.Created.Where(c => c.Value is DynamicEntity).Select(c =>
            {
                var record = (DynamicEntity) c.Value;
                Assert.Equal(Constants.JavascriptAuditEntity, record.Name);
                // A note belongs to a record when its objectid holds the id Create returned for
                // that record and both its objectid type and its objecttypecode equal the record's
                // entity name.
                var own = notes.Where(n => n.objectid.Value == c.Key && n.objectid.Type == record.Name &&
                                           n.objecttypecode.Value == record.Name);
                return Value(record, "ttp_name") + "; " + Value(record, "ttp_isactive") + " " + Value(record, "ttp_formtype") +
                       " " + Value(record, "ttp_javascripttype") + " " + Value(record, "ttp_publishedon") + "; " +
                       string.Join(" / ", own.Select(n => n.subject + ": " + n.notetext));
            }).ToArray();
        }

        [Fact]
        public void PrePublishCaptureKeepsTheCustomizationBeforeThePublishAndItsTime()
        {
            // Taken before the publish, so PublishedOn must lie between this moment and the time
            // of the check.
            var start = DateTime.Now;
            PluginExecutionContext context;
            Publish(AllowAll, Before, After, out context);

            // This is still Before even though After has been published by now, because the
            // pre-stage ran ahead of the swap.
            Assert.Equal(Before, Unzip(context.SharedVariables[Constants.PrePublishCustomization]));
            Assert.InRange((DateTime) context.SharedVariables[Constants.PublishedOn], start, DateTime.Now);
        }

        [Fact]
        public void PostPublishCaptureKeepsTheCustomizationAsPublished()
        {
            PluginExecutionContext context;
            Publish(AllowAll, Before, After, out context);

            Assert.Equal(After, Unzip(context.SharedVariables[Constants.PostPublishCustomization]));
        }

        [Fact]
        public void AuditRecordsEachChangedAddedAndRemovedScriptWithTwoNotes()
        {
            // From before to after: onload changes, onsave stays, name changes, fax goes, email
            // turns inactive with the same code, and phone is new.
            var before = Customization.Xml(
                Customization.Event("onload", "load1()") + Customization.Event("onsave", "save()"),
                Customization.Tab(Customization.Cell("name", Customization.Event("onchange", "name1()")),
                                  Customization.Cell("fax", Customization.Event("onchange", "fax()")),
                                  Customization.Cell("email", Customization.Event("onchange", "email()"))));
            var after = Customization.Xml(
                Customization.Event("onload", "load2()") + Customization.Event("onsave", "save()"),
                Customization.Tab(Customization.Cell("name", Customization.Event("onchange", "name2()")),
                                  Customization.Cell("email", Customization.Event("onchange", "email()", false)),
                                  Customization.Cell("phone", Customization.Event("onchange", "phone()"))));
            PluginExecutionContext context;
            var service = Publish("<config><allow>account</allow></config>", before, after, out context);

            var on = (DateTime) context.SharedVariables[Constants.PublishedOn];
            // The record name uses the default DateTime text, while ttp_publishedon uses the
            // sortable "s" form of the same instant.
            var at = " updated on " + on + "; ";
            var s = " " + on.ToString("s") + "; ";
            // The unchanged onsave gives no record. Formtype 1 is the main form; javascripttype 1
            // marks a form event and 2 a field event. Fax (removed) and email (deactivated) are
            // inactive, and a side with no script leaves its note text empty.
            Assert.Equal(new[]
            {
                "account Form script (onload)" + at + "True 1 1" + s + "Current Javascript: load2() / Previous Javascript: load1()",
                "account Field script (name - onchange)" + at + "True 1 2" + s + "Current Javascript: name2() / Previous Javascript: name1()",
                "account Field script (fax - onchange)" + at + "False 1 2" + s + "Current Javascript:  / Previous Javascript: fax()",
                "account Field script (email - onchange)" + at + "False 1 2" + s + "Current Javascript: email() / Previous Javascript: email()",
                "account Field script (phone - onchange)" + at + "True 1 2" + s + "Current Javascript: phone() / Previous Javascript: "
            }, Audits(service));
            // Five audit records plus two notes each make 15.
            Assert.Equal(15, service.Created.Count);
        }

        [Fact]
        public void AllowListDecidesWhichEntitiesAreAudited()
        {
            PluginExecutionContext context;
            // An allow list naming only contact creates nothing for account.
            Assert.Empty(Publish("<config><allow>contact</allow></config>", Before, After, out context).Created);
            Assert.Single(Audits(Publish(AllowAll, Before, After, out context)));
        }

        [Fact]
        public void NothingIsLoggedWhenEitherExportFailsToParse()
        {
            // A quickview form makes its export fail to parse, and a failure on either side stops
            // all logging.
            var unknownFormType = After.Replace("type=\"main\"", "type=\"quickview\"");
            PluginExecutionContext context;
            Assert.Empty(Publish(AllowAll, unknownFormType, After, out context).Created);
            Assert.Empty(Publish(AllowAll, Before, unknownFormType, out context).Created);
        }

        [Fact]
        public void PluginsDoNothingWithoutParameterXml()
        {
            PluginExecutionContext context;
            // With an empty config this publish already creates nothing; the audit plug-in is then
            // run again on a context with ParameterXml removed.
            var service = Publish("<config />", Before, After, out context);
            context.InputParameters.Properties.Clear();
            new JavascriptAuditPlugin(AllowAll, null).Execute(context);

            // A fresh context has no input parameters at all.
            var empty = new PluginExecutionContext(service);
            new RetrievePrePublishCustomizationPlugin().Execute(empty);
            new RetrievePostPublishCustomizationPlugin().Execute(empty);

            Assert.Empty(service.Created);
            // Neither retrieval plug-in stored anything without ParameterXml.
            Assert.Empty(empty.SharedVariables.Properties);
        }
    }
}
