using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Configuration;

namespace ServerControls.Tests
{
    internal static class TestSettings
    {
        /// <summary>
        /// On Mono, the first use of System.Web outside a hosted site (an HttpContext made by a test, the MapService
        /// SOAP client) hands ConfigurationManager over to the web configuration once, and the tests' App.config
        /// settings (the database connection) are lost for every later test. The hand-over is made here, when the
        /// tests load, and undone.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepAppConfig()
        {
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            object appConfig = ConfigurationManager.ConnectionStrings == null || field == null ? null : field.GetValue(null);
            WebConfigurationManager.GetWebApplicationSection("system.web/webServices");
            if (appConfig != null) field.SetValue(null, appConfig);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
