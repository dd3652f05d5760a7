using Microsoft.Crm.Sdk;

namespace AlvoZa.Crm.JavascriptAudit.Common
{
    #region :: Context Helper ::

    /// <summary>
    /// Context Helper for easy crmservice or metadata service creation..
    /// </summary>
    public class ContextHelper
    {
        #region :: Private members ::

        /// <summary>
        /// Context
        /// </summary>
        private readonly IPluginExecutionContext _context;
        /// <summary>
        /// Cached service
        /// </summary>
        private ICrmService _crmService;
        /// <summary>
        /// Cached metadata service
        /// </summary>
        private IMetadataService _metadataService;

        #endregion :: Private members ::

        #region :: Constructor ::
        /// <summary>
        /// Takes cares of context helper methods
        /// </summary>
        /// <param name="context">plugin execution context</param>
        public ContextHelper(IPluginExecutionContext context)
        {
            // Both services are created lazily and cached, so each is built at most once per
            // helper.
            _context = context;
        }
        #endregion :: Constructor ::

        #region :: Public methods ::

        /// <summary>
        /// Returns Crm service
        /// </summary>
        public ICrmService CrmService
        {
            // true makes the service run as the system user and not as the calling user.
            get { return _crmService ?? (_crmService = _context.CreateCrmService(true)); }
        }
        /// <summary>
        /// Returns Metadata Service
        /// </summary>
        public IMetadataService MetadataService
        {
            // Created only when first read; the audit plugins shown here never read it.
            get { return _metadataService ?? (_metadataService = _context.CreateMetadataService(true)); }
        }

        #endregion :: Public methods ::
    }

    #endregion :: Context Helper ::
}
