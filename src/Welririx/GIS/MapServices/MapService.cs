#pragma warning disable 1591
using System.Diagnostics;
namespace Welririx.GIS.MapServices {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="MapServiceSoap", Namespace="http://www.mapservices.example/")]
    public class MapService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback GetFeaturesOperationCompleted;

        private System.Threading.SendOrPostCallback BatchGenerateTilesOperationCompleted;

        private System.Threading.SendOrPostCallback GetConfigHelpOperationCompleted;

        private System.Threading.SendOrPostCallback GenerateImageOperationCompleted;

        private System.Threading.SendOrPostCallback GenerateLegendImageOperationCompleted;

        private System.Threading.SendOrPostCallback GenerateOverviewImageOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public MapService() {
            this.Url = global::ServerControls.Properties.Settings.Default.ServerControls_MapServices_MapService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event GetFeaturesCompletedEventHandler GetFeaturesCompleted;

        /// <remarks/>
        public event BatchGenerateTilesCompletedEventHandler BatchGenerateTilesCompleted;

        /// <remarks/>
        public event GetConfigHelpCompletedEventHandler GetConfigHelpCompleted;

        /// <remarks/>
        public event GenerateImageCompletedEventHandler GenerateImageCompleted;

        /// <remarks/>
        public event GenerateLegendImageCompletedEventHandler GenerateLegendImageCompleted;

        /// <remarks/>
        public event GenerateOverviewImageCompletedEventHandler GenerateOverviewImageCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/GetFeatures", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetFeatures(ref string p_sQuery) {
            object[] results = this.Invoke("GetFeatures", new object[] {
                        p_sQuery});
            p_sQuery = ((string)(results[1]));
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void GetFeaturesAsync(string p_sQuery) {
            this.GetFeaturesAsync(p_sQuery, null);
        }

        /// <remarks/>
        public void GetFeaturesAsync(string p_sQuery, object userState) {
            if ((this.GetFeaturesOperationCompleted == null)) {
                this.GetFeaturesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFeaturesOperationCompleted);
            }
            this.InvokeAsync("GetFeatures", new object[] {
                        p_sQuery}, this.GetFeaturesOperationCompleted, userState);
        }

        private void OnGetFeaturesOperationCompleted(object arg) {
            if ((this.GetFeaturesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFeaturesCompleted(this, new GetFeaturesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/BatchGenerateTiles", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string BatchGenerateTiles(string p_sTileDatasets) {
            object[] results = this.Invoke("BatchGenerateTiles", new object[] {
                        p_sTileDatasets});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void BatchGenerateTilesAsync(string p_sTileDatasets) {
            this.BatchGenerateTilesAsync(p_sTileDatasets, null);
        }

        /// <remarks/>
        public void BatchGenerateTilesAsync(string p_sTileDatasets, object userState) {
            if ((this.BatchGenerateTilesOperationCompleted == null)) {
                this.BatchGenerateTilesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBatchGenerateTilesOperationCompleted);
            }
            this.InvokeAsync("BatchGenerateTiles", new object[] {
                        p_sTileDatasets}, this.BatchGenerateTilesOperationCompleted, userState);
        }

        private void OnBatchGenerateTilesOperationCompleted(object arg) {
            if ((this.BatchGenerateTilesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BatchGenerateTilesCompleted(this, new BatchGenerateTilesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/GetConfigHelp", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlNode GetConfigHelp() {
            object[] results = this.Invoke("GetConfigHelp", new object[0]);
            return ((System.Xml.XmlNode)(results[0]));
        }

        /// <remarks/>
        public void GetConfigHelpAsync() {
            this.GetConfigHelpAsync(null);
        }

        /// <remarks/>
        public void GetConfigHelpAsync(object userState) {
            if ((this.GetConfigHelpOperationCompleted == null)) {
                this.GetConfigHelpOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetConfigHelpOperationCompleted);
            }
            this.InvokeAsync("GetConfigHelp", new object[0], this.GetConfigHelpOperationCompleted, userState);
        }

        private void OnGetConfigHelpOperationCompleted(object arg) {
            if ((this.GetConfigHelpCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetConfigHelpCompleted(this, new GetConfigHelpCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/GenerateImage", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GenerateImage(string[] p_sDatasets, string p_sExtent, int p_iWidth, int p_iHeight, string p_sFile) {
            object[] results = this.Invoke("GenerateImage", new object[] {
                        p_sDatasets,
                        p_sExtent,
                        p_iWidth,
                        p_iHeight,
                        p_sFile});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void GenerateImageAsync(string[] p_sDatasets, string p_sExtent, int p_iWidth, int p_iHeight, string p_sFile) {
            this.GenerateImageAsync(p_sDatasets, p_sExtent, p_iWidth, p_iHeight, p_sFile, null);
        }

        /// <remarks/>
        public void GenerateImageAsync(string[] p_sDatasets, string p_sExtent, int p_iWidth, int p_iHeight, string p_sFile, object userState) {
            if ((this.GenerateImageOperationCompleted == null)) {
                this.GenerateImageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGenerateImageOperationCompleted);
            }
            this.InvokeAsync("GenerateImage", new object[] {
                        p_sDatasets,
                        p_sExtent,
                        p_iWidth,
                        p_iHeight,
                        p_sFile}, this.GenerateImageOperationCompleted, userState);
        }

        private void OnGenerateImageOperationCompleted(object arg) {
            if ((this.GenerateImageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GenerateImageCompleted(this, new GenerateImageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/GenerateLegendImage", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GenerateLegendImage(string[] p_sDatasets) {
            object[] results = this.Invoke("GenerateLegendImage", new object[] {
                        p_sDatasets});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void GenerateLegendImageAsync(string[] p_sDatasets) {
            this.GenerateLegendImageAsync(p_sDatasets, null);
        }

        /// <remarks/>
        public void GenerateLegendImageAsync(string[] p_sDatasets, object userState) {
            if ((this.GenerateLegendImageOperationCompleted == null)) {
                this.GenerateLegendImageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGenerateLegendImageOperationCompleted);
            }
            this.InvokeAsync("GenerateLegendImage", new object[] {
                        p_sDatasets}, this.GenerateLegendImageOperationCompleted, userState);
        }

        private void OnGenerateLegendImageOperationCompleted(object arg) {
            if ((this.GenerateLegendImageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GenerateLegendImageCompleted(this, new GenerateLegendImageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.mapservices.example/GenerateOverviewImage", RequestNamespace="http://www.mapservices.example/", ResponseNamespace="http://www.mapservices.example/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GenerateOverviewImage(string[] p_sDatasets, string p_sExtent, string p_sExtension) {
            object[] results = this.Invoke("GenerateOverviewImage", new object[] {
                        p_sDatasets,
                        p_sExtent,
                        p_sExtension});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public void GenerateOverviewImageAsync(string[] p_sDatasets, string p_sExtent, string p_sExtension) {
            this.GenerateOverviewImageAsync(p_sDatasets, p_sExtent, p_sExtension, null);
        }

        /// <remarks/>
        public void GenerateOverviewImageAsync(string[] p_sDatasets, string p_sExtent, string p_sExtension, object userState) {
            if ((this.GenerateOverviewImageOperationCompleted == null)) {
                this.GenerateOverviewImageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGenerateOverviewImageOperationCompleted);
            }
            this.InvokeAsync("GenerateOverviewImage", new object[] {
                        p_sDatasets,
                        p_sExtent,
                        p_sExtension}, this.GenerateOverviewImageOperationCompleted, userState);
        }

        private void OnGenerateOverviewImageOperationCompleted(object arg) {
            if ((this.GenerateOverviewImageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GenerateOverviewImageCompleted(this, new GenerateOverviewImageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetConfigHelpCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal GetConfigHelpCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public System.Xml.XmlNode Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Xml.XmlNode)(this.results[0]));
            }
        }
    }
}

#pragma warning restore 1591
