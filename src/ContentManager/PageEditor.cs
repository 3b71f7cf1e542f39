/*
 * Coordinates one markup edit. It loads the content from the container, resolves the requested id
 * to one present in that content, and passes both to the modifier, which saves through its own
 * container.
 */
using System;
using System.Web;

namespace Welririx.UI.Web.ContentManager
{
    public class PageEditor
    {
        private readonly IContainer _container;
        private readonly IIdDescovery _idDescovery;
        private readonly IContentModifier _modifier;

        public PageEditor(IContainer container, IIdDescovery idDescovery, IContentModifier modifier)
        {
            _container = container;
            _idDescovery = idDescovery;
            _modifier = modifier;
        }

        public void ModifyPosition(string container, string id, string left, string top, string right, string bottom)
        {
            var content = _container.GetContent();
            var controlId = _idDescovery.GetControlId(content, id);
            // An empty discovery result stops the edit before the modifier runs, so no file write
            // happens.
            if (string.IsNullOrWhiteSpace(controlId)) throw new ArgumentNullException("Could not find the control with the id " + id + " in the file");

            // right and bottom are forwarded into the modifier's width and height parameters, in
            // that order.
            _modifier.ModifyPosition(content, controlId, left, top, right, bottom);
        }

        public void ModifyLabelOffset(string container, string id, int offset)
        {
            var content = _container.GetContent();
            var controlId = _idDescovery.GetControlId(content, id);
            if (string.IsNullOrWhiteSpace(controlId)) throw new ArgumentNullException("Could not find the control with the id " + id + " in the file");

            _modifier.ModifyLabelOffset(content, controlId, offset);
        }
    }
}
