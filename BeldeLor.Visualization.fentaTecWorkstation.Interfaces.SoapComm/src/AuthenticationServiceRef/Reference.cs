namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.AuthenticationServiceRef {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AuthenticationSoap", Namespace="http://visualization-services.example/visualizationservices/authentication")]
    public partial class Authentication : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AuthenticateUserOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateUserByTokenOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAuthenticationVisualizationServiceVersionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Authentication() {
            this.Url = "http://localhost/VisualizationServices/authentication.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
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
        public event AuthenticateUserCompletedEventHandler AuthenticateUserCompleted;

        /// <remarks/>
        public event AuthenticateUserByTokenCompletedEventHandler AuthenticateUserByTokenCompleted;

        /// <remarks/>
        public event GetAuthenticationVisualizationServiceVersionCompletedEventHandler GetAuthenticationVisualizationServiceVersionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/authentication/AuthenticateUser", RequestNamespace="http://visualization-services.example/visualizationservices/authentication", ResponseNamespace="http://visualization-services.example/visualizationservices/authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AuthenticateUser(string userID, string password, out string token) {
            object[] results = this.Invoke("AuthenticateUser", new object[] {
                        userID,
                        password});
            token = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAuthenticateUser(string userID, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AuthenticateUser", new object[] {
                        userID,
                        password}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndAuthenticateUser(System.IAsyncResult asyncResult, out string token) {
            object[] results = this.EndInvoke(asyncResult);
            token = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateUserAsync(string userID, string password) {
            this.AuthenticateUserAsync(userID, password, null);
        }
        
        /// <remarks/>
        public void AuthenticateUserAsync(string userID, string password, object userState) {
            if ((this.AuthenticateUserOperationCompleted == null)) {
                this.AuthenticateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateUserOperationCompleted);
            }
            this.InvokeAsync("AuthenticateUser", new object[] {
                        userID,
                        password}, this.AuthenticateUserOperationCompleted, userState);
        }
        
        private void OnAuthenticateUserOperationCompleted(object arg) {
            if ((this.AuthenticateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateUserCompleted(this, new AuthenticateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/authentication/AuthenticateUserByToken" +
            "", RequestNamespace="http://visualization-services.example/visualizationservices/authentication", ResponseNamespace="http://visualization-services.example/visualizationservices/authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool AuthenticateUserByToken(string userID, string token) {
            object[] results = this.Invoke("AuthenticateUserByToken", new object[] {
                        userID,
                        token});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAuthenticateUserByToken(string userID, string token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AuthenticateUserByToken", new object[] {
                        userID,
                        token}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndAuthenticateUserByToken(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateUserByTokenAsync(string userID, string token) {
            this.AuthenticateUserByTokenAsync(userID, token, null);
        }
        
        /// <remarks/>
        public void AuthenticateUserByTokenAsync(string userID, string token, object userState) {
            if ((this.AuthenticateUserByTokenOperationCompleted == null)) {
                this.AuthenticateUserByTokenOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateUserByTokenOperationCompleted);
            }
            this.InvokeAsync("AuthenticateUserByToken", new object[] {
                        userID,
                        token}, this.AuthenticateUserByTokenOperationCompleted, userState);
        }
        
        private void OnAuthenticateUserByTokenOperationCompleted(object arg) {
            if ((this.AuthenticateUserByTokenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateUserByTokenCompleted(this, new AuthenticateUserByTokenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/authentication/GetAuthenticationVisu" +
            "alizationServiceVersion", RequestNamespace="http://visualization-services.example/visualizationservices/authentication", ResponseNamespace="http://visualization-services.example/visualizationservices/authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Major")]
        public int GetAuthenticationVisualizationServiceVersion(out int Minor, out int Build, out int Revision) {
            object[] results = this.Invoke("GetAuthenticationVisualizationServiceVersion", new object[0]);
            Minor = ((int)(results[1]));
            Build = ((int)(results[2]));
            Revision = ((int)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAuthenticationVisualizationServiceVersion(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAuthenticationVisualizationServiceVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public int EndGetAuthenticationVisualizationServiceVersion(System.IAsyncResult asyncResult, out int Minor, out int Build, out int Revision) {
            object[] results = this.EndInvoke(asyncResult);
            Minor = ((int)(results[1]));
            Build = ((int)(results[2]));
            Revision = ((int)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void GetAuthenticationVisualizationServiceVersionAsync() {
            this.GetAuthenticationVisualizationServiceVersionAsync(null);
        }
        
        /// <remarks/>
        public void GetAuthenticationVisualizationServiceVersionAsync(object userState) {
            if ((this.GetAuthenticationVisualizationServiceVersionOperationCompleted == null)) {
                this.GetAuthenticationVisualizationServiceVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAuthenticationVisualizationServiceVersionOperationCompleted);
            }
            this.InvokeAsync("GetAuthenticationVisualizationServiceVersion", new object[0], this.GetAuthenticationVisualizationServiceVersionOperationCompleted, userState);
        }
        
        private void OnGetAuthenticationVisualizationServiceVersionOperationCompleted(object arg) {
            if ((this.GetAuthenticationVisualizationServiceVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAuthenticationVisualizationServiceVersionCompleted(this, new GetAuthenticationVisualizationServiceVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    public delegate void AuthenticateUserCompletedEventHandler(object sender, AuthenticateUserCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AuthenticateUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal AuthenticateUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public string token {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void AuthenticateUserByTokenCompletedEventHandler(object sender, AuthenticateUserByTokenCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class AuthenticateUserByTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal AuthenticateUserByTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    public delegate void GetAuthenticationVisualizationServiceVersionCompletedEventHandler(object sender, GetAuthenticationVisualizationServiceVersionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetAuthenticationVisualizationServiceVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal GetAuthenticationVisualizationServiceVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
        
        /// <remarks/>
        public int Minor {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[1]));
            }
        }
        
        /// <remarks/>
        public int Build {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[2]));
            }
        }
        
        /// <remarks/>
        public int Revision {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[3]));
            }
        }
    }
}
