using System;
using System.Collections.Generic;
using System.Xml;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// The customization.xml file structure: 
    /// The customization.xml will have EntityInfo, centrainly no code in it, IGNORE it.
    /// All the javascript code is found on FormXml. </keyPoint> .
    /// Structure of CrmField:
    /// -- EntityInfo node: entity node or multiple entity nodes = entity name and object type code.
    /// -- FormXml node:
    ///     --- this node contains of entity nodes
    ///     --- these entity nodes will have forms (all type, associated view, quick view... etc)
    ///     --- forms will have a type attribute: type= main, type = mobile, type= quickview.
    ///     -- main (form level javascript): hence, this javascript will be executed on open, save, save and close etc.
    ///     -----------------------------------------------------
    ///     -- tabs-> sections-> rows-> cells-> labels, control (some properties), events (event properties javascript..)
    ///     -- this is Field level javascript i.e. event on individual field (crm standard notion)
    ///
    /// </summary>
    public class ImportExportXmlParser
    {
        /// <summary>
        /// Parser constructor.
        /// </summary>
        /// <param name="xml">import export xml content</param>
        public ImportExportXmlParser(string xml)
        {
            // The list is built before parsing so it is empty rather than null when the parse
            // fails.
            Javascripts = new List<JavascriptEvent>();
            ParseXml(xml);
        }

        /// <summary>
        /// Successfully parsed or not?
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Error message, if any.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Entity logical name
        /// </summary>
        public string EntityName { get; set; }
        /// <summary>
        /// Entity Type code
        /// </summary>
        public int ObjectTypeCode { get; set; }

        /// <summary>
        /// List of javascripts, on formlevel and field level..
        /// </summary>
        public List<JavascriptEvent> Javascripts { get; set; }

        /// <summary>
        /// Parses xml and extracts javascirpt contents.
        /// </summary>
        /// <param name="xml">xml</param>

        private void ParseXml(string xml)
        {
            try
            {
                var doc = new XmlDocument();
                // A null resolver stops external entities and DTDs from being fetched while
                // loading.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // The root is found by position: the first child of the document, then its first
                // and first child again, so an XML declaration or comment at the top shifts every
                // level.
                var root = doc.FirstChild.FirstChild.FirstChild;
                // ENTITYINFO NODE
                var entityInfoNode = root.SelectSingleNode("EntityInfo");
                // This entire node contains entity name and object type code. When the entitynodes count > 1
                // hence, we need to fetch the logical name and Object type code before parsing in depth...
                var entityNameInfoNode = entityInfoNode.FirstChild;
                // Name of the entity
                EntityName = entityNameInfoNode.Attributes["Name"].Value.ToLower();
                // Object type code...
                ObjectTypeCode = int.Parse(entityNameInfoNode.SelectSingleNode("ObjectTypeCode").InnerText);

                // FORMXML NODE
                var formXmlInfoNode = root.SelectSingleNode("FormXml");
                //  formxml contains only 1 node but multiple forms inside it e.g lead form entity, account form entity, etc
                //  this childnode will always exist but may sometimes be empty i.e. when there are no forms defined on entity....
                //  Strange coding style at their side, don't know why they are putting an extra node.

                var formsEntityNode = formXmlInfoNode.FirstChild;

                // Parse every formentity..
                foreach (XmlNode formEntityNode in formsEntityNode.ChildNodes)
                {
                    // Only element nodes named entity are parsed; whitespace or comment nodes are
                    // skipped.
                    if (formEntityNode.Name.Equals("entity"))
                    {
                        ParseFormEntityXml(formEntityNode);
                    }
                }
                // Success is set only after all forms are parsed; any throw above leaves it false
                // and keeps only the message.
                IsSuccess = true;
            }
            catch (Exception e)
            {
                IsSuccess = false;
                ErrorMessage = e.Message;
            }
        }
        /// <summary>
        /// Parse individual forms...
        /// </summary>
        /// <param name="formEntityNode">form node</param>
        private void ParseFormEntityXml(XmlNode formEntityNode)
        {
            // Every form under the entity node is read: main, preview and mobile.
            foreach (XmlNode formNode in formEntityNode.SelectNodes("form"))
            {
                // A form type outside the FormTypes names makes Enum.Parse throw, which fails the
                // whole export parse.
                var formType = GetFormType(formNode.Attributes["type"].Value);
                // FORM LEVEL EVENTS
                var formEventsNode = formNode.SelectSingleNode("events");
                if (formEventsNode != null)
                {
                    ProcessFormLevelEvents(formType, formEventsNode);
                }
                // FIELD LEVEL EVENTS
                var tabsNode = formNode.SelectSingleNode("tabs");
                // A form without a tabs node gives null here and the loop below throws, which fails
                // the whole parse.
                ProcessTabsLevelEvents(formType, tabsNode);
            }
        }

        /// <summary>
        /// Field-level events are read from every cell under tabs, sections and rows.
        /// </summary>
        private void ProcessTabsLevelEvents(FormTypes formType, XmlNode tabsNode)
        {
            // Errors inside a tab are ignored so that the remaining tabs are still parsed.
            foreach (XmlNode tabNode in tabsNode.ChildNodes)
            {
                if (tabNode.Name.Equals("tab"))
                {
                    try
                    {
                        var cellNodes = tabNode.SelectNodes("sections/section/rows/row/cell");
                        foreach (XmlNode cellNode in cellNodes)
                        {
                            // Parse only, if cell name is not null
                            var labelNode = cellNode.SelectSingleNode("labels/label");
                            var controlNode = cellNode.SelectSingleNode("control");
                            var eventNodes = cellNode.SelectNodes("events/event");
                            // A cell without a label node, a description attribute or a control
                            // is skipped like an unnamed one.
                            var fieldName = labelNode?.Attributes["description"]?.Value;
                            if (!string.IsNullOrEmpty(fieldName) && controlNode != null)
                            {
                                // The control id serves as the field logical name and is part of
                                // the match key in Equals.
                                var fieldLogicalName = controlNode.Attributes["id"].Value;
                                foreach (XmlNode eventNode in eventNodes)
                                {
                                    // Processing nodes here...
                                    var js = new JavascriptEvent
                                                 {
                                                     EntityName = EntityName,
                                                     FormType = formType,
                                                     JavascriptType = JavascriptTypes.Field,
                                                     EventName = eventNode.Attributes["name"].Value,
                                                     IsActive = eventNode.Attributes["active"].Value.Equals("true"),
                                                     JavascriptCode = eventNode.SelectSingleNode("script").InnerText,
                                                     FieldName = fieldName,
                                                     FieldLogicalName = fieldLogicalName
                                                 };
                                    Javascripts.Add(js);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Extracts out events on the form level.
        /// </summary>
        /// <param name="formType">form type</param>
        /// <param name="formEventsNode">form events node</param>
        private void ProcessFormLevelEvents(FormTypes formType, XmlNode formEventsNode)
        {
            // Events are not wrapped in a try, so one malformed event fails the whole parse.
            var eventNodes = formEventsNode.SelectNodes("event");
            if (eventNodes != null && eventNodes.Count > 0)
            {
                foreach (XmlNode eventNode in eventNodes)
                {
                    var js = new JavascriptEvent
                                 {
                                     EntityName = EntityName,
                                     FormType = formType,
                                     JavascriptType = JavascriptTypes.Form,
                                     EventName = eventNode.Attributes["name"].Value,
                                     IsActive = eventNode.Attributes["active"].Value.Equals("true"),
                                     JavascriptCode = eventNode.SelectSingleNode("script").InnerText
                                 };
                    Javascripts.Add(js);
                }
            }
        }

        /// <summary>
        /// Parses form node atttribute - type
        /// </summary>
        /// <param name="formTypeValue">formtype</param>
        /// <returns>form time</returns>
        private static FormTypes GetFormType(string formTypeValue)
        {
            // The match ignores case, so "main" or "MAIN" both give Main.
            return (FormTypes)Enum.Parse(typeof(FormTypes), formTypeValue, true);
        }
    }

    /// <summary>
    /// Form types
    /// </summary>
    public enum FormTypes
    {
        /// <summary>
        /// These numbers are written as picklist values on the audit record.
        /// </summary>
        Main = 1,
        Preview = 2,
        Mobile = 3,
    }
}
