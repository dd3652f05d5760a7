using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using AlvoZa.Crm.JavascriptAudit.Common;

namespace AlvoZa.Crm.JavascriptAudit
{
    #region :: JavascriptAuditPlugin ::

    /// <summary>
    /// Javascript Audit Crm Plugin. Logs if there is any difference between javascript code onForm and onField level, before and after publish.
    /// !!! Crm Plugin.
    /// </summary>
    public class JavascriptAuditPlugin : IPlugin
    {
        #region :: Private variables ::

        /// <summary>
        /// Entities on which we are allowed to detect published javascript changes
        /// </summary>
        private readonly List<string> allowableEntities;

        /// <summary>
        /// entities not specified - so log all..
        /// </summary>
        private readonly bool allowAllEntities;

        #endregion :: Private variables ::

        #region :: Constructor ::

        /// <summary>
        /// Contructor with overloads.
        /// </summary>
        /// <param name="unsecure">unsecure</param>
        /// <param name="secure">secure</param>
        public JavascriptAuditPlugin(string unsecure, string secure)
        {
            // The list is always created, so IsEntityAllowed can call Contains even when the
            // configuration names no entity.
            allowableEntities = new List<string>();
            // The unsecure configuration must be well-formed XML; a null or malformed string makes
            // the constructor throw.
            var xmlParameters = XElement.Parse(unsecure);
            // Fetch all entities to allow logging.
            var allEntities = xmlParameters.Descendants("allow");
            // Descendants never returns null, so this check never fails; with no allow elements
            // nothing is allowed unless '*' is given.
            if (allEntities != null)
            {
                foreach (var element in allEntities)
                {
                    // '*' means the plugin will log any javascript change... on any entity.
                    if (element.Value.Equals("*"))
                    {
                        // Returning at the first '*' drops any entities listed before it and skips
                        // those after it, so a '*' anywhere opens auditing to every entity.
                        allowAllEntities = true;
                        allowableEntities.Clear();
                        return;
                    }
                    // Add entities to allow
                    allowableEntities.Add(element.Value);
                }
            }
        }

        #endregion :: Constructor ::

        #region :: Public Methods ::

        /// <summary>
        /// Plugin Execution Method.
        /// Compares preCustomization and postCustomization files and log any javascript difference into CRM.
        /// </summary>
        /// <param name="context">context</param>
        public void Execute(IPluginExecutionContext context)
        {
            // Return if not defined.
            if (!context.InputParameters.Contains(Constants.ParameterXml))
                return;
            // Parameter has the entity name inside, we need to get it and continue usual execution.
            var parameterXml = context.InputParameters[Constants.ParameterXml].ToString();
            // A parse failure is not checked here; EntityName stays null and IsEntityAllowed then
            // rejects it unless '*' was configured.
            var parameterParser = new ParameterXmlParser(parameterXml);
            // If the parse goes wrong, do nothing and continue standard execution.
            var entityName = parameterParser.EntityName;
            if (!IsEntityAllowed(entityName))
                return;
            // All fine so far....
            var contextHelper = new ContextHelper(context);
            // The service is created with true, so the audit records are written under the system
            // user and not the publishing user.
            var service = contextHelper.CrmService;

            // Both exports must already be in the shared variables; if either plugin step failed
            // or did not run, nothing is compared or logged.
            if (context.SharedVariables.Contains(Constants.PrePublishCustomization) &&
                context.SharedVariables.Contains(Constants.PostPublishCustomization))
            {
                try
                {
                    // The casts and the PublishedOn read throw on a missing or wrongly typed
                    // entry, and the catch below swallows it so publishing still goes on.
                    var preFile = (byte[]) context.SharedVariables[Constants.PrePublishCustomization];
                    var postFile = (byte[]) context.SharedVariables[Constants.PostPublishCustomization];
                    // The publish time is handed to the compare, which copies it into every audit
                    // record; CRM shares this instance between publishes running at once.
                    var publishedOn = (DateTime) context.SharedVariables[Constants.PublishedOn];
                    CompareJavascript(service, preFile, postFile, publishedOn);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion :: Public Methods ::

        #region :: Private / Protected methods ::

        /// <summary>
        /// Returns true is the entity is allowed.
        /// </summary>
        /// <param name="entityName">entity name</param>
        /// <returns>true if allowed to log</returns>
        private bool IsEntityAllowed(string entityName)
        {
            // The match is case sensitive, so the names in the allow list must match the casing of
            // the entity name in ParameterXml.
            return allowAllEntities || allowableEntities.Contains(entityName);
        }

        #region :: Compare Apis ::

        /// <summary>
        /// Compares two files i.e. pre publish customization file and post publish customization file.
        /// </summary>
        /// <param name="crmService"> crm service.</param>
        /// <param name="preCustomizationFile">pre customization file.</param>
        /// <param name="postCustomizationFile"> post customization file.</param>
        /// <param name="publishedOn">time when the customization was published.</param>
        private void CompareJavascript(ICrmService crmService, byte[] preCustomizationFile, byte[] postCustomizationFile, DateTime publishedOn)
        {
            // Log overwrites the file on every call, so only the last message survives.
            Log("About to compare");
            var preXmlString = ZipStreamHelper.ExtractTextFile(preCustomizationFile, Constants.CrmCustomizationFileName,
                                                               System.Text.Encoding.UTF8);
            // Either export failing to parse ends the compare with no records, since a one-sided
            // comparison would report every script as added or removed.
            var preXmlParser = new ImportExportXmlParser(preXmlString);
            if (!preXmlParser.IsSuccess)
                return;

            var postXmlString = ZipStreamHelper.ExtractTextFile(postCustomizationFile, Constants.CrmCustomizationFileName,
                                                                System.Text.Encoding.UTF8);
            var postXmlParser = new ImportExportXmlParser(postXmlString);
            if (!postXmlParser.IsSuccess)
                return;

            var preJavascripts = preXmlParser.Javascripts;
            var postJavascripts = postXmlParser.Javascripts;

            var logList = new List<JavascriptAuditLog>();

            // Each pre-publish script is matched to a post-publish script by entity, form type,
            // script type, event and field, as JavascriptEvent.Equals defines.
            if (!preJavascripts.IsNullOrEmpty())
            {
                // Searching for javascript inside preXmlPArser.Javascripts if there is a match based on Equals method
                // If there is no match, then javascript changed, else it's the same JavaScript.
                foreach (var preJavascript in preJavascripts)
                {
                    JavascriptEvent post = null;
                    if (!postJavascripts.IsNullOrEmpty())
                    {
                        // With duplicate keys only the first match is paired; the next duplicate
                        // pairs with the next one left, because the matched item is removed below.
                        post = postJavascripts.FirstOrDefault(i => i.Equals(preJavascript));
                    }
                    var jsAuditLog = new JavascriptAuditLog
                                         {
                                             EntityName = preJavascript.EntityName,
                                             EventName = preJavascript.EventName,
                                             FieldLogicalName = preJavascript.FieldLogicalName,
                                             FieldName = preJavascript.FieldName,
                                             FormType = preJavascript.FormType,
                                             IsActive = preJavascript.IsActive,
                                             JavascriptType = preJavascript.JavascriptType,
                                             PreJavascriptCode = preJavascript.JavascriptCode,
                                             PublishedOn = publishedOn
                                         };
                    // Only add in list if there is a difference.
                    if (post != null)
                    {
                        // Remove so that Only new items remian in the list.
                        postJavascripts.Remove(post);
                        // A record is skipped only when both the code and the active flag are the
                        // same; a change in either one is logged.
                        if (post.JavascriptCode.Equals(preJavascript.JavascriptCode))
                        {
                            if (post.IsActive.Equals(preJavascript.IsActive))
                            {
                                continue;
                            }
                        }
                        // There is a javascript change that need to be logged.
                        jsAuditLog.PostJavascriptCode = post.JavascriptCode;
                        // For a changed script IsActive holds the new state and both code versions
                        // are kept, giving the old and new notes.
                        jsAuditLog.IsActive = post.IsActive;
                    }
                    else
                    {
                        // A script found only before the publish is logged as inactive with no
                        // post code, which marks it as removed.
                        jsAuditLog.IsActive = false;
                    }
                    // There is a change in javascript log it...
                    logList.Add(jsAuditLog);
                }
            }

            // Any new javascript in the list just log..
            if (!postJavascripts.IsNullOrEmpty())
            {
                // After the first loop removed every matched item, only scripts added by this
                // publish remain here, and they are logged with post code only.
                foreach (var post in postJavascripts)
                {
                    var jsAuditLog = new JavascriptAuditLog
                    {
                        EntityName = post.EntityName,
                        EventName = post.EventName,
                        FieldLogicalName = post.FieldLogicalName,
                        FieldName = post.FieldName,
                        FormType = post.FormType,
                        IsActive = post.IsActive,
                        JavascriptType = post.JavascriptType,
                        PostJavascriptCode = post.JavascriptCode,
                        PublishedOn = publishedOn
                    };
                    logList.Add(jsAuditLog);
                }
            }
            // Post changes to CRM.
            SaveJavascriptAuditLogs(crmService, logList);
        }
        #endregion :: Compare Apis ::

        #region :: Saving in CRM ::
        /// <summary>
        /// Save in Crm
        /// </summary>
        /// <param name="crmService">crmservice</param>
        /// <param name="jsAuditLogs">audit entries</param>
        private static void SaveJavascriptAuditLogs(ICrmService crmService, IEnumerable<JavascriptAuditLog> jsAuditLogs)
        {
            // An empty list returns without touching the service.
            if (jsAuditLogs.IsNullOrEmpty())
                return;
            // Each record is saved on its own, so one failed create does not stop the rest.
            foreach (var log in jsAuditLogs)
            {
                try
                {
                    var de = new DynamicEntity(Constants.JavascriptAuditEntity)
                                 {
                                     Properties = new PropertyCollection()
                                 };
                    // Norm turns null into an empty string so every text attribute is always set.
                    de.Properties.Add(new StringProperty("ttp_entityname", log.EntityName.Norm()));
                    de.Properties.Add(new StringProperty("ttp_eventname", log.EventName.Norm()));
                    de.Properties.Add(new StringProperty("ttp_fieldlogicalname", log.FieldLogicalName.Norm()));
                    de.Properties.Add(new StringProperty("ttp_fieldname", log.FieldName.Norm()));
                    // The picklist values are the enum numbers, e.g. Main is 1 and Field is 2, so
                    // the option values of the audit entity must match them.
                    de.Properties.Add(new PicklistProperty("ttp_formtype", new Picklist((int) log.FormType)));
                    de.Properties.Add(new CrmBooleanProperty("ttp_isactive", new CrmBoolean(log.IsActive)));
                    de.Properties.Add(new PicklistProperty("ttp_javascripttype", new Picklist((int)log.JavascriptType)));
                    // The "s" format gives a sortable local time without a zone, e.g.
                    // 2010-03-01T14:05:00.
                    de.Properties.Add(new CrmDateTimeProperty("ttp_publishedon", new CrmDateTime(log.PublishedOn.ToString("s"))));
                    if (log.JavascriptType == JavascriptTypes.Form)
                        de.Properties.Add(new StringProperty("ttp_name", String.Format("{0} Form script ({1}) updated on {2}", log.EntityName, log.EventName, log.PublishedOn)));
                    else
                        de.Properties.Add(new StringProperty("ttp_name", String.Format("{0} Field script ({1} - {2}) updated on {3}", log.EntityName, log.FieldLogicalName, log.EventName, log.PublishedOn)));
                    // The record id is needed to attach both notes, so the notes can only be
                    // created after this.
                    var id = crmService.Create(de);
                    var currentNote = new annotation
                                      {
                                          subject = "Current Javascript",
                                          notetext = log.PostJavascriptCode,
                                          objectid = new Lookup(Constants.JavascriptAuditEntity, id),
                                          objecttypecode = new EntityNameReference(Constants.JavascriptAuditEntity),
                                      };
                    var previousNote = new annotation
                                       {
                                           subject = "Previous Javascript",
                                           notetext = log.PreJavascriptCode,
                                           objectid = new Lookup(Constants.JavascriptAuditEntity, id),
                                           objecttypecode = new EntityNameReference(Constants.JavascriptAuditEntity),
                                       };
                    crmService.Create(currentNote);
                    crmService.Create(previousNote);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion :: Saving in CRM ::

        /// <summary>
        /// How to view logs on your server..
        /// </summary>
        /// <param name="logMessage">This is the message that will be put into a file for viewing, in this case: c:\Windows\temp\result.txt</param>
        private void Log(string logMessage)
        {
            // WriteAllText replaces the whole file, so it holds a single line and not a running
            // log.
            System.IO.File.WriteAllText(@"C:\Windows\temp\result.txt", (logMessage + Environment.NewLine));
        }

        #endregion :: Private / Protected methods ::
    }
    #endregion :: JavascriptAuditPlugin ::
}
