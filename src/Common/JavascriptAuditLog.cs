using System;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Javascript model
    /// </summary>
    public class JavascriptAuditLog
    {
        #region :: Private members ::

        /// <summary>
        /// PreJavascriptCode and PostJavascriptCode are auto-properties, while the other values use
        /// these backing fields.
        /// </summary>
        private string _entityName;
        private string _eventName;
        private string _fieldName;
        private string _fieldLogicalName;
        private FormTypes _formType;
        private bool _isActive;
        private JavascriptTypes _javascriptType;
        /// <summary>
        /// Name is never set by the plugins, and the saved ttp_name is built in
        /// SaveJavascriptAuditLogs instead.
        /// </summary>
        private string _name;
        private DateTime _publishedOn;

        #endregion :: Private members ::

        #region :: Public properties ::

        /// <summary>
        /// Model constructor
        /// </summary>
        public JavascriptAuditLog()
        {
        }


        /// <summary>
        /// Entity name
        /// </summary>
        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        /// <summary>
        /// Event name - e.g. OnChange, OnLoad, OnFieldChange..............
        /// </summary>
        public string EventName
        {
            get { return _eventName; }
            set { _eventName = value; }
        }

        /// <summary>
        /// Field Name, business name
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// Field logical Name
        /// </summary>
        public string FieldLogicalName
        {
            get { return _fieldLogicalName; }
            set { _fieldLogicalName = value; }
        }

        /// <summary>
        /// Form type
        /// </summary>
        public FormTypes FormType
        {
            get { return _formType; }
            set { _formType = value; }
        }

        /// <summary>
        /// Is event active?
        /// </summary>
        public bool IsActive
        {
            // For a changed script this is the post-publish state, and for a removed script it is
            // always false.
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Javascript Type
        /// </summary>
        public JavascriptTypes JavascriptType
        {
            get { return _javascriptType; }
            set { _javascriptType = value; }
        }
        /// <summary>
        /// Short Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// The time of logging..
        /// </summary>
        public DateTime PublishedOn
        {
            // The same publish time is copied to every record from one publish, so records can be
            // grouped by it.
            get { return _publishedOn; }
            set { _publishedOn = value; }
        }

        /// <summary>
        /// pre javascript code.
        /// </summary>
        public string PreJavascriptCode { get; set; }

        /// <summary>
        /// post javascript code.
        /// </summary>
        public string PostJavascriptCode { get; set; }

        #endregion :: Public properties ::
    }
}
