namespace LanvoNor.net.lorsarix.webservices {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VersionQuerySoap", Namespace="http://lorsarix.com/")]
    public class VersionQuery : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback QueryForProductUpdateOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
		public new string Url {
			get {
				return base.Url;
			}
			set {
				if ((((IsLocalFileSystemWebService(base.Url) == true) 
							&& (this.useDefaultCredentialsSetExplicitly == false)) 
							&& (IsLocalFileSystemWebService(value) == false))) {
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
		
        public event QueryForProductUpdateCompletedEventHandler QueryForProductUpdateCompleted;
        
        public VersionQuery() {
            this.Url = global::LanvoNor.Properties.Settings.Default.LanvoNor_net_lorsarix_webservices_VersionQuery;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://lorsarix.com/QueryForProductUpdate", RequestNamespace="http://lorsarix.net/", ResponseNamespace="http://lorsarix.net/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpdateInfo QueryForProductUpdate(string appId, string installedVersion) {
            object[] results = this.Invoke("QueryForProductUpdate", new object[] {
                        appId,
                        installedVersion});
            return ((UpdateInfo)(results[0]));
        }
        
        public void QueryForProductUpdateAsync(string appId, string installedVersion) {
            this.QueryForProductUpdateAsync(appId, installedVersion, null);
        }
        
        public void QueryForProductUpdateAsync(string appId, string installedVersion, object userState) {
            if ((this.QueryForProductUpdateOperationCompleted == null)) {
                this.QueryForProductUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQueryForProductUpdateOperationCompleted);
            }
            this.InvokeAsync("QueryForProductUpdate", new object[] {
                        appId,
                        installedVersion}, this.QueryForProductUpdateOperationCompleted, userState);
        }
        
        private void OnQueryForProductUpdateOperationCompleted(object arg) {
            if ((this.QueryForProductUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QueryForProductUpdateCompleted(this, new QueryForProductUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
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
}
