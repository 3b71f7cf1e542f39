using System.Collections;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Attachments
{
    /// <summary>
    /// A row of a link table: the business object's key (the table's key and parent column) and ATTACHMENTKEY, a
    /// foreign key to Core.ATTACHMENT. Each business object that takes attachments has its own link table.
    /// </summary>
    public class AttachmentLink : Component, IAttachmentLink
    {
        public IAttachment Attachment
        {
            get
            {
                var attachment = GetProperty("ATTACHMENTKEY") as Attachment;
                if (attachment != null && attachment.BusinessObject == null) attachment.BusinessObject = Parent;
                return attachment;
            }
        }

        /// <summary>Deletes the link's row (the attachment stays in its catalog).</summary>
        public Result DeleteAttachmentLink()
        {
            SchemaTable table = GetTheSchemaTable();
            string owner = table.ParentColumn ?? table.KeyColumn;
            Result r = DataServices.ExecSQLNonSelect(GetProvider(), "DELETE FROM " + table.Name + " WHERE " + owner + " = @owner AND ATTACHMENTKEY = @attachment",
                new DBParameterCollection { new DBParameter("@owner", Value(owner)), new DBParameter("@attachment", Value("ATTACHMENTKEY")) });
            if (r.IsSuccess) IsLoaded = false;
            return r;
        }
    }

    /// <summary>A business object's attachment links: the rows of its link table under its key, in the order of the attachments' keys.</summary>
    public class AttachmentLinkCollection : ComponentCollection, IAttachmentLinkCollection
    {
        /// <summary>One order for every load, so a link's position in one loaded collection is its position in another.</summary>
        public override Result Initialize(string moniker, AccessControl.IAccessUser user, CDBProvider provider)
        {
            Result r = base.Initialize(moniker, user, provider);
            SetOrderBy("ATTACHMENTKEY", OrderByDirection.ASC);
            return r;
        }

        /// <summary>The owner's key column reads as the parent's key while no value is set for it.</summary>
        public override object GetProperty(string name)
        {
            object value = base.GetProperty(name);
            SchemaTable table = GetTheSchemaTable();
            if (value == null && Parent != null && string.Equals(name, table.ParentColumn ?? table.KeyColumn, System.StringComparison.OrdinalIgnoreCase))
                value = Parent.PrimaryKey;
            return value;
        }

        public void RemoveAt(int index)
        {
            ((IList)this).RemoveAt(index);
        }
    }
}
