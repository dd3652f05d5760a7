namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Javascript Event.
    /// </summary>
    public class JavascriptEvent
    {
        /// <summary>
        /// Entity name
        /// </summary>
        public string EntityName { get; set; }

        /// <summary>
        /// Event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Field Name
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Field logical name.
        /// </summary>
        public string FieldLogicalName { get; set; }

        /// <summary>
        /// Form type
        /// </summary>
        public FormTypes FormType { get; set; }
        /// <summary>
        /// Active?
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Javascript type
        /// </summary>
        public JavascriptTypes JavascriptType { get; set; }
        /// <summary>
        /// Javascript
        /// </summary>
        public string JavascriptCode { get; set; }

        /// <summary>
        /// Override Equatebale method.
        /// </summary>
        /// <param name="obj">another javascript event</param>
        /// <returns>true if the properties matches...</returns>
        public override bool Equals(object obj)
        {
            // GetHashCode is not overridden, so these objects must not be used as keys in hashed
            // collections.
            var compared = obj as JavascriptEvent;
            if (compared == null)
                return false;
            // EntityName and EventName must be non-null on the object compared, or this throws.
            var sameKey = compared.EntityName.Equals(EntityName) && compared.FormType.Equals(FormType) &&
                   compared.JavascriptType.Equals(JavascriptType) && compared.EventName.Equals(EventName);
            // Form-level events have no field name, so two nulls match and one null never matches
            // a set field.
            if (compared.FieldLogicalName == null && FieldLogicalName == null)
                return sameKey;
            if (compared.FieldLogicalName == null || FieldLogicalName == null)
                return false;
            return sameKey && compared.FieldLogicalName.Equals(FieldLogicalName);
        }
    }
}
