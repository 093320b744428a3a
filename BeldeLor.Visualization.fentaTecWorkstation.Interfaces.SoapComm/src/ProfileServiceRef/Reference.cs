namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.ProfileServiceRef {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="ProfilesSoap", Namespace="http://visualization-services.example/visualizationservices/profiles")]
    public partial class Profiles : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public Profiles() {
            this.Url = "http://localhost/VisualizationServices/Profiles.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/profiles/GetUserProfile", RequestNamespace="http://visualization-services.example/visualizationservices/profiles", ResponseNamespace="http://visualization-services.example/visualizationservices/profiles", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetUserProfile(string strUsername) {
            object[] results = this.Invoke("GetUserProfile", new object[] {
                        strUsername});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/profiles/SaveUserProfile", RequestNamespace="http://visualization-services.example/visualizationservices/profiles", ResponseNamespace="http://visualization-services.example/visualizationservices/profiles", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveUserProfile(string strUsername, string strProfile) {
            this.Invoke("SaveUserProfile", new object[] {
                        strUsername,
                        strProfile});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/profiles/GetProfilesVisualizationServiceVersion" +
            "", RequestNamespace="http://visualization-services.example/visualizationservices/profiles", ResponseNamespace="http://visualization-services.example/visualizationservices/profiles", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Major")]
        public int GetProfilesVisualizationServiceVersion(out int Minor, out int Build, out int Revision) {
            object[] results = this.Invoke("GetProfilesVisualizationServiceVersion", new object[0]);
            Minor = ((int)(results[1]));
            Build = ((int)(results[2]));
            Revision = ((int)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/profiles/GetLastUpdatedDate", RequestNamespace="http://visualization-services.example/visualizationservices/profiles", ResponseNamespace="http://visualization-services.example/visualizationservices/profiles", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLastUpdatedDate(string strUsername) {
            object[] results = this.Invoke("GetLastUpdatedDate", new object[] {
                        strUsername});
            return ((string)(results[0]));
        }
    }
}
