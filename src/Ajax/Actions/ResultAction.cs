using Welririx.Core;

namespace Welririx.UI.Web.Ajax.Actions
{
    /// <summary>
    /// Represents a posting of a result (typically an error).
    /// </summary>
    public class ResultAction : Action
    {
        private Result _res;
        private IAction _action;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultAction"/> class.
        /// </summary>
        /// <param name="res">The res.</param>
        public ResultAction(Result res)
        {
            _res = res;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultAction"/> class.
        /// </summary>
        /// <param name="res">The res.</param>
        /// <param name="originatingAction">The originating action.</param>
        public ResultAction(Result res, IAction originatingAction)
        {
            _res = res;
            // The originating action is stored but not written by OnSerialize.
            _action = originatingAction;
        }


        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get { return "ResultAction"; }
        }

        /// <summary>
        /// Called when the action is being serialized.
        /// </summary>
        /// <param name="data">The data.</param>
        protected override void OnSerialize(System.Collections.Generic.IDictionary<string, object> data)
        {
            // Assumes a non-null Result; a null passed to the constructor fails here at
            // serialization time, not at construction.
            data["Severity"] = _res.Severity;
            data["Description"] = _res.Description;
            if (_res.Exception != null)
            {
                // "Exception" is written only when one exists, so the browser must treat the key
                // as optional.
                data["Exception"] = _res.Exception;
            }
        }
    }
}
