/*
 * Reads an asset configuration XML file once per process into static hashtables and answers
 * lookups from them, filtered by the calling user's licenses and access. Load must run first. It
 * parses families with their asset types, then named type lists that may refer to those families
 * or to earlier lists, then parent/child pairings. Every instance shares the resulting caches.
 * GetAssetTypes and GetChildAssets copy matching entries into a caller-supplied Hashtable keyed by
 * integer codes, and the small classes at the end are the records built during parsing and handed
 * back to callers.
 */
using System;
using System.IO;
using System.Xml;
using Welririx.Core;
using Welririx.Core.AccessControl;
using System.Collections;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// This class implements the reading and caching of the asset type configuration XML.
    /// This data is presented as a collection of AssetType, AssetList, and AssetViewer
    /// objects.
    /// </summary>
    public class AssetTypeConfig
    {
        /// <summary>
        /// Name of the file looked up inside the directory passed to Load.
        /// </summary>
        private const string			CONFIGFILENAME	= "AssetTypeConfig.config";
        /// <summary>
        /// Maps family id to AssetFamily. Like the other caches below, it is static, filled by Load
        /// and shared by every instance.
        /// </summary>
        private static Hashtable		_Families		= new Hashtable();
        /// <summary>
        /// Maps asset type id to AssetType; the other caches and every list refer to types by this
        /// id.
        /// </summary>
        private static Hashtable			_AssetTypes		= new Hashtable();
        /// <summary>
        /// Maps list id to AssetList. It holds one list per family, under the family's own id, as
        /// well as the named ASSETTYPELIST entries.
        /// </summary>
        private static Hashtable			_AssetLists		= new Hashtable();
        /// <summary>
        /// Maps integer TypeCode to the viewer moniker string of the first asset type seen with
        /// that code; look up with a boxed int, not a string.
        /// </summary>
        private static Hashtable			_AssetViewers	= new Hashtable();
        /// <summary>
        /// Maps parent id string to ParentList, used by the Child_ lists, GetChildAssets and
        /// GetParentAssetType.
        /// </summary>
        private static Hashtable            _Parents        = new Hashtable();
        /// <summary>
        /// Set after the first load attempt, whatever its outcome; read outside the lock as a fast
        /// path and again inside it.
        /// </summary>
        private static bool					isLoaded		= false;
        private static object				_sync			= new Object();
        /// <summary>
        /// Separator between entries in an ASSETTYPELIST types attribute.
        /// </summary>
        private	const			char		TYPEDELIMITER	= ';';

        public AssetTypeConfig()
        {
        }

        /// <summary>
        /// Loads the configuration information for the Asset Types.
        /// </summary>
        /// <param name="ApplicationPath">The fully qualified path to the XML file.</param>
        /// <returns>A Welririx.Core.Result object.</returns>
        public Result Load (string ApplicationPath)
        {
            Result result = Result.Success;
            // Double-checked locking: the outer test avoids taking the lock once loaded, and the
            // inner test stops a thread that waited on the lock from parsing the file again into
            // caches that are already filled.
            if (!isLoaded)
            {
                lock (_sync)
                {
                    if (!isLoaded)
                    {
                        XmlDocument xmlConfig = null;
                        result = XmlUtils.LoadXMLDomFromFile(Path.Combine(ApplicationPath, CONFIGFILENAME), ref xmlConfig);
                        if (result.IsSuccess)
                        {
                            result = ParseAndCacheAssetTypes(xmlConfig);
                        }
                        // Set even when reading or parsing failed, so later calls return Success
                        // without retrying and the caches keep whatever was added before the
                        // failure.
                        isLoaded = true;
                    }
                }
            }
            // Only the call that performed the load sees a failure result.
            return result;
        }

        /// <summary>
        /// Passes AssetTypeCode 1, which matters only for Child_ lists, where it is matched against
        /// child asset ids.
        /// </summary>
        public Result GetAssetTypes(IAccessUser usr, string ListID, string AssetTypeList, ref Hashtable RetList)
        {
            return GetAssetTypes(usr, ListID, AssetTypeList, 1, ref RetList);
        }

        /// <summary>
        /// Overloaded version of GetAssetTypes(IAccessUser usr, string ListID, string AssetTypeList, ref Hashtable RetList) 
        /// This version of GetAssetTypes will retrieve all of the assets that match the asset code that's specified in the 
        /// AssetTypeCode parameter.
        /// 
        /// Asset code 1: Normal asset
        /// Asset code 2: Parent asset
        /// Asset code 3: Child asset
        /// </summary>
        /// <param name="usr">An instance of a user object that implements the IAccessUser interface.</param>
        /// <param name="ListID">The ID of the list to return.</param>
        /// <param name="AssetTypeList">Comma delimited list.  This parameter becomes useful when you want to have a subset of
        ///  asset list but your list is defined using a wildcard "*".</param>
        /// <param name="AssetTypeCode">Asset Code (1-normal asset, 2-parent, 3-child).</param>
        /// <param name="RetList">Return list parameter by reference.</param>
        /// <returns>A Welririx.Core.Result object.</returns>
        public Result GetAssetTypes(IAccessUser usr, string ListID, string AssetTypeList, int AssetTypeCode, ref Hashtable RetList)
        {
            // Branches are tried in order, so an id that is both a list id and a type id resolves
            // as a list. Each RetList.Add throws if RetList already holds that key, including when
            // two returned types share a TypeCode.
            Result result = Result.Success;

            // "*" returns every cached type the user is licensed for, keyed by its integer
            // TypeCode.
            if (ListID == "*")
            {
                foreach (DictionaryEntry de in _AssetTypes)
                {
                    if (usr.HasPurchasedServerLicense(((AssetType)de.Value).License))
                    {
                        RetList.Add(((AssetType)de.Value).TypeCode, de.Value);
                    }
                }
            }
            else if (ListID == "DirectlySpecified")
            {
                // An empty or all-blank AssetTypeList leaves RetList unchanged and still returns
                // Success.
                if (AssetTypeList.Trim().Length > 0)
                {
                    // Builds a licensed-only index by TypeCode so the requested codes can be
                    // looked up directly.
                    Hashtable hashAssets = new Hashtable();
                    string[] ArrAssetType = AssetTypeList.Split(',');
                    int i = 0;
                    foreach (DictionaryEntry de in _AssetTypes)
                    {
                        if (usr.HasPurchasedServerLicense(((AssetType)de.Value).License))
                        {
                            hashAssets.Add(((AssetType)de.Value).TypeCode, de.Value);
                        }
                    }
                    for (int j = 0; j < ArrAssetType.Length; j++)
                    {
                        // Each entry must be an integer TypeCode, since int.Parse throws on
                        // anything else, such as "3,x". For "3,7" the keys 3 and 7 are added, with
                        // a null value for any code the user is not licensed for or that no type
                        // has.
                        i = int.Parse(ArrAssetType[j]);
                        RetList.Add(i, hashAssets[i]);
                    }
                }
            }
            else if (_AssetLists.Contains(ListID))
            {
                //To implement relationship asset type
                if (ListID.IndexOf("Child_") >= 0)
                {
                    // Applies only to ids present in _AssetLists that contain "Child_". For
                    // "Child_Report", arrList[1] is "Report", which is compared with each parent's
                    // type attribute. A parent qualifies only if it also has a child whose asset
                    // id equals AssetTypeCode as text. Results are keyed by the parent id as an
                    // integer and hold the type named by the parent's name attribute, with no
                    // license check on this path.
                    string[] arrList = ListID.Split('_');
                    foreach (DictionaryEntry de in _Parents)
                    {
                        if (((ParentList)de.Value).AssetType == arrList[1]
                            && ((ParentList)de.Value).Children.Contains(AssetTypeCode.ToString()))
                            RetList.Add(Converter.CastToInt(((ParentList)de.Value).ID),
                                _AssetTypes[((ParentList)de.Value).AssetName]);
                    }
                }
                else
                {
                    // Every entry of list.Assets is an id of a cached type, because family lists
                    // and expanded named lists are both built only from ids in _AssetTypes.
                    AssetList list = (AssetList)_AssetLists[ListID];
                    foreach (object item in list.Assets)
                    {
                        if (usr.HasPurchasedServerLicense(((AssetType)_AssetTypes[item]).License))
                        {
                            RetList.Add(((AssetType)_AssetTypes[item]).TypeCode, _AssetTypes[item]);
                        }
                    }
                }
            }
            else if (_Families.Contains(ListID))
            {
                foreach (DictionaryEntry de in _AssetTypes)
                {
                    if (((AssetType)de.Value).FamilyID == ListID && usr.HasPurchasedServerLicense(((AssetType)de.Value).License))
                    {
                        RetList.Add(((AssetType)de.Value).TypeCode, de);
                    }
                }
            }
            else if (_AssetTypes.Contains(ListID))
            {
                // ListID names a single asset type. It is returned only when licensed; otherwise
                // RetList is unchanged and Success is still returned.
                if (usr.HasPurchasedServerLicense(((AssetType)_AssetTypes[ListID]).License))
                {
                    RetList.Add(((AssetType)_AssetTypes[ListID]).TypeCode, _AssetTypes[ListID]);
                }
            }
            else
            {
                // Reached only when ListID matches none of the branches above; RetList is left as
                // it was.
                result = new Result(48000, ResultSeverity.Error, "'"+ListID+"' is not a valid asset list id or asset type id.");
            }

            return result;
        }

        /// <summary>
        /// Adds the children of the parent whose id text equals ParentAssetCode, keyed by each
        /// child's asset id as an integer. Only types the user both has edit access to and holds a
        /// license for are kept, and Success is returned whether or not the parent exists.
        /// </summary>
        public Result GetChildAssets(IAccessUser usr, int ParentAssetCode, ref Hashtable RetList)
        {
            foreach (DictionaryEntry de in _Parents)
            {
                // This is a string comparison, so a parent declared with id "07" never matches
                // code 7.
                if (((ParentList)de.Value).ID == ParentAssetCode.ToString())
                {
                    foreach (DictionaryEntry des in ((ParentList)de.Value).Children)
                    {
                        ChildList dlist = (ChildList)des.Value;
                        // The child's name attribute must be a key of _AssetTypes, since the cast
                        // and the EditAccess read below assume a type was found.
                        object atype = _AssetTypes[dlist.AssetType];
                        if(usr.HasAccess(((AssetType)atype).EditAccess) && 
                            usr.HasPurchasedServerLicense(((AssetType)atype).License))
                            RetList.Add(Converter.CastToInt(dlist.ID),
                                _AssetTypes[dlist.AssetType]);
                    }
                }
            }
            return Welririx.Core.Result.Success;
        }

        /// <summary>
        /// Writes the type attribute of the parent whose id equals ParentAssetCode into AssetType.
        /// Because _Parents is keyed by that id, at most one parent matches, and AssetType is left
        /// untouched when none does.
        /// </summary>
        public Result GetParentAssetType(int ParentAssetCode, ref string AssetType)
        {
            foreach (DictionaryEntry de in _Parents)
            {
                if (((ParentList)de.Value).ID == ParentAssetCode.ToString())
                {
                    AssetType = ((ParentList)de.Value).AssetType;
                }
            }
            return Welririx.Core.Result.Success;
        }

        /// <summary>
        /// Used to determine if the ListID is a valid one.
        /// </summary>
        /// <param name="ListID">ID of the asset list.</param>
        /// <returns>True is ListID is a valid asset list. False if it is not. </returns>
        public bool IsValidAssetTypeListID(string ListID)
        {
            // Family ids count as valid because each family is also stored as a list.
            // "DirectlySpecified" and bare asset type ids return false here, although
            // GetAssetTypes accepts them.
            return (ListID == "*" || _AssetLists.Contains(ListID));
        }

        /// <summary>
        /// Used to determine if the AssetTypeID is a valid one.
        /// </summary>
        /// <param name="AssetTypeID">ID of the asset type.</param>
        public bool IsValidAssetTypeID(string AssetTypeID)
        {
            return _AssetTypes.Contains(AssetTypeID);
        }

        /// <summary>
        /// These lookups return null for an unknown key. For the record types they hand out the
        /// cached objects themselves, so changes a caller makes are seen by every later caller.
        /// </summary>
        public object GetFamily(object key)
        {
            return _Families[key];
        }
        public object GetAssetType(object key)
        {
            return _AssetTypes[key];
        }
        public object GetAssetList(object key)
        {
            return _AssetLists[key];
        }
        public object GetAssetViewer(object key)
        {
            return _AssetViewers[key];
        }

        /// <summary>
        /// Fills the static caches in three passes whose order matters: families and their types
        /// first, so that named lists can refer to them; named lists second; and parent/child
        /// pairings last, skipped if a named list failed. Duplicate ids keep the first entry seen.
        /// A missing required attribute throws from .Value rather than producing a failed Result.
        /// </summary>
        private Result ParseAndCacheAssetTypes(XmlDocument xmlConfig)
        {
            Result result = Result.Success;

            XmlNodeList nfamilies = xmlConfig.SelectNodes("//ASSETCONFIG/FAMILIES/FAMILY");
            foreach (XmlNode nfamily in nfamilies)
            {
                // The family id doubles as the id of an asset list holding that family's types.
                string id = nfamily.Attributes["id"].Value;
                string displayName = nfamily.Attributes["displayname"].Value;
                AssetFamily family = new AssetFamily(id, displayName);
                if (!_Families.Contains(id))
                {
                    _Families.Add(id, family);
                }
                ArrayList alist = new ArrayList();
                XmlNodeList nassets = nfamily.SelectNodes("ASSET");
                foreach (XmlNode nasset in nassets)
                {
                    AssetType at = new AssetType();
                    at.ID = nasset.Attributes["id"].Value;
                    at.FamilyID = id;
                    at.ShortDisplayname = nasset.Attributes["shortdisplayname"].Value;
                    at.FullDisplayname = nasset.Attributes["fulldisplayname"].Value;
                    at.AppletMoniker = nasset.Attributes["appletmoniker"].Value;
                    at.EditAccess = Converter.CastToInt(nasset.Attributes["edit"].Value);
                    // viewermoniker is the only optional asset attribute; without it the type
                    // keeps its default moniker, and that default is what _AssetViewers stores.
                    if (nasset.Attributes["viewermoniker"] != null)
                    {
                        at.ViewerMoniker = nasset.Attributes["viewermoniker"].Value;
                    }
                    at.TypeCode = Converter.CastToInt(nasset.Attributes["typecode"].Value);
                    // On a duplicate asset id the first type stays cached, but the id is still
                    // added to this family's list below, where it resolves to that first type.
                    if (!_AssetTypes.Contains(at.ID))
                    {
                        _AssetTypes.Add(at.ID, at);
                    }
                    // Only the first type with a given TypeCode supplies the viewer moniker.
                    if (!_AssetViewers.Contains(at.TypeCode))
                    {
                        _AssetViewers.Add(at.TypeCode, at.ViewerMoniker);
                    }
                    // Set after the object is cached; the cache holds the same reference, so the
                    // stored type still receives the license.
                    at.License = nasset.Attributes["license"].Value;
                    alist.Add(at.ID);
                }
                AssetList list = new AssetList();
                list.ID = id;
                // AssetsString holds the family id here, not a delimited list.
                list.AssetsString = id;
                list.Assets = alist;
                if (!_AssetLists.Contains(id))
                {
                    _AssetLists.Add(id, list);
                }
            }

            XmlNodeList nlists = xmlConfig.SelectNodes("//ASSETCONFIG/ASSETTYPELISTS/ASSETTYPELIST");
            foreach (XmlNode nlist in nlists)
            {
                AssetList list = new AssetList();
                list.ID = nlist.Attributes["id"].Value;
                // The types attribute is required; an ASSETTYPELIST without it throws.
                list.AssetsString = nlist.Attributes["types"].Value;
                if (list.AssetsString != string.Empty && list.AssetsString.Length > 0)
                {
                    // Expansion reads the caches as they stand, so a bracketed reference must name
                    // a family or a list that appears earlier in the file. "*" sees every type
                    // because all families were parsed before this loop.
                    result = ExpandAllListTypes(list.AssetsString, list.Assets);
                }
                // A failed expansion stops the loop: the failing list and all lists after it are
                // not cached, and the parent/child pass below is skipped.
                if (result.HasFailed)
                {
                    break;
                }
                if (!_AssetLists.Contains(list.ID))
                {
                    _AssetLists.Add(list.ID, list);
                }
            }

            if (result.IsSuccess)
            {
                //Parent and Child List
                XmlNodeList nPariedLists = xmlConfig.SelectNodes("//ASSETCONFIG/PARENTCHILDLISTS/PARENT");
                foreach (XmlNode nPariedlist in nPariedLists)
                {
                    ParentList parentList = new ParentList();
                    parentList.ID = nPariedlist.Attributes["id"].Value;
                    parentList.AssetName = nPariedlist.Attributes["name"].Value;
                    parentList.AssetType = nPariedlist.Attributes["type"].Value;
                    // Children are keyed by the child's assetid attribute, which GetAssetTypes
                    // compares with AssetTypeCode and GetChildAssets turns into the result key.
                    Hashtable htChildList = new Hashtable();

                    XmlNodeList nChildList = nPariedlist.SelectNodes("CHILD");
                    foreach (XmlNode nChild in nChildList)
                    {
                        ChildList childList = new ChildList();
                        childList.ID = nChild.Attributes["assetid"].Value;
                        childList.AssetType = nChild.Attributes["name"].Value;
                        // Hashtable.Add throws if one parent lists the same assetid twice.
                        htChildList.Add(childList.ID, childList);
                    }
                    parentList.Children = htChildList;

                    // A later PARENT whose id was already seen is dropped.
                    if (!_Parents.Contains(parentList.ID))
                    {
                        _Parents.Add(parentList.ID, parentList);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Strips a delimited list of asset IDs and asset type list IDs into a 
        /// collection of asset IDs.  If an asset type list ID is given, and that
        /// cannot be found, an appropriate validation error will be returned.
        /// </summary>
        private Result ExpandAllListTypes(string DelimitedTypeList, ArrayList ReturnList)
        {
            // Entries after a bad one are still expanded, and the result holds the error from the
            // last bad entry. ReturnList keeps everything added along the way.
            Result result = Result.Success;
            // Entries are not trimmed, so "Doc; Image" looks up " Image" and fails with 48002. For
            // "Doc;[Reports];*" the list gets Doc, then each id from list Reports, then every
            // remaining cached type id, with duplicates skipped by the Contains checks.
            string[] lists = DelimitedTypeList.Split(TYPEDELIMITER);
            foreach (string s in lists)
            {
                string strTyp = s;
                if (strTyp == "*")
                {
                    foreach (DictionaryEntry de in _AssetTypes)
                    {
                        // Ids from "*" follow Hashtable enumeration order, not the order in the
                        // file.
                        if (!ReturnList.Contains(((AssetType)de.Value).ID))
                        {
                            ReturnList.Add(((AssetType)de.Value).ID);
                        }
                    }
                }
                else if (strTyp.StartsWith("[") && strTyp.EndsWith("]"))
                {
                    //it's an asset list id so strip the brackets off and
                    //add the assets of that list
                    strTyp = strTyp.Substring(1, strTyp.Length - 2);
                    // Only the referenced list's asset ids are copied. Its own bracketed
                    // references were already expanded when it was cached.
                    if (_AssetLists.Contains(strTyp))
                    {
                        AssetList list = (AssetList)_AssetLists[strTyp];
                        foreach (object item in list.Assets)
                        {
                            string strTMP = (string)item;
                            if (!ReturnList.Contains(strTMP))
                            {
                                ReturnList.Add(strTMP);
                            }
                        }
                    }
                    else
                    {
                        // Error 48001: the bracketed name is neither a family nor a list cached so
                        // far.
                        result = new Result(48001, ResultSeverity.Error, 
                            "Asset list types ('" + DelimitedTypeList + "') has an invalid asset type list id ('" + strTyp + "' ).");
                    }
                }
                else if (_AssetTypes.Contains(strTyp))
                {
                    //it's an actual asset type.  add it to the return list
                    if (!ReturnList.Contains(strTyp))
                    {
                        ReturnList.Add(strTyp);
                    }
                }
                else
                {
                    // Error 48002: the entry is not a known asset type id.
                    result = new Result(48002, ResultSeverity.Error, 
                        "Asset list types ('" + DelimitedTypeList + "') has an invalid asset type id ('" + strTyp + "' ).");
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Simple data structure class to hold values parsed from the config XML file
    /// for the asset types.
    /// </summary>
    public class AssetType
    {
        /// <summary>
        /// Fields not set during parsing keep these defaults; of the parsed asset attributes, only
        /// viewermoniker may be absent.
        /// </summary>
        private string		_ID						= "";
        private string		_FamilyID				= "";
        private string		_ShortDisplayname		= "";
        private string		_FullDisplayName		= "";
        private string		_AppletMoniker			= "";
        private string		_ViewerMoniker			= "";
        /// <summary>
        /// Integer key used for GetAssetTypes results and for _AssetViewers.
        /// </summary>
        private int			_TypeCode				= 0;
        /// <summary>
        /// Access level passed to IAccessUser.HasAccess by GetChildAssets.
        /// </summary>
        private int			_EditAccess				= 0;
        /// <summary>
        /// License name passed to IAccessUser.HasPurchasedServerLicense before a type is returned.
        /// </summary>
        private string		_License				= "";

        public AssetType()
        {
        }

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string FamilyID
        {
            get { return _FamilyID; }
            set { _FamilyID = value; }
        }
        public string ShortDisplayname
        {
            get { return _ShortDisplayname; }
            set { _ShortDisplayname = value; }
        }
        public string FullDisplayname
        {
            get { return _FullDisplayName; }
            set { _FullDisplayName = value; }
        }
        public string AppletMoniker
        {
            get { return _AppletMoniker; }
            set { _AppletMoniker = value; }
        }
        public string ViewerMoniker
        {
            get { return _ViewerMoniker; }
            set { _ViewerMoniker = value; }
        }
        public int TypeCode
        {
            get { return _TypeCode; }
            set { _TypeCode = value; }
        }
        public int EditAccess
        {
            get { return _EditAccess; }
            set { _EditAccess = value; }
        }
        public string License
        {
            get { return _License; }
            set { _License = value; }
        }

    }


    /// <summary>
    /// Simple data structure class to hold values parsed from the config XML file
    /// for the asset families.
    /// </summary>
    public class AssetFamily
    {
        private string		_ID				= "";
        private string		_DisplayName	= "";

        public AssetFamily(string _id, string _disname)
        {
            ID = _id;
            DisplayName = _disname;
        }

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }
    }

    /// <summary>
    /// Simple data structure class to hold values parsed from the config XML file
    /// for the asset list.
    /// </summary>
    public class AssetList
    {
        private string		_ID				= "";
        private string		_AssetsString	= "";
        /// <summary>
        /// Each AssetList starts with its own empty list, which ExpandAllListTypes fills in place
        /// for named lists; family lists replace it with their own list.
        /// </summary>
        private ArrayList	_AssetList		= new ArrayList();

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string AssetsString
        {
            get { return _AssetsString; }
            set { _AssetsString = value; }
        }
        public ArrayList Assets
        {
            get { return _AssetList; }
            set { _AssetList = value; }
        }
    }

    /// <summary>
    /// Holds one PARENT element: its id, the name of the asset type it returns, its type attribute
    /// matched by Child_ lists, and its children as ChildList values keyed by child asset id.
    /// </summary>
    public class ParentList
    {
        private string _ID = "";
        private string _AssetName = "";
        private string _Type = "";
        private Hashtable _Children = new Hashtable();

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string AssetName
        {
            get { return _AssetName; }
            set { _AssetName = value; }
        }
        public string AssetType
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public Hashtable Children
        {
            get { return _Children; }
            set { _Children = value; }
        }
    }
    
    /// <summary>
    /// Holds one CHILD element: its asset id, used as the integer result key, and in AssetType the
    /// id of the cached type it stands for, taken from the name attribute.
    /// </summary>
    public class ChildList
    {
        private string _ID = "";
        private string _AssetType = "";

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public string AssetType
        {
            get { return _AssetType; }
            set { _AssetType = value; }
        }
    }

}
