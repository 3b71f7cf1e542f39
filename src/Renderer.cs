/*
 * Gathers client-side control bags and commands during rendering and turns them into one
 * JavaScript string in ToString. The bags become a single create([...]) call. The setup, init and
 * ordinary commands are grouped by view id, and each group is wrapped in a GetView block that runs
 * them inside one function.
 */
namespace Welririx.UI.Web
{
    using System.Collections.Generic;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.IO;
    using System.Linq;

    using UI = Welririx.UI.Web.Controls;

    public class Renderer
    {
        List<IBag> _controls = new List<IBag>();
        List<UI.Command> _commands = new List<Welririx.UI.Web.Controls.Command>();

        List<UI.Command> _init = new List<UI.Command>();
        List<UI.Command> _setup = new List<UI.Command>();



        public void Add(IBag bag)
        {
            if (_controls == null)
            {
                _controls = new List<IBag>();
            }
            _controls.Add(bag);



        }

        public void Add(Welririx.UI.Web.Controls.Command cmd)
        {
            if (_commands == null)
            {
                _commands = new List<Welririx.UI.Web.Controls.Command>();
            }
            _commands.Add(cmd);
        }

        public void AddInit(Welririx.UI.Web.Controls.Command cmd)
        {
            if (_init == null)
            {
                _init = new List<Welririx.UI.Web.Controls.Command>();
            }
            _init.Add(cmd);
        }

        public void AddSetup(Welririx.UI.Web.Controls.Command cmd)
        {
            if (_setup == null)
            {
                _setup = new List<Welririx.UI.Web.Controls.Command>();
            }
            _setup.Add(cmd);
        }

        public override string ToString()
        {
            List<string> fLOut = new List<string>();
            List<string> cLOut = new List<string>();

            // Each bag's ToString output is joined with commas inside the array; with no bags the
            // result is "create( [  ]);".
            foreach (IBag controlBag in _controls)
            {
                fLOut.Add(controlBag.ToString());
            }

            StringBuilder tmpCommands = new StringBuilder();

            using (StringWriter sWriter = new StringWriter(tmpCommands))
            {
                using (HtmlTextWriter writer = new HtmlTextWriter(sWriter))
                {
                    RenderCommands(writer);
                }
            }

            return string.Format("create( [ {0} ]);", string.Join(",", fLOut.ToArray())) + tmpCommands.ToString();
        }


        void RenderCommands(HtmlTextWriter writer)
        {
            //
            // Need to group comands by view id
            //
            IEnumerable<IGrouping<string, UI.Command>> groupings
                = _setup.Concat(_init).Concat(_commands).GroupBy(x => x.ViewId??string.Empty);

            foreach (IGrouping<string, UI.Command> group in groupings)
            {
                // Doubled braces are literal braces for the format string; the view id is inserted
                // as it is between single quotes.
                writer.Write(
                    "var view = GetView('{0}'); view.create([function () {{ var cview = view; ",
                    group.Key);

                foreach (UI.Command cmd in group)
                {
                    // Quick-string commands write their Script text directly, while other commands
                    // render as controls through RenderControl.
                    if (cmd is UI.IQuickStringCommand)
                    {
                        writer.WriteLine(((UI.IQuickStringCommand)cmd).Script);
                    }
                    else
                    {
                        cmd.RenderControl(writer);
                    }
                }

                // Closes the function and array opened by the header written for this group.
                writer.WriteLine("} ]);");
            }
        }

    }
}
