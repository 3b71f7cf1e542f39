/*
 * Holds a user's dashboard layout as a tree: each DashboardUserConfig owns panels, each panel owns
 * gauges, and every child keeps a reference to its parent so it can reach its matching global
 * configuration element by walking upward. Objects are built either from global configuration,
 * which supplies defaults, or from saved XML (PANEL with CTRL children, CTRL with CTRLPARAM
 * children), and ToXml writes that same shape back. Clone deep-copies child lists and parameter
 * dictionaries and rewires parent references, so a copy can be edited without touching the
 * original. Gauge settings are stored as strings in a StringDictionary and parsed by typed
 * properties on every read, with defaults for absent keys.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// Typed wrapper over CollectionBase; the string indexer and ShowingCount scan the list in
    /// order.
    /// </summary>
    [Serializable()]
    public class DashboardPanelUserConfigCollection : CollectionBase
	{
		public void Add(DashboardPanelUserConfig config) { this.List.Add(config); }
		public void Remove(DashboardPanelUserConfig config) { this.List.Remove(config); }
		public DashboardPanelUserConfig this[int i]
		{
			get { return this.List[i] as DashboardPanelUserConfig; }
			set { this.List[i] = value; }
		}
		/// <summary>
		/// Linear search returning the first panel whose PanelId matches exactly and
		/// case-sensitively, or null when none does.
		/// </summary>
		public DashboardPanelUserConfig this[string panelId]
		{
			get
			{
				foreach(DashboardPanelUserConfig panel in this)
					if(panel.PanelId.Equals(panelId))
						return panel;
				return null;
			}
		}
		/// <summary>
		/// Counts only panels whose Show flag is set; for example, three panels with Show true,
		/// false and true give 2.
		/// </summary>
		public virtual int ShowingCount
		{
			get
			{
				int count = 0;
				foreach(DashboardPanelUserConfig panel in this)
					if(panel.Show) count++;
				return count;
			}
		}
	}

	[Serializable()]
    public class DashboardPanelUserConfig
    {
        private string m_PanelId;
        private DashboardUserConfig m_Parent;
        private bool m_Show;
		private int m_MaxRec;
		private int m_AccessId;
		private DashboardGaugeUserConfigCollection m_GaugeConfigs;
        /// <summary>
        /// A panel built from global configuration starts hidden and holds exactly one gauge, made
        /// from the panel's Control element with no parameters.
        /// </summary>
        internal DashboardPanelUserConfig(Welririx.Core.ConfigurationNew.Derived.Dashboard.PanelConfigElement panelConfig, DashboardUserConfig parent)
        {
            m_PanelId = panelConfig.Name;
            m_GaugeConfigs = new DashboardGaugeUserConfigCollection();
            m_Parent = parent;
			m_MaxRec = panelConfig.MaximumRecords;
			m_Show = false;
			m_AccessId = panelConfig.AccessID;
			Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement gaugeConfig = panelConfig.Control;
            m_GaugeConfigs.Add(new DashboardGaugeUserConfig(gaugeConfig, this));
        }

		/// <summary>
		/// MemberwiseClone copies the id, flag and numbers but would leave the copy pointing at the
		/// original parent and gauge list, so both are replaced and each gauge is cloned with the
		/// new panel as its parent.
		/// </summary>
		public DashboardPanelUserConfig Clone(DashboardUserConfig parent)
		{
			DashboardPanelUserConfig config = this.MemberwiseClone() as DashboardPanelUserConfig;
			config.m_Parent = parent;
			config.m_GaugeConfigs = new DashboardGaugeUserConfigCollection();

			foreach(DashboardGaugeUserConfig gauge in UserGaugeConfigs)
				config.m_GaugeConfigs.Add(gauge.Clone(config));

			return config;
		}

		/// <summary>
		/// Attributes maxrec and show must be present and parseable, since int.Parse and bool.Parse
		/// throw on the empty string GetAttribute returns for a missing attribute; accId is
		/// optional and stays 0 when empty. GetElementsByTagName finds CTRL elements at any depth
		/// below this PANEL.
		/// </summary>
		internal DashboardPanelUserConfig(XmlElement element, DashboardUserConfig parent)
        {
            m_PanelId = element.GetAttribute("name");
            m_GaugeConfigs = new DashboardGaugeUserConfigCollection();
            m_Parent = parent;
            m_MaxRec = int.Parse(element.GetAttribute("maxrec"));
            m_Show = bool.Parse(element.GetAttribute("show"));
            string aid = element.GetAttribute("accId");
            if( aid.Length > 0)
                m_AccessId = int.Parse(aid);
            foreach(XmlElement ctrl in element.GetElementsByTagName("CTRL"))
            {
                m_GaugeConfigs.Add(new DashboardGaugeUserConfig(ctrl, this));
            }
        }

        /// <summary>
        /// accId is always written, and bool.ToString gives "True" or "False", which bool.Parse
        /// reads back, so the output round-trips through the XML constructor.
        /// </summary>
        internal void ToXml(XmlDocument doc, XmlElement parent)
        {
            XmlElement display = doc.CreateElement("PANEL");
            parent.AppendChild(display);
            display.SetAttribute("name", m_PanelId);
            display.SetAttribute("maxrec", m_MaxRec.ToString());
            display.SetAttribute("show", m_Show.ToString());
            display.SetAttribute("accId", m_AccessId.ToString());

            foreach(DashboardGaugeUserConfig gauge in m_GaugeConfigs)
                gauge.ToXml(doc, display);
        }

        //	Meant for server-side use - on client, no access to this object
        public Welririx.Core.ConfigurationNew.Derived.Dashboard.PanelConfigElement DashboardPanelGlobalConfig
        {   get
            {
                // Resolves through the owning dashboard; null when that dashboard has no global
                // configuration, otherwise whatever GetPanel returns for this panel id.
                Welririx.Core.ConfigurationNew.Derived.Dashboard.DashboardConfigElement dashConfig = m_Parent.DashboardGlobalConfig;
                if(dashConfig == null)
                    return null;
                return dashConfig.GetPanel(m_PanelId);
            }
        }

        public bool Show
        {	get { return m_Show; }
            set { m_Show = value; }
		}

		public int MaxRec
		{	get { return m_MaxRec; }
            set { m_MaxRec = value; }
		}

		public int AccessId
		{	get { return m_AccessId; }
            set { m_AccessId = value; }
		}

		public DashboardGaugeUserConfigCollection UserGaugeConfigs
		{ get { return m_GaugeConfigs; }
		}

		public string PanelId { get {return m_PanelId;} }

        public DashboardUserConfig DashboardUserConfig { get { return m_Parent; } }
    }

    [Serializable()]
    public class DashboardGaugeUserConfigCollection : CollectionBase
	{
		public void Add(DashboardGaugeUserConfig config) { this.List.Add(config); }
		public void Remove(DashboardGaugeUserConfig config) { this.List.Remove(config); }
		public DashboardGaugeUserConfig this[int i]
		{
			get { return this.List[i] as DashboardGaugeUserConfig; }
			set { this.List[i] = value; }
		}
		/// <summary>
		/// Same first-match, case-sensitive linear search as the panel collection, returning null
		/// when no gauge id matches.
		/// </summary>
		public DashboardGaugeUserConfig this[string gaugeId]
		{
			get
			{
				foreach(DashboardGaugeUserConfig gauge in this)
					if(gauge.GaugeId.Equals(gaugeId))
						return gauge;
				return null;
			}
		}
	}

	[Serializable()]
    public class DashboardGaugeUserConfig
    {
        private string m_GaugeId;
        private DashboardPanelUserConfig m_Parent;
		private StringDictionary m_Params;
		/// <summary>
		/// Starts with no parameters, so every typed property below returns its default until it is
		/// set.
		/// </summary>
		internal DashboardGaugeUserConfig(Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement gaugeConfig, DashboardPanelUserConfig parent)
        {
            m_GaugeId = gaugeConfig.Name;
            m_Params = new StringDictionary();
            m_Parent = parent;
        }

		/// <summary>
		/// StringDictionary.Add throws on a duplicate name, and the dictionary compares keys
		/// case-insensitively, so two CTRLPARAM elements whose names differ only in case also
		/// throw.
		/// </summary>
		internal DashboardGaugeUserConfig(XmlElement element, DashboardPanelUserConfig parent)
		{
			m_GaugeId = element.GetAttribute("name");
			m_Params = new StringDictionary();
			m_Parent = parent;
			foreach(XmlElement param in element.GetElementsByTagName("CTRLPARAM"))
			{
				m_Params.Add(param.GetAttribute("name"), param.GetAttribute("value"));
			}
		}

		/// <summary>
		/// Entries are copied into a fresh dictionary so parameter edits on the clone do not show
		/// up in the original; the indexer is used, so no duplicate-key error can arise.
		/// </summary>
		public DashboardGaugeUserConfig Clone(DashboardPanelUserConfig parent)
		{
			DashboardGaugeUserConfig config = this.MemberwiseClone() as DashboardGaugeUserConfig;
			config.m_Parent = parent;
			config.m_Params = new StringDictionary();

			foreach(DictionaryEntry entry in m_Params)
				config.m_Params[entry.Key as string] = entry.Value as string;

			return config;
		}

		/// <summary>
		/// Writes one CTRLPARAM per entry; StringDictionary hands keys back lower-cased, so a key
		/// set as "ShowPoints" is written as "showpoints", which reads back as the same key.
		/// </summary>
		internal void ToXml(XmlDocument doc, XmlElement parent)
		{
			XmlElement ctrl = doc.CreateElement("CTRL");
			parent.AppendChild(ctrl);
			ctrl.SetAttribute("name", m_GaugeId);

			XmlElement param;
			foreach(DictionaryEntry entry in m_Params)
			{
				param = doc.CreateElement("CTRLPARAM");
				ctrl.AppendChild(param);
				param.SetAttribute("name", entry.Key as string);
				param.SetAttribute("value", entry.Value as string);
			}
		}

		public string GaugeId { get {return m_GaugeId;} }
        public StringDictionary Parameters { get { return m_Params; } }
        //	Meant for server-side use - on client, no access to this object
        public Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement DashboardGaugeGlobalConfig  
        {
            get
            {
                // Walks up through the parent panel; null when the panel cannot resolve its global
                // configuration.
                Welririx.Core.ConfigurationNew.Derived.Dashboard.PanelConfigElement panelConfig = m_Parent.DashboardPanelGlobalConfig;
                if(panelConfig == null)
                    return null;
                return panelConfig.Control;
            }
        }

        public DashboardPanelUserConfig DashboardPanelUserConfig { get { return m_Parent; } }

		/// <summary>
		/// An absent key means true; a stored value must be "True" or "False" in any letter case,
		/// or bool.Parse throws.
		/// </summary>
		public bool ShowPoints
		{	get 
			{
				if(!m_Params.ContainsKey("ShowPoints"))
					return true;
				return bool.Parse(m_Params["ShowPoints"]);
			}
			set { m_Params["ShowPoints"] = value.ToString(); }
		}

		/// <summary>
		/// Defaults to 1.0 and is the multiplier the range start values apply to fraction-based
		/// keys. Values are written with ToString and read with double.Parse, both using the
		/// current culture.
		/// </summary>
		public double MaxValue
		{   get 
			{
				if(!m_Params.ContainsKey("MaxValue"))
					return 1.0d;
				return double.Parse(m_Params["MaxValue"]);
			}
			set { m_Params["MaxValue"] = value.ToString(); }
		}

        /// <summary>
        /// Stores a fraction rather than a percent: setting 75 stores "0.75", and the getter
        /// returns 0.75 × 100 = 75. The setter removes Range2StartValue because that key would
        /// otherwise take precedence in Range2StartValue's getter.
        /// </summary>
        [Obsolete("Use Range2StartValue instead")]
		public double Range2StartPercent
		{   get 
			{
				if(!m_Params.ContainsKey("Range2Start"))
					return 0.0d;
				return double.Parse(m_Params["Range2Start"]) * 100.0d;
			}
			set 
            {
                m_Params.Remove("Range2StartValue");
                m_Params["Range2Start"] = (value/100.0d).ToString();
            }
		}
        /// <summary>
        /// Same fraction storage as Range2StartPercent for the third range, clearing
        /// Range3StartValue for the same reason.
        /// </summary>
        [Obsolete("Use Range2StartValue instead")]
		public double Range3StartPercent
		{   get 
			{
				if(!m_Params.ContainsKey("Range3Start"))
					return 0.0d;
				return double.Parse(m_Params["Range3Start"]) * 100.0d;
			}
			set 
            {
                m_Params.Remove("Range3StartValue");
                m_Params["Range3Start"] = (value/100.0d).ToString();
            }
		}

		/// <summary>
		/// An absolute value under Range2StartValue wins; otherwise the stored fraction is scaled
		/// by MaxValue, so Range2Start "0.75" with MaxValue "200" gives 150; with neither key the
		/// result is 0. The setter removes the fraction so only the absolute value remains.
		/// </summary>
		public double Range2StartValue
		{   get 
			{
				if(m_Params.ContainsKey("Range2StartValue"))
					return double.Parse(m_Params["Range2StartValue"]);
                if(!m_Params.ContainsKey("Range2Start"))
					return 0.0d;
				return double.Parse(m_Params["Range2Start"]) * MaxValue;
			}
			set 
            {
                m_Params.Remove("Range2Start");
                m_Params["Range2StartValue"] = value.ToString();
            }
		}

		/// <summary>
		/// Same precedence as Range2StartValue: absolute value first, then fraction times MaxValue,
		/// then 0.
		/// </summary>
		public double Range3StartValue
		{   get 
			{
				if(m_Params.ContainsKey("Range3StartValue"))
					return double.Parse(m_Params["Range3StartValue"]);
                if(!m_Params.ContainsKey("Range3Start"))
					return 0.0d;
				return double.Parse(m_Params["Range3Start"]) * MaxValue;
			}
			set 
            {
                m_Params.Remove("Range3Start");
                m_Params["Range3StartValue"] = value.ToString();
            }
		}

        /// <summary>
        /// Colors are stored as strings through WebColorConverter; an absent key gives Color.Empty
        /// here, while the second and third ranges default to yellow and red.
        /// </summary>
        public System.Drawing.Color Range1Color
        {   get 
            {
			    if(m_Params.ContainsKey("NormalColor"))
                    return (System.Drawing.Color)(new System.Web.UI.WebControls.WebColorConverter()).ConvertFromString(m_Params["NormalColor"]);
                return System.Drawing.Color.Empty;
            }
		    set { m_Params["NormalColor"] = (new System.Web.UI.WebControls.WebColorConverter()).ConvertToString(value); }
        }

        public System.Drawing.Color Range2Color
        {   get 
            {
			    if(m_Params.ContainsKey("WarningColor"))
                    return (System.Drawing.Color)(new System.Web.UI.WebControls.WebColorConverter()).ConvertFromString(m_Params["WarningColor"]);
                return System.Drawing.Color.Yellow;
            }
		    set { m_Params["WarningColor"] = (new System.Web.UI.WebControls.WebColorConverter()).ConvertToString(value); }
        }

        public System.Drawing.Color Range3Color
        {   get 
            {
			    if(m_Params.ContainsKey("DangerColor"))
                    return (System.Drawing.Color)(new System.Web.UI.WebControls.WebColorConverter()).ConvertFromString(m_Params["DangerColor"]);
			    return System.Drawing.Color.Red;
            }
		    set { m_Params["DangerColor"] = (new System.Web.UI.WebControls.WebColorConverter()).ConvertToString(value); }
        }

		/// <summary>
		/// An absent key means true. MinPercent and MaxItems below follow the same pattern, with
		/// defaults of 5 and 10, parsed with double.Parse and int.Parse.
		/// </summary>
		public bool ShowOdometer
		{	get 
			{
				if(!m_Params.ContainsKey("showOdometer"))
					return true;
				return bool.Parse(m_Params["showOdometer"]);
			}
			set { m_Params["showOdometer"] = value.ToString(); }
        }

		public double MinPercent
		{	get 
			{
				if(!m_Params.ContainsKey("minPercent"))
					return 5d;
				return double.Parse(m_Params["minPercent"]);
			}
			set { m_Params["minPercent"] = value.ToString(); }
		}

		public int MaxItems
		{	get 
			{
				if(!m_Params.ContainsKey("maxItems"))
					return 10;
				return int.Parse(m_Params["maxItems"]);
			}
			set { m_Params["maxItems"] = value.ToString(); }
		}



        /// <summary>
        /// Builds a throwaway dashboard, panel and gauge chain from global configuration so the
        /// returned gauge's DashboardGaugeGlobalConfig can resolve by walking its parents. The
        /// gauge has no parameters, so all its properties give defaults. It is a separate instance
        /// from the one the panel constructor put in its own list, and the panel is not added to
        /// the dashboard's Panels.
        /// </summary>
        internal static DashboardGaugeUserConfig CreateTemporaryFakeUserConfig(Welririx.Core.ConfigurationNew.Derived.Dashboard.PanelConfigElement globalPanel)
        {
            Welririx.Core.ConfigurationNew.Derived.Dashboard.ControlConfigElement globalGauge = globalPanel.Control;
            Welririx.Core.ConfigurationNew.Derived.Dashboard.DashboardConfigElement dashConfig = globalPanel.ParentDashboard;
            DashboardUserConfig configDashboard = new DashboardUserConfig(dashConfig);
            DashboardPanelUserConfig configPanel = new DashboardPanelUserConfig(globalPanel, configDashboard);
            DashboardGaugeUserConfig configGauge = new DashboardGaugeUserConfig(globalGauge, configPanel);
            return configGauge;
        }
	}

    [Serializable()]
	public class TitledQuery
	{
		public string QueryName;    // non-localizable literal name for managing the query (shared across languages)
		public string Title;        // localizable name used as menu text
		public string Moniker;      // machine name of the query
		public TitledQuery(string id, string title, string moniker)
		{
			QueryName = id;
			Title = title;
			Moniker = moniker;
		}
    }
}
