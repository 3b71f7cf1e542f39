/*
 * Lets a caller that holds only an IComponent ask for its enhancement component, passing the
 * request to Component when the object is one.
 */
using Welririx.Core.AccessControl;

namespace Welririx.Core.Business
{
    public static class ComponentEnhancements
    {
        /// <summary>The enhancement component of a component held as an IComponent (see <see cref="Component.GetEnhancementComponent"/>).</summary>
        public static Result GetEnhancementComponent(this IComponent parent, string parentProperty, string childProperty, string childMoniker,
            out IComponent component, IAccessUser user)
        {
            component = null;
            Component owner = parent as Component;
            // Any other implementation gets error 2043, with component left null.
            if (owner == null)
                return new Result(parent, 2043, ResultSeverity.Error, parent.MonikerName + " cannot have an enhancement component.");
            return owner.GetEnhancementComponent(parentProperty, childProperty, childMoniker, out component, user);
        }
    }
}
