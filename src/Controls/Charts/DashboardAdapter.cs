/*
 * Turns a gauge type name plus a list of SQL queries into a populated chart, for drawing on a
 * dashboard. The constructor picks the chart class; AddQuery, Parameters and SetCustomParameters
 * are set up first. A LoadData overload then runs each query into its own DataSet and passes the
 * array to the chart's DashboardInitFromDataSet and DashboardApplyParameters. CreateImage draws
 * the chart into a rectangle. Both LoadData and CreateImage read the stored gauge configuration,
 * so SetCustomParameters or SetCustomTemplateParameters must run before them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.Dashboard;
using Welririx.Core.Data;

// ReSharper disable once CheckNamespace
namespace Welririx.UI.Web.Controls.Charts
{
    public class DashboardAdapter
    {
        private readonly Chart _Chart;

        public DashboardAdapter(string type, string id)
        {
            // The type is lowercased, so "PieChart" and "piechart" pick the same class; a null
            // type throws here. "odometer" shares AngularGaugeChart and "linechartnew" shares
            // LineChart; any unknown name falls back to PlaceHolderChart.Instance.
            _Type = type.ToLower();
            switch (_Type)
            {
                case "piechart":
                    _Chart = new PieChart(id);
                    break;
                case "linechart":
                    _Chart = new LineChart(id);
                    break;
                case "barchart":
                    _Chart = new BarChart(id);
                    break;
                case "lineargauge":
                    _Chart = new LinearGaugeChart(id);
                    break;
                case "angulargauge":
                    _Chart = new AngularGaugeChart(id);
                    break;
                case "odometer":
                    _Chart = new AngularGaugeChart(id);
                    break;
                case "linechartnew":
                    _Chart = new LineChart(id);
                    break;
                default:
                    _Chart = PlaceHolderChart.Instance;
                    break;
            }

            // Parameter names are compared with the invariant culture and ignore case, so "Color"
            // and "COLOR" are the same key.
            _Parameters = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _Queries = new List<string>();
            _QueryNames = new List<string>();
        }

        /// <summary>
        /// Element i of the DataSet array comes from query i, so the chart sees results in the
        /// order AddQuery was called. A failed query throws ResultException from GetDataSet rather
        /// than returning a failed result.
        /// </summary>
        public Result LoadData(IAccessUser user)
        {
            var result = Result.Success;
            var data = new DataSet[_Queries.Count];
            for (var i = 0; i < _Queries.Count; i++)
            {
                var query = _Queries[i];
                var dbParameterFormat = GetDbParameterFormat(user.UsersDefaultProvider);
                var whereParams = new DBParameterCollection();
                // A user with no Employee record is given an empty employee id.
                this.GetQueryParameters(query, dbParameterFormat, whereParams,  user.UserKey, user.Employee == null ? string.Empty : user.Employee.EmployeeID);
                data[i] = this.GetDataSet(user.UsersDefaultProvider, query, whereParams);
                if (!result.IsSuccess) break;
            }
            if (result.IsSuccess)
                result += _Chart.DashboardInitFromDataSet(data);
            // This runs even when initialisation failed. The base Chart implementation copies the
            // title and tooltip from _Config, which must already be set.
            _Chart.DashboardApplyParameters(_Parameters, _Config, _QueryNames);
            return result;
        }

        /// <summary>
        /// Same flow as the user overload, but the provider is looked up by name and the queries
        /// get a fixed user key of 1 and an empty employee id.
        /// </summary>
        public Result LoadData(string ProviderName)
        {
            var result = Result.Success;
            var data = new DataSet[_Queries.Count];
            for (var i = 0; i < _Queries.Count; i++)
            {
                var query = _Queries[i];
                CDBProvider providerForQuery;
                result = Welririx.Core.ServerApplication.GetProvider(ProviderName, out providerForQuery);

                var dbParameterFormat = GetDbParameterFormat(providerForQuery);
                var whereParams = new DBParameterCollection();
                GetQueryParameters(query, dbParameterFormat, whereParams, 1, string.Empty);
                data[i] = GetDataSet(providerForQuery, query, whereParams);
                if (!result.IsSuccess) break;
            }

            if (result.IsSuccess)
                result += _Chart.DashboardInitFromDataSet(data);
            _Chart.DashboardApplyParameters(_Parameters, _Config, _QueryNames);
            return result;
        }

        private void GetQueryParameters(string query, string parameterFormat, DBParameterCollection whereParams, int userKey, string employeeId)
        {
            var param = "USRKEY";
            var paramString = string.Format(parameterFormat, param);
            if (query.IndexOf(paramString) > -1)
                whereParams.Add(new DBParameter(paramString, userKey));
            param = "EMPID";
            paramString = string.Format(parameterFormat, param);
            if (query.IndexOf(paramString) > -1)
                whereParams.Add(new DBParameter(paramString, employeeId));
        }

        public void CreateImage(Graphics g, ClientImageMap map, float gaugeLeft, float gaugeTop, float gaugeWidth, float gaugeHeight)
        {
            // _Config supplies the panel and gauge ids that AddClickArea stamps onto every click
            // area.
            _Chart.DashboardSetId(_Config.DashboardPanelUserConfig.PanelId, _Config.GaugeId);
            _Chart.Draw(g, map, new RectangleF(gaugeLeft, gaugeTop, gaugeWidth, gaugeHeight));
        }

        /// <summary>
        /// The value is accepted and discarded, like MaxRec below.
        /// </summary>
        public Color BackgroundColor { set { } } // not needed right now
        public int MaxRec { set { } }

        /// <summary>
        /// Queries and their descriptions are kept in two parallel lists, so index i of each refers
        /// to the same query.
        /// </summary>
        public void AddQuery(string description, string sql)
        {
            _Queries.Add(sql);
            _QueryNames.Add(description);
        }

        private readonly string _Type;
        private readonly IDictionary<string, string> _Parameters; 
        public IDictionary<string, string> Parameters
        {
            get { return _Parameters; }
        } 
        private readonly IList<string> _Queries;

        private readonly IList<string> _QueryNames;

        private DashboardGaugeUserConfig _Config;

        public void SetCustomParameters(DashboardGaugeUserConfig config)
        {
            this._Config = config;
        }

        public void SetCustomTemplateParameters(PanelConfigElement panelConfig)
        {
            // Wraps the panel configuration in a user configuration and stores it the same way as
            // SetCustomParameters.
            SetCustomParameters(DashboardGaugeUserConfig.CreateTemporaryFakeUserConfig(panelConfig));
        }

        /// <summary>
        /// Gets the format of a named query parameter for the provider's database.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        private static string GetDbParameterFormat(CDBProvider provider)
        {
            string format;
            // Oracle uses ":{0}" and every other vendor "@{0}", giving ":USRKEY" or "@USRKEY".
            if (provider.PlatformVendor == PlatformVendor.Oracle)
                format = ":{0}";
            else
                format = "@{0}";
            
            return format;
        }

        private DataSet GetDataSet(CDBProvider provider, string query, DBParameterCollection whereParams)
        {
            var data = new DataSet();
            var result = DataServices.ExecSQL(provider, query, 0, whereParams, ref data);
            // A failure becomes an exception, so one bad query stops the whole LoadData loop.
            if (!result.IsSuccess)
                throw new ResultException(result);
            return data;
        }
    }
}
