/*
 * Dispatches each applet event in a request to a public instance method of the matching applet and
 * collects what those methods return into the response envelope. Envelopes and their events are
 * handled in order. For each event, the view ID is set on storage, a clone of the current user is
 * entered as the security context, an applet instance is fetched, and the named method is invoked
 * by reflection with the event's parameters. IAction results go to the response's Actions list,
 * and other non-null results go to Results as strings.
 */
using System.Collections.Generic;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using Welririx.UI.Web;
using Welririx.UI.Web.Ajax.Actions;
using static Welririx.UI.Web.Storage.LocalStorage;

namespace Welririx.ServerControls.Ajax
{
    public class AppletManager 
    {

        public static void ProcessRequest(ServerSessionContext context)
        {
            ProcessAppletEnvelopes(context.Request.SessionEnvelope.AppletEnvelopes, context);
        }

        private static void ProcessAppletEnvelopes(IList<AppletEnvelope> envelopes, ServerSessionContext context)
        {
            foreach (AppletEnvelope envelope in envelopes)
            {
                foreach (EventMessage evt in envelope.AppletEvents)
                {
                    ProcessAppletEvent(context, envelope.Moniker, envelope.AppletID, evt);
                }
            }
        }

        /// <summary>
        /// Returns the action produced, or null when the applet lookup fails, no method passes the
        /// filter, or the method returns null or a non-action. ProcessAppletEnvelopes discards this
        /// return value.
        /// </summary>
        private static IAction ProcessAppletEvent(ServerSessionContext context, string moniker, string appid, EventMessage @event)
        {
            IAction action = null;
            // Set before the applet lookup, so storage used during lookup and during the method
            // call sees this event's view ID.
            Storage.ViewId = @event.VID;
           IAccessUser currentUser = UserSecurityService.IsCurrentUserAvailable ? UserSecurityService.CurrentUser : null;
            if (currentUser != null)
            {
                // The clone, not the original user, becomes the security context and is also
                // passed into the visual context and the applet lookup.
                currentUser = currentUser.CloneUser();
                UserSecurityService.EnterUserSecurityContext(currentUser);
            }

            var context1 = new VisualContext(@event.Source, null, null,
                appid, moniker, null, null, @event.VID, currentUser);

            VisualApplet applet;
            Result r = VisualApplet.GetAppletInstance(out applet, context1, currentUser, false);
            if (r.IsSuccess)
            {
                MethodInfo method =
                    applet.GetType().GetMethod(@event.MethodName, BindingFlags.Public | BindingFlags.Instance);
                // The method must exist, must not be a property accessor or operator
                // (IsSpecialName), and must be declared on VisualApplet or a subclass, so methods
                // declared on object, such as GetType, are excluded.
                if (method != null && !method.IsSpecialName && typeof(VisualApplet).IsAssignableFrom(method.DeclaringType))
                {
                    // The parameter array must fit the method's signature, or Invoke throws.
                    // Exceptions thrown inside the method arrive wrapped in
                    // TargetInvocationException.
                    object result = method.Invoke(applet, @event.Parameters);
                    if (result != null)
                    {
                        if (result is IAction)
                        {
                            action = (IAction)result;
                            // Tagging the action with its event ties each returned action to the
                            // event that produced it.
                            action.Source = @event;
                            context.Response.SessionEnvelope.Actions.Add(action);
                        }
                        else
                        {
                            // Any other return value is kept as text; for example, an int 42 is
                            // added as "42".
                            context.Response.SessionEnvelope.Results.Add(result.ToString());
                        }
                    }
                }
            }
            return action;
        }
    }
}
