namespace Welririx.Core.CodeDefinitionAccess
{
    /// <summary>The rights that adding, editing and deleting the codes of a code table need (Core.CODEDEFINITION).</summary>
    public class CodeDefAccessItem
    {
        public int AddAccess { get; set; }
        public int EditAccess { get; set; }
        public int DeleteAccess { get; set; }
    }
}
