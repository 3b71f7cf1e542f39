/*
 * Builds the client script that fills a page's attachment control with local attachment records,
 * documents found through configured EDMS providers, and staged temporary EDMS documents. Render
 * first emits a lookup that binds the control to a script variable named temp. It then writes one
 * guarded block for each enabled load method and always finishes with the temporary documents.
 * EDMS documents are found by matching configured providers of type EDMS against the provider
 * names the current user may view. Each matching provider is loaded by reflection, given search
 * metadata, and produces one addEDMSDocument call per document found. Document URIs are registered
 * in an id-to-URI map keyed by the parent applet, and the script carries only the returned Guid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Attachments;
using Welririx.Core.ConfigurationNew.Derived.DocumentProviders;
using Welririx.Core.DocumentManagement;
using System.Reflection;
using System.IO;
using Welririx.Core.Logging;
using Welririx.Core.Security;


namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Summary description for AddAttachmentsCommand.
    /// </summary>
    public class CmdAddAttachments : Command
    {
        #region PROPERTIES
        /// <summary>
        /// Acts as our control identifier
        /// </summary>
        public string ControlId { get; set; }
        /// <summary>
        /// Local attachments emitted as addAttachment calls. Initialize falls back to an empty
        /// list, so this is not null after construction.
        /// </summary>
        public IList<CmdAttachmentItem> Attachments { get; private set; }
        /// <summary>
        /// Staged documents that DisplayEDMSTempAttachments emits after the EDMS block. Initialize
        /// starts this as an empty list, and callers add to it before rendering.
        /// </summary>
        public IList<CmdEDMSTempAttachmentItem> TempEDMSAttachments { get; set; }
        /// <summary>
        /// Selects which blocks Render writes. Constructors that take no load method use Local |
        /// EDMS.
        /// </summary>
        public LoadMethods LoadMethod { get; set; }
        /// <summary>
        /// Initialize sets this to true. While it is true, the emitted script clears the control's
        /// existing attachments and EDMS documents before adding new ones.
        /// </summary>
        public bool RemoveAllAttachmentsFirst { get; set; }       
        /// <summary>
        /// Also seeds every CmdAttachmentsIdToUriMap built while rendering.
        /// </summary>
        public string ParentAppletId { get; private set; }
        /// <summary>
        /// Optional. When set, its primary key becomes the control's parentkey, and it (or its
        /// Parent) supplies the EDMS search metadata.
        /// </summary>
        public IComponent BusinessObject { get; set; }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Instantiates a new instance of the AddAttachmentsCommand class.
        /// </summary>
        /// <param name="parentAppletId">The java application ID of the applet displaying the attachments</param>
        public CmdAddAttachments(string parentAppletId)
        {
            Initialize(parentAppletId, string.Empty, LoadMethods.Local | LoadMethods.EDMS);
        }

        public CmdAddAttachments(string parentAppletId, string controlId, LoadMethods loadMethod)
        {
            Initialize(parentAppletId, controlId, loadMethod);
        }

        /// <summary>
        /// Instantiates a new instance of the AddAttachmentsCommand class.
        /// </summary>
        /// <param name="parentAppletId">The java application ID of the applet displaying the attachments</param>
        public CmdAddAttachments(string parentAppletId, string controlId, params CmdAttachmentItem[] items)
        {
            Initialize(parentAppletId, controlId, LoadMethods.Local | LoadMethods.EDMS, items);

        }// AddAttachmentsCommand(int)

        public CmdAddAttachments(string parentAppletId, string controlId, LoadMethods loadMethod, params CmdAttachmentItem[] items)
        {
            Initialize(parentAppletId, controlId, loadMethod, items);

        }// AddAttachmentsCommand(int)
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Initialization method
        /// </summary>
        /// <param name="parentAppletId">The java application ID of the applet displaying the attachments</param>
        /// <param name="items">The attachments to be sent to the client</param>
        private void Initialize(string parentAppletId, string controlId, LoadMethods loadMethod, params CmdAttachmentItem[] items)
        {
            // Null, empty and whitespace-only ids are all rejected. For example, "  " trims to
            // empty and throws.
            if (string.IsNullOrEmpty((parentAppletId ?? string.Empty).Trim()))
            {
                throw new ArgumentNullException("parentAppletId");
            }

            ParentAppletId = parentAppletId;
            RemoveAllAttachmentsFirst = true;

            LoadMethod = loadMethod;
            ControlId = controlId ?? string.Empty;

            // A params call with no items passes an empty array rather than null, so the list
            // becomes an empty copy. The fallback below covers an explicit null.
            if (items != null)
            {
                // The list copies the array's elements, so later changes to the caller's array are
                // not seen here.
                Attachments = new List<CmdAttachmentItem>(items);
            }

            if (Attachments == null)
            {
                Attachments = new List<CmdAttachmentItem>();
            }

            TempEDMSAttachments = new List<CmdEDMSTempAttachmentItem>();

        }// Initialize(int, params CmdAttachmentItem[])



        #region RENDER
        protected override void Render(HtmlTextWriter writer)
        {
            // Make sure the control is on the destination page
            var controlDivStatement = string.Format("var temp = GetControl({0},document, '{1}', 'ipsAttachment');", JSUtils.Quote(ControlId), ViewId);
            writer.WriteLine(controlDivStatement);

            if (LoadMethod.Has(LoadMethods.Local))
            {
                writer.WriteLine("if (temp) {");

                if (RemoveAllAttachmentsFirst)
                {
                    writer.WriteLine("temp.removeAllAttachments();");
                }

                StringBuilder sb = new StringBuilder();
                foreach (var att in Attachments)
                {
                    // Each record becomes one addAttachment call with eight arguments in this
                    // fixed order. Both flags are sent as "1" or "0", so a graphic without a
                    // delete command ends with ..., '1', moniker, '0'.
                    sb.AppendLine(string.Format("temp.addAttachment({0});", ConvertToJSArguments(att.AttachmentKey, att.CatalogKey, att.Filename,
                                                                                        att.ThumbnailUrl, att.Description, (att.IsGraphic ? "1" : "0"),
                                                                                        att.Moniker, (att.ShowDeleteCommand ? "1" : "0"))));
                }

                writer.WriteLine(sb.ToString());

                writer.WriteLine("temp.displayLabel();");

                /* Write Parent key */
                if (BusinessObject != null)
                {
                    // Written inside the if (temp) block, so the parent key is set only when the
                    // control was found.
                    writer.WriteLine("temp.parentkey = {0};", JSUtils.Quote(BusinessObject.PrimaryKey.ToString()));
                }
                
                writer.WriteLine("}\n");
            }


            if (LoadMethod.Has(LoadMethods.EDMS))
            {
                /* Interoperate with EDMS Catalogs and EDMS Providers */
                /* For the sake of future development, this pattern should be followed all the way down the EDMS Search line: (EdmsProvider -> SearchForDocuments) */

                /* Don't do this if the control is null .. but, you have to load the attachments options still */
                Result result = Result.Success;
                // This brace is opened before the try so that the finally below can close it on
                // every path.
                writer.WriteLine("if (temp) {");
                try
                {
                    // Synchronisation asserts its own result, so an error it reports arrives here
                    // as an exception and is wrapped into an EDMS Provider Error result.
                    SynchroniseWithEDMS(writer);
                }
                catch (Exception ex)
                {
                    result = new Result(0, ResultSeverity.Error, "EDMS Provider Error", ex);
                }
                finally
                {
                    // The block is closed in finally so the emitted script stays balanced even
                    // when synchronisation threw, and only then is the captured error asserted.
                    writer.WriteLine("}\n");

                    if (!result.IsSuccess)
                    {
                        result.Assert();
                    }
                }
            }

            // Runs whatever LoadMethod is, inside its own if (temp) block.
            DisplayEDMSTempAttachments(writer);

        }


        /// <summary>
        /// Reports failures through the returned Result instead of throwing, and hands back the
        /// created provider through the out parameter.
        /// </summary>
        private static Result GetEDMSProvider(DocumentProviderElement providerConfig, out IEDMSProvider EDMSProvider)
        {
            Result result = Result.Success;

            // Cleared first so every failure path leaves the caller holding null.
            EDMSProvider = null;


            /* good 1, bad a zillion (error situations). */
            try
            {

                // The provider is created only when the config exists and both the assembly path
                // and the class name are non-empty. Otherwise the else branch reports the first
                // missing piece in this order.
                if (providerConfig != null && providerConfig.AssemblyLocation.Length > 0 && providerConfig.ProviderFullClassName.Length > 0)
                {
                    /* Find the assembly at that location and create an object of that type */
                    Assembly a = Assembly.LoadFile(providerConfig.AssemblyLocation);
                    // A failure to load the file, create the type or cast it lands in the catch
                    // below and is reported with the provider's name, file and class.
                    EDMSProvider = (IEDMSProvider)a.CreateInstance(providerConfig.ProviderFullClassName);
                }
                else
                {
                    if (providerConfig == null)
                    {
                        result = result + new Result(0, ResultSeverity.Error, "EDMS Provider is null");
                    }
                    else if (providerConfig.AssemblyLocation.Length == 0)
                    {
                        result = result + new Result(0, ResultSeverity.Error, string.Format("EDMS Provider {0} does not have an Assembly Location set", providerConfig.Name));
                    }
                    else if (providerConfig.ProviderFullClassName.Length == 0)
                    {
                        result = result + new Result(0, ResultSeverity.Error, string.Format("EDMS Provider {0} does not have a Class Name set in EDMS Configuration", providerConfig.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                result = result + new Result(0, ResultSeverity.Error, string.Format("Error creating instance of EDMS Provider {0}. Filename {1}. Class {2}",
                    providerConfig.Name, providerConfig.AssemblyLocation, providerConfig.ProviderFullClassName), ex);
            }

            return result;
        }



        /* Testable as separate function */
        public static SortedDictionary<string, string> GetEDMSMetadata(int formulaKey, IComponent businessObject)
        {
            // Keys are kept sorted. With formula key 0 or no business object, only Moniker and
            // PrimaryKey are set. Otherwise the dictionary is passed to the formula event and
            // returned after it runs.
            SortedDictionary<string, string> meta = new SortedDictionary<string, string>();

            // Example: a business object with moniker M and key 42, with formula key 0, yields
            // {Moniker: M, PrimaryKey: "42"}. With no business object the result is Moniker "NA"
            // and an empty PrimaryKey, whatever the formula key.
            if (formulaKey == 0 || businessObject == null)
            {
                if (businessObject != null)
                {
                    meta.Add("Moniker", businessObject.MonikerName);
                    meta.Add("PrimaryKey", businessObject.PrimaryKey.ToString());
                }
                else
                {
                    meta.Add("Moniker", "NA");
                    // for catalog search it should be NA, for search for attachments internal and external have to be the same..so setting it to blank
                    meta.Add("PrimaryKey", "");
                }
            }
            else
            {
                object value;

                // The formula runs only with a business object, since its UserInfo is read first.
                Result result = ServerApplication.InvokeSpecificEvent(formulaKey, businessObject.UserInfo, out value, businessObject, meta);

                // A formula failure is asserted here instead of returning partial metadata.
                result.Assert();
            }

            return meta;
        }



        // Thou shall not test RENDER command. Must test what it calls.      
        private void SynchroniseWithEDMS(HtmlTextWriter writer)
        {
            // Collects the outcome of every provider lookup and is asserted in finally.
            Result result = Result.Success;
            // Holds the last provider name matched, so the error message can say which provider
            // was being processed.
            string eDMSProviderName = string.Empty;

            //involking the temp.removeAllEDMSDocuments if the remove all first from all feature is set against the control
            try
            {
                string removeStatement = "";

                //Remove existing EDMS documents
                if (RemoveAllAttachmentsFirst)
                {
                    // This removal is emitted only on the EDMS path. DisplayEDMSTempAttachments
                    // emits the same removal when EDMS is off, so it is written once either way.
                    removeStatement += "if (temp){\ntemp.removeAllEDMSDocuments();\n}";
                }

                writer.Write(removeStatement);

                IAttachmentsCatalogCollection attachmentsCatalogCollection = ServerApplication.NewComponent<IAttachmentsCatalogCollection>(UserSecurityService.CurrentUser);


                // Apart from the removal, nothing is emitted when there are no EDMS catalogs or
                // the user has no viewable provider names.
                if (attachmentsCatalogCollection != null && attachmentsCatalogCollection.GetEDMSCatalogNames().Count > 0)
                {
                    //Get the list of execute access EDMS catalog names for the user
                    var edmsProviderNames = attachmentsCatalogCollection.GetUserViewableEDMSProviderNames();

                    if (edmsProviderNames != null && edmsProviderNames.Count > 0)
                    {
                        /* Load Document provider config */
                        DocumentProvidersConfig docProviders = ServerApplication.DocumentProviders;
                        // One map serves every document found in this pass.
                        CmdAttachmentsIdToUriMap idToUriMap = new CmdAttachmentsIdToUriMap(ParentAppletId);


                        // Configured providers are visited in config order. Only those of type
                        // "EDMS" whose Name exactly equals a viewable provider name are used.
                        foreach (var providerConfig in docProviders.Config.List.DocumentProviders)
                        {
                            /* Load only EDMS providers */
                            if (providerConfig.Type == "EDMS")
                            {
                                foreach (string providerName in edmsProviderNames)
                                {
                                    /* Identify Catalogs the user is allowed to view */
                                    /* Find Provider for each visible catalog */
                                    if (providerName == providerConfig.Name)
                                    {
                                        eDMSProviderName = providerName;

                                        IEDMSProvider eDMSProvider = null;

                                        // result is combined across providers, so the IsSuccess
                                        // check below also reflects earlier providers' lookups.
                                        result += GetEDMSProvider(providerConfig, out eDMSProvider);

                                        if (result.IsSuccess)
                                        {
                                            /* Prepare the metadata to search on this provider */
                                            SortedDictionary<string, string> eDMSProviderSearchMetaData = GetEDMSMetadata(providerConfig.SearchFormulaKey, BusinessObject != null ? (BusinessObject.Parent ?? BusinessObject) : null);

                                            /* Loop through each document they should have and add it to the list of docs in the control */
                                            StringBuilder javascriptString = new StringBuilder();

                                            foreach (Document document in eDMSProvider.SearchForDocuments(eDMSProviderSearchMetaData))
                                            {
                                                // The document's URI, name and MIME type go into the
                                                // map, and only the Guid appears in the script.
                                                Guid referencedDocumentId = GetReferencedDocumentId(idToUriMap, document);

                                                bool displayGraphic = IsDocumentDisplayed(document);

                                                // Sends six arguments: applet id, thumbnail URI,
                                                // Guid, display name, the graphic flag and a
                                                // constant "1".
                                                javascriptString.AppendLine(string.Format("temp.addEDMSDocument({0});\n",
                                                     ConvertToJSArguments(ParentAppletId, document.ThumbnailURI, referencedDocumentId, document.DisplayName, (displayGraphic ? "1" : "0"), "1")));
                                            }

                                            // All of this provider's calls are written at once,
                                            // after the search has been fully enumerated.
                                            writer.WriteLine(javascriptString.ToString());

                                            /* Finished after the correct catalog is found */
                                            break;
                                        }
                                    }


                                }
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // For a provider named Docs the message reads "Check Formula(s). Error found in
                // Provider Named: ' Docs ' " followed by the original exception's message.
                string getEdmsMessage = string.IsNullOrEmpty(eDMSProviderName) ? "Check Formula(s). Error found in Provider. " : ("Check Formula(s). Error found in Provider Named: ' " + eDMSProviderName + " ' ");

                getEdmsMessage += ex.Message;

                Exception newException = new Exception(getEdmsMessage, ex);
                result = new Result(-1, ResultSeverity.Error, newException);
            }
            finally
            {
                // Asserting in finally surfaces both accumulated lookup errors and wrapped
                // exceptions. Anything thrown here is caught by Render.
                result.Assert();
            }

        }

        /// <summary>
        /// The map assigns a Guid to the document's URI, display name and MIME type, and that Guid
        /// is what the client receives.
        /// </summary>
        private Guid GetReferencedDocumentId(CmdAttachmentsIdToUriMap map, Document document)
        {
            AttachmentUriReference value = new AttachmentUriReference(document.DocumentUri, document.DisplayName, document.MimeType);
            Guid key = map.Set(value);
            return key;
        }

        /// <summary>
        /// Maps the document's display method to the "1"/"0" graphic flag.
        /// </summary>
        private bool IsDocumentDisplayed(Document document)
        {
            bool displayGraphic = false;

            switch (document.DisplayMethod)
            {
                case DisplayMethods.Graphic:
                    displayGraphic = true;
                    break;
                case DisplayMethods.Zipped:
                    displayGraphic = false;
                    break;
                case DisplayMethods.Automatic:
                    // For Automatic, the decision rests only on whether the URI names a known
                    // graphic type.
                    displayGraphic = ImageUtility.IsKnownGraphicType(document.DocumentUri);
                    break;
                default:
                    // Any other display method throws, and the exception propagates to
                    // SynchroniseWithEDMS's catch.
                    throw new NotSupportedException(string.Format("The display method '{0}' was found and is not supported.", document.DisplayMethod));
            }
            return displayGraphic;
        }

        private void DisplayEDMSTempAttachments(HtmlTextWriter writer)
        {
            writer.WriteLine("if (temp) {");

            /* Display temp attachments - from staging area. */
            if (!LoadMethod.Has(LoadMethods.EDMS) && RemoveAllAttachmentsFirst)
            {
                string removeStatement = "if (temp){\ntemp.removeAllEDMSDocuments();\n}";

                writer.Write(removeStatement);
            }

            // Built separately from the map used for searched documents, with the same applet id.
            CmdAttachmentsIdToUriMap idToUriMap = new CmdAttachmentsIdToUriMap(ParentAppletId);

            var docHTML = new StringBuilder();

            foreach (var doc in TempEDMSAttachments)
            {
                // Staged files are registered by URL only, with an empty display name and MIME
                // type.
                var referencedDocumentId = idToUriMap.Set(new AttachmentUriReference(doc.Url, string.Empty, string.Empty));

                // The display name is the URL's last path segment; for example, files/a/report.pdf
                // shows as report.pdf.
                docHTML.AppendLine(string.Format("temp.addEDMSDocument({0});\n",
                                                 ConvertToJSArguments(ParentAppletId, doc.ThumbnailUrl, referencedDocumentId,
                                                                      Path.GetFileName(doc.Url), doc.IsGraphic ? "1" : "0", "1")));
            }

            writer.WriteLine(docHTML.ToString());

            writer.WriteLine("}\n");
        }


        #endregion



        /// <summary>
        /// Each value is a distinct bit, so both methods can be combined; Local | EDMS is 6.
        /// </summary>
        [Flags]
        public enum LoadMethods
        {
            EDMS = 2,
            Local = 4,
        }
        #endregion
    }
}
