using System;
using System.Xml;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Parameter xml parser.
    /// </summary>
    public class ParameterXmlParser
    {
        /// <summary>
        /// Parameter xml parser constructor
        /// </summary>
        /// <param name="parameterXml">pass in paramterxml</param>
        public ParameterXmlParser(string parameterXml)
        {
            IsSuccess = false;
            Parse(parameterXml);
        }

        /// <summary>
        /// Returns the entity name
        /// </summary>
        public string EntityName { get; private set; }

        /// <summary>
        /// Successfully parsed or not?
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Parses Parameter xml
        /// </summary>
        /// <param name="parameterXml">parameter xml</param>
        private void Parse(string parameterXml)
        {
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(parameterXml);
                // The entity element must be the first child of the first child of the root
                // element; e.g. <importexportxml><entities><entity>account</entity>... gives
                // "account".
                var root = doc.FirstChild.FirstChild.FirstChild;
                if (!root.Name.Equals("entity"))
                    return;

                // Success..
                EntityName = root.InnerText;
                // On any failure EntityName stays null and IsSuccess false, without throwing.
                IsSuccess = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
