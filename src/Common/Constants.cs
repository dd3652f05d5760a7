namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Crm Context plugin constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Entity that stores javascript change log in CRM.
        /// </summary>
        public static string JavascriptAuditEntity = "ttp_javascriptaudit";

        /// <summary>
        /// ParameterXml name
        /// </summary>
        public static string ParameterXml = "ParameterXml";

        /// <summary>
        /// Time of publish
        /// </summary>
        public static string PublishedOn = "PublishedOn";


        /// <summary>
        /// Pre publish share variable key name
        /// </summary>
        public static string PrePublishCustomization = "PrePublishCustomization";

        /// <summary>
        /// Post Publish share variable key name
        /// </summary>
        public static string PostPublishCustomization = "PostPublishCustomization";

        /// <summary>
        /// Exported Customization file name
        /// </summary>
        public static string CrmCustomizationFileName = "customization.xml";

        /// <summary>
        /// ExportCompressedXml request parameter template.
        /// </summary>
        public static string CrmExportParameterByEntityName =
            "<importexportxml><entities><entity>{0}</entity></entities><nodes /><securityroles /><workflows /><settings /></importexportxml>";
    }
}
