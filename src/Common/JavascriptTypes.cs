namespace AlvoZa.Crm.JavascriptAudit.Common
{
    /// <summary>
    /// Case javascript Types
    /// </summary>
    public enum JavascriptTypes
    {
        /// <summary>
        /// These numbers are written as the picklist values of ttp_javascripttype.
        /// </summary>
        Form = 1,
        Field = 2
    }
}
