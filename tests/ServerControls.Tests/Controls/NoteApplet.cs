using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;

namespace ServerControls.Tests.Controls
{
    /// <summary>
    /// The contained applet of Note.ascx: the record note of the key its container hands it, as "Note"; its save updates
    /// the note.
    /// </summary>
    public class NoteApplet : ContainedVisualApplet
    {
        protected override string PageUrl { get { return "/Note.ascx"; } }

        protected override Result InitialLoad()
        {
            IComponent note = NewComponent("Welririx.Start.RecordNote");
            note.PrimaryKey = PrimaryKey;
            Result result = note.LoadByKey();
            if (result.IsSuccess) AddComponent(note, "Note");
            return result.HasFailed ? result : base.InitialLoad();
        }

        public override Result DefaultUpdateRule()
        {
            return CompList.GetByID("Note").Update();
        }
    }
}
