using System.Web;

namespace Welririx.UI.Web.Storage
{
    /// <summary>
    /// Provides local variable storage for the current request.  This is a transparent mechanism for storing 
    /// data local to only the current request being processed by the engine.
    /// </summary>
    /// <remarks>
    /// This class is a singleton.  This singleton is intended for internal use only by the clientcontrols
    /// podule (assembly) to store request specific data.  This classed is implented as a singleton because
    /// it is framework specific which mechanism is availble for storing the data locally to the thread or
    /// ASP.NET HttpContext object.  
    /// </remarks>
    public sealed class LocalStorage
    {
        private LocalStorage()
        {
        }


        public static IRequestStorage Storage
        {
            get 
            {
                // The storage kind is chosen once, from whether the first caller has an
                // HttpContext. Later callers share that object whatever their own context.
                if (_storage == null)
                {
                    lock (_lockInstance)
                    {
                        if (HttpContext.Current == null)
                        {
                            _storage = new ThreadLocalStorage();
                        }
                        else
                        {
                            _storage = new HttpRequestLocalStorage();
                        }
                    }
                }
                return _storage;
            }
        }
        private static object _lockInstance = new object();
        private static IRequestStorage _storage = null;
    }
}
