using System;
using System.IO;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;

namespace ServerControls.Tests.GIS
{
    /// <summary>
    /// The application the map tests run in: the map configuration of GIS/Config with the provider set to the
    /// in-process map server, and the start's clerk (db/start) as the current user.
    /// </summary>
    public static class MapSite
    {
        private static readonly object s_oLock = new object();
        private static string s_sFolder;

        public static IAccessUser Enter()
        {
            lock (s_oLock)
            {
                if (s_sFolder == null)
                {
                    string sConfig = Path.Combine(MapServerHost.OutputFolder, "GIS", "Config");
                    string sFolder = Path.Combine(Path.GetTempPath(), "mapsite-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Path.Combine(sFolder, "Config"));
                    foreach (string sFile in Directory.GetFiles(sConfig))
                    {
                        File.Copy(sFile, Path.Combine(sFolder, "Config", Path.GetFileName(sFile)));
                    }
                    File.WriteAllText(Path.Combine(sFolder, "Config", "MapDrawerProviders.config"),
                        "<PROVIDERS><PROVIDER name=\"Test\" default=\"true\" service=\"" + MapServerHost.Shared.ServiceUrl + "\" /></PROVIDERS>");
                    s_sFolder = sFolder;
                }
                ServerApplication.Initialize(s_sFolder);
            }
            IAccessUser oUser = Agency.AgencySite.Clerk();
            UserSecurityService.EnterUserSecurityContext(oUser);
            return oUser;
        }
    }
}
