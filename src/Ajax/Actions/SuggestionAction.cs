/*
 * Carries suggestion strings and a select rule to the client, writing them as Items and SelectRule
 * into the data the base Action serializes.
 */
using System;
using System.Collections.Generic;

namespace Welririx.UI.Web.Ajax.Actions
{
    public class SuggestionAction : Action
    {
        private IList<string> _items = new List<string>();

        public IList<string> Items
        {
            get { return _items; }
        }

        public string SelectRule
        {
            get;
            set;
        }

        public SuggestionAction(string selectRule, IEnumerable<string> list)
        {
            // Copies the sequence so later changes to it do not affect this action; a null list
            // throws here.
            foreach (string i in list)
            {
                _items.Add(i);
            }
            SelectRule = selectRule;
        }

        protected override void OnSerialize(IDictionary<string, object> data)
        {
            data["Items"] = _items;
            data["SelectRule"] = SelectRule;
        }

        public override string Name
        {
            get 
            {
                return "SuggestionAction";   
            }
        }
    }
}
