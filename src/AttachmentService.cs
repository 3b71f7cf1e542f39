/*
 * Handles the server side of an attachments control. GetAttachmentInfo reads client-posted XML,
 * taking the first ITEM that carries an isAttachments attribute for its bind path, moniker, key
 * and image format. The add, catalog and show handlers resolve the bound attachment collection
 * with GetAttachmentCollection, which walks a dotted bind path by reflection from a component
 * supplied by a callback. They then pass their values to the InvokeApplet callback as a
 * one-element object array. DisplayAttachments filters links by per-catalog view rights and queues
 * a CmdAddAttachments command on the page. DeleteAttachment deletes from the stored record for
 * saved records, or only from the in-memory collection plus a client script for unsaved ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Xml;
using Welririx.Core;
using Welririx.Core.Attachments;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.Core.ConfigurationNew.SysConfig;

namespace Welririx.UI.Web
   {
   /// <summary>
   /// Service which handle events from attachments control.
   /// </summary>
   public class AttachmentService
      {
      /// <summary>
      /// HttpContext item key read by DisplayAttachments; when its value converts to true, EDMS
      /// loading is added to the command.
      /// </summary>
      private const string TriggerAttachmentEDMSInquireKey = "TriggerAttachmentEDMSInquire";

      /// <summary>
      /// Get attachment info by parsing the XML.
      /// </summary>
      public AttachmentInfo GetAttachmentInfo(string data)
         {
         var attachInfo = new AttachmentInfo();

         // These defaults are what is returned when no ITEM carries isAttachments. In that case
         // KeyType, Bind and FormatType are left unset.
         attachInfo.AppID = "";
         attachInfo.Moniker = "";
         attachInfo.MainKey = 1;
         attachInfo.ID = "";
         attachInfo.ImageType = "";

         bool doesAssetCodeRecordExist = false;
         XmlDocument xmlDoc = new XmlDocument();
         // With no resolver, external resources referenced by the posted XML are not fetched while
         // loading it.
         xmlDoc.XmlResolver = null;
         xmlDoc.LoadXml(data);

         XmlNodeList list = xmlDoc.GetElementsByTagName("ITEM");
         if (list.Count > 0)
            {
            foreach (XmlNode item in list)
               {
               // Only the presence of isAttachments matters, not its value. The matching ITEM is
               // expected to also carry val, name, monk, keytype, appid, imagetype and bind.
               XmlNode nodeValue = item.Attributes.GetNamedItem("isAttachments");
               if (nodeValue != null)
                  {
                  // An empty val marks a record without a key yet, so MainKey keeps its default of
                  // 1.
                  if (item.Attributes.GetNamedItem("val").Value != "")
                     {
                     doesAssetCodeRecordExist = true;
                     }
                  attachInfo.ID = item.Attributes.GetNamedItem("name").Value;
                  attachInfo.Moniker = item.Attributes.GetNamedItem("monk").Value;
                  attachInfo.KeyType = item.Attributes.GetNamedItem("keytype").Value;
                  if (doesAssetCodeRecordExist)
                     {
                     // Only Int32 and String key types are converted; any other keytype leaves
                     // MainKey at 1. int.Parse throws on a non-numeric val.
                     switch(attachInfo.KeyType)
                        {
                        case "System.Int32":
                           attachInfo.MainKey = int.Parse(item.Attributes.GetNamedItem("val").Value);
                           break;
                        case "System.String":
                           attachInfo.MainKey = item.Attributes.GetNamedItem("val").Value;
                           break;
                        }
                     }
                  attachInfo.AppID = item.Attributes.GetNamedItem("appid").Value;
                  attachInfo.ImageType = item.Attributes.GetNamedItem("imagetype").Value;
                  attachInfo.Bind = item.Attributes.GetNamedItem("bind").Value;
                  // Any other image type, including an empty one, falls back to Png.
                  switch (attachInfo.ImageType)
                     {
                     case "Jpg":
                        attachInfo.FormatType = ImageFormat.Jpeg;
                        break;
                     case "Png":
                        attachInfo.FormatType = ImageFormat.Png;
                        break;
                     case "Gif":
                        attachInfo.FormatType = ImageFormat.Gif;
                        break;
                     case "Tif":
                        attachInfo.FormatType = ImageFormat.Tiff;
                        break;
                     default:
                        attachInfo.FormatType = ImageFormat.Png;
                        break;
                     }

                  // The first qualifying ITEM wins, and later ones are ignored.
                  break;
                  }
               }
            }

         return attachInfo;
         }

      /// <summary>
      /// Display all attachments.
      /// </summary>
      public Result DisplayAttachments(string id, string ctlName, string imageType, IAttachmentLinkCollection attachments, object BoundObject, IWelririxPage Page)
         {
         Result result = Result.Success;
         if (attachments != null)
            {
            // Rights are recomputed for each link because each attachment may belong to a
            // different catalog. For catalog C1, the checked path is Resource/Attachments
            // Catalog/C1/View Attachment, passed as both arguments.
            var hasReadRights = true;
            var hasDeleteRights = true;
            IList<CmdEDMSTempAttachmentItem> edmsAttachments = new List<CmdEDMSTempAttachmentItem>();
            IList<CmdAttachmentItem> cmdAttachments = new List<CmdAttachmentItem>();
            foreach (IAttachmentLink attachLink in attachments)
               {
               var attachment = attachLink.Attachment;
               hasReadRights = attachments.UserInfo.HaveAccRight("Resource" + "/" + "Attachments Catalog" + "/" + attachment.Catalog.CatalogID + "/" + "View Attachment", "Resource" + "/" + "Attachments Catalog" + "/" + attachment.Catalog.CatalogID + "/" + "View Attachment");
               hasDeleteRights = attachments.UserInfo.HaveAccRight("Resource" + "/" + "Attachments Catalog" + "/" + attachment.Catalog.CatalogID + "/" + "Delete Attachment", "Resource" + "/" + "Attachments Catalog" + "/" + attachment.Catalog.CatalogID + "/" + "Delete Attachment");

               // Links without the view right are left out entirely; the delete right only decides
               // whether the delete command is shown.
               if(hasReadRights)
                  {
                  // An empty EDMS filename means a file-server attachment; otherwise the
                  // attachment goes to the temporary EDMS list.
                  if (string.IsNullOrEmpty(attachment.EDMSFilename))
                     AddFSCommandAttachment(cmdAttachments, attachment, hasDeleteRights);
                  else
                     AddEDMSCommandAttachment(edmsAttachments, attachment);
                  }
               }
            IComponent component = BoundObject as IComponent;
            CmdAddAttachments.LoadMethods loadMethods = CmdAddAttachments.LoadMethods.Local;
            // EDMS loading is added as a flag on top of Local. It applies only when the request
            // item converts to true and the bound object is a component whose record (its
            // parent's, if it has one) is not null or empty.
            if (HttpContext.Current.Items[TriggerAttachmentEDMSInquireKey].CastToString().StringToBoolean() && component != null)
               {
               // The parent replaces the component here, so the parent is also what becomes
               // BusinessObject below.
               component = component.Parent ?? component;
               if (!component.IsNullRecOrEmpty)
                  {
                  loadMethods |= CmdAddAttachments.LoadMethods.EDMS;
                  }
               }
            var attach = new CmdAddAttachments(id, ctlName, loadMethods, cmdAttachments.ToArray());
            attach.TempEDMSAttachments = edmsAttachments;
            if (component != null)
               {
               attach.BusinessObject = component;
               }
            // The command is queued even when no attachment survived the rights filter. The method
            // always returns Success.
            Page.AddCommand(attach);
            }
         return result;
         }


      /// <summary>
      /// Add attachments.
      /// </summary>
      public Result AddAttachment(string data, Func<string, bool, IComponent> getComponentInstance, Action<object[]> InvokeApplet)
         {
         Result result = Result.Success;
         IAttachmentLinkCollection attaches = null;
         AttachmentInfo attachInfo = GetAttachmentInfo(data);
         attaches = GetAttachmentCollection(attachInfo.Bind, getComponentInstance);

         // The business object is looked up with the whole bind path and false.
         // GetAttachmentCollection instead uses the first path segment and true.
         var businessObject = getComponentInstance.Invoke(attachInfo.Bind, false);
         var vals = new object[3] { attachInfo, businessObject, attaches };
         // The callback receives an array whose only element is the value array, so consumers must
         // unpack attachInfo, businessObject and attaches in this order.
         var objVals = new object[1] { vals };
         InvokeApplet.Invoke(objVals);
         return result;
         }

      /// <summary>
      /// Add an existing catalog to the businesss object
      /// </summary>
      public Result AddExistingCatalog(string data, Func<string, bool, IComponent> getComponentInstance, Action<object[]> InvokeApplet)
         {
         IAttachmentLinkCollection attaches = null;
         AttachmentInfo attachInfo;
         Result result = Result.Success;
         attachInfo = GetAttachmentInfo(data);
         attaches = GetAttachmentCollection(attachInfo.Bind, getComponentInstance);

         // Same as AddAttachment, but without the business object: the inner array holds only
         // attachInfo and the collection.
         var vals = new object[2] { attachInfo, attaches};
         var objVals = new object[1] { vals };
         InvokeApplet.Invoke(objVals);
         return result;
         }

      /// <summary>
      /// Display the attached catalog.
      /// </summary>
      public Result ShowCatalogAttachments(string data, Func<string, bool, IComponent> getComponentInstance, Action<object[]> InvokeApplet, params object[] vals)
         {
         Result result = Result.Success;
         // With no vals nothing is invoked. Otherwise vals[0] must parse as an int index, or
         // int.Parse throws.
         if (vals.Length > 0)
            {
            int index = int.Parse(vals[0].ToString());
            IAttachmentLinkCollection attaches = null;
            AttachmentInfo attachInfo = GetAttachmentInfo(data);
            attaches = GetAttachmentCollection(attachInfo.Bind, getComponentInstance);

            var objVals = new object[3] { attachInfo, attaches, index};
            var vV = new object[1] { objVals};
            InvokeApplet.Invoke(vV);
            }
         return result;
         }

      /// <summary>
      /// Delete the attachment selected.
      /// </summary>
      public Result DeleteAttachment(string controlID, string data, IWelririxPage Page, Func<string, bool, IComponent> getComponentInstance, params object[] vals)
         {
         Result result = Result.Success;
         bool isNewAssetCode = false;
         // vals must hold the attachment key first and the key type name second; both are read
         // unconditionally.
         int key = int.Parse(vals[0].ToString());
         string dataType = vals[1].ToString();
         int count = 0;
         object mainKey = null;
         string moniker = "";
         XmlDocument xmlDoc = new XmlDocument();
         xmlDoc.XmlResolver = null;
         xmlDoc.LoadXml(data);

         XmlNodeList list = xmlDoc.GetElementsByTagName("ITEM");
         if (list.Count > 0)
            {
            foreach (XmlNode item in list)
               {
               XmlNode nodeValue = item.Attributes.GetNamedItem("isAttachments");
               if (nodeValue != null)
                  {
                  var name = item.Attributes.GetNamedItem("name").Value;
                  moniker = item.Attributes.GetNamedItem("monk").Value;
                  // An empty string key, or an int key below 2, marks the record as new; 1 is the
                  // default MainKey that GetAttachmentInfo leaves for keyless records. Any other
                  // type name leaves mainKey null and the record treated as saved.
                  switch(dataType)
                     {
                     case "System.String":
                        mainKey = item.Attributes.GetNamedItem("val").Value;
                        if (mainKey.ToString() == "")
                           {
                           isNewAssetCode = true;
                           }
                        break;
                     case "System.Int32":
                        mainKey = int.Parse(item.Attributes.GetNamedItem("val").Value);
                        if ((int) mainKey < 2)
                           {
                           isNewAssetCode = true;
                           }
                        break;
                     }
                  
                  break;
                  }
               }
            }

         if (!isNewAssetCode)
            {
            // For a saved record, a fresh collection is created for the current user and keyed
            // through the primary key property name when one is found, otherwise through
            // PrimaryKey. It is then loaded, and the set and load results are combined with +.
            var attachments = (IAttachmentLinkCollection)Welririx.Core.ServerApplication.NewComponent(moniker, Welririx.Core.Security.UserSecurityService.CurrentUser);
            var key_name = AttachmentsCtl.GetPrimaryKeyName(attachments);
            if (!string.IsNullOrEmpty(key_name))
               {
               result = attachments.SetProperty(key_name, mainKey);
               }
            else
               {
               attachments.PrimaryKey = mainKey;
               }
            result = result + attachments.LoadByKey();
            try
               {
               // count is the matching link's position in the freshly loaded collection. The same
               // position is then removed from the bound collection, which relies on both lists
               // having the same order.
               foreach (IAttachmentLink link in attachments)
                  {
                  if (link.Attachment.AttachmentKey == key)
                     {
                     result = result + link.DeleteAttachmentLink();
                     // On a failed delete the loop stops without touching the bound collection.
                     if (!result.IsSuccess)
                        {
                        break;
                        }
                     IAttachmentLinkCollection newCollection = null;
                     AttachmentInfo info = GetAttachmentInfo(data);
                     newCollection = GetAttachmentCollection(info.Bind, getComponentInstance);

                     // The bound collection is trimmed only if it was loaded.
                     if (newCollection.IsLoaded)
                        {
                        newCollection.RemoveAt(count);
                        }
                     break;
                     }
                  count++;
                  }
               }
            catch (Exception exc)
               {
               // Any exception in the loop replaces the accumulated result with this single error
               // result.
               result = new Result(0L, ResultSeverity.Error, "Unexpected error while attempting to delete an attachment link", exc);
               }
            }
         else
            {
            // For an unsaved record nothing is stored yet, so the link is only removed from the
            // bound collection by position, and the client is told to drop it.
            IAttachmentLinkCollection newCollection = null;
            AttachmentInfo info = GetAttachmentInfo(data);
            newCollection = GetAttachmentCollection(info.Bind, getComponentInstance);
            foreach (IAttachmentLink link in newCollection)
               {
               if (link.Attachment.AttachmentKey == key)
                  {
                  newCollection.RemoveAt(count);
                  break;
                  }
               count++;
               }

            // The script looks up the control by its quoted id, the page's view id and the
            // ipsAttachment type, then calls removeAttachment with the key as a string.
            string script = string.Format(@"var temp = GetControl({0},document, '{1}', 'ipsAttachment');", JSUtils.Quote(controlID), Page.ViewId) +
                           "if (temp) { temp.removeAttachment(\"" + key + "\"); }\n";
            
            var renderScript = new CmdRenderScript(script);
            Page.AddCommand(renderScript);
            }

         return result;
         }

      /// <summary>
      /// Displays error message when EDMS file is not found.
      /// </summary>
      public Result DisplayMissingFileInfo(Action<int> InvokeApplet, params object[] vals)
         {
         Result result = Result.Success;
         // Like ShowCatalogAttachments, nothing runs without vals, and vals[0] must parse as an
         // int.
         if (vals.Length > 0)
            {
            int index = int.Parse(vals[0].ToString());
            InvokeApplet.Invoke(index);
            }
         return result;
         }

       /// <summary>
       /// Take bind Asset.Detail.Attachments: first is 5 and last is 12, so the component comes
       /// from Asset and the final property is Attachments. The loop reads the middle segment
       /// Detail (Substring(6, 6)) and steps into that property. A bind path with no dot makes
       /// first -1, and Substring throws.
       /// </summary>
       private IAttachmentLinkCollection GetAttachmentCollection(string moniker, Func<string, bool, IComponent> getComponentInstance)
          {
          IAttachmentLinkCollection attachments = null;
          int first = moniker.IndexOf(".");
          int last = moniker.LastIndexOf(".");
          var newCompMoniker = moniker.Substring(0, first);
          var newPropName = moniker.Substring(last + 1);
          IComponent component = getComponentInstance.Invoke(newCompMoniker, true);

          string pName = null;
          int len = first;
          while (first != last)
             {
             first = moniker.IndexOf(".", len + 1);
             pName = moniker.Substring(len + 1, (first - len - 1));
             len = first;

             var type = component.GetType();
             var propertyInfo = type.GetProperty(pName);
             // An intermediate property that is not found is skipped, and the walk continues from
             // the same component.
             if (propertyInfo != null)
                {
                component = (IComponent)propertyInfo.GetValue(component, null);
                }
             }

          var newType = component.GetType();
          var property = newType.GetProperty(newPropName);
          // If the final property is not found, null is returned.
          if (property != null)
             {
             attachments = (IAttachmentLinkCollection)property.GetValue(component, null);
             }
          return attachments;
          }

       private void AddFSCommandAttachment(IList<CmdAttachmentItem> cmdAttachments, IAttachment attachment, bool showDeleteCommand)
          {
          string baseDir = attachment.Catalog.URIPath;
          var thumbnailDir = attachment.Catalog.ThumbnailPath;
          var thumbFile = attachment.ThumbFile;
          // The thumbnail file name is read before CheckAndFixThumbnail runs.
          ImageUtility.CheckAndFixThumbnail(attachment);

          string moniker = attachment.Catalog.MonikerName;
          // Only the file-server provider keeps the catalog moniker; other providers use the
          // catalog ID instead.
          if (attachment.Catalog.Provider != "Fileserver Provider")
             {
             moniker = attachment.Catalog.CatalogID;
             }

          // For thumbnail directory thumbs and file a.jpg, ThumbnailUrl is /thumbs/a.jpg.
          var cmdAttachmentObj = new CmdAttachmentItem {
                                                           AttachmentKey = attachment.AttachmentKey,
                                                           CatalogKey = attachment.Catalog.AttachmentsCatalogKey,
                                                           Filename = attachment.AttachmentID,
                                                           ThumbnailUrl = string.Format("/{0}/{1}", thumbnailDir, thumbFile),
                                                           Description = attachment.Description,
                                                           IsGraphic = ImageUtility.IsKnownGraphicType(attachment.AttachmentID),
                                                           Moniker = moniker,
                                                           ShowDeleteCommand = showDeleteCommand
                                                        };
          cmdAttachments.Add(cmdAttachmentObj);
          }

      private void AddEDMSCommandAttachment(IList<CmdEDMSTempAttachmentItem> cmdAttachments, IAttachment attachment)
         {
         //Show only bind attachments, to be added to db.
         if (!attachment.BusinessObject.IsLoaded)
            {
            string filepath = attachment.EDMSFilename;
            var filename = Path.GetFileName(filepath);
            // The URL joins the root path, the application-prefixed temporary EDMS upload URL and
            // the file name.
            var rootPath =Welririx.Core.Web.HttpUtility.GetRootPath();
            var tempuploadPath = Welririx.Core.Web.HttpUtility.PrependApplicationPathToUrl(ServerApplication.SysConfig.Config.Attachments.TemporaryEDMSUploadUrl);
            var baseDir = Welririx.Core.Web.HttpUtility.UrlCombine(rootPath, Welririx.Core.Web.HttpUtility.UrlCombine(tempuploadPath, filename));
            string tempfilename;
            // A missing thumbnail is created in the file's own directory, and its name is stored
            // on the attachment so the next display reuses it.
            if (string.IsNullOrEmpty(attachment.ThumbFile))
               {
               ImageUtility.CreateThumbnail(Path.GetDirectoryName(filepath), filename, out tempfilename);
               attachment.ThumbFile = tempfilename;
               }
            var thumbnailDir = Welririx.Core.Web.HttpUtility.UrlCombine(tempuploadPath, attachment.ThumbFile);

            var cmdAttachmentObj = new CmdEDMSTempAttachmentItem
            {
               Url = baseDir,
               ThumbnailUrl = thumbnailDir,
               IsGraphic = ImageUtility.IsKnownGraphicType(baseDir)
            };
            cmdAttachments.Add(cmdAttachmentObj);
            }
         }
      }
   }
