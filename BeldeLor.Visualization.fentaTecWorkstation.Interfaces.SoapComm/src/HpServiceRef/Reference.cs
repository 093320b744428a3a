namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.HpServiceRef {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="HangingProtocolSoap", Namespace="http://visualization-services.example/visualizationservices/hangingprotocols")]
    public partial class HangingProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public HangingProtocol() {
            this.Url = global::BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.Properties.Settings.Default.SoapComm_HpServiceRef_HangingProtocol;
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/GetProtocolsByCriteria", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetProtocolsByCriteria(string strCMOVEXML) {
            object[] results = this.Invoke("GetProtocolsByCriteria", new object[] {
                        strCMOVEXML});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/DeleteProtocolByUID", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteProtocolByUID(string strProtocolUID) {
            this.Invoke("DeleteProtocolByUID", new object[] {
                        strProtocolUID});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/SaveProtocols", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveProtocols(string strProtocolListXML) {
            this.Invoke("SaveProtocols", new object[] {
                        strProtocolListXML});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/AssociateUserWithProtocol" +
            "", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void AssociateUserWithProtocol(string strUserName, string strProtocolUID) {
            this.Invoke("AssociateUserWithProtocol", new object[] {
                        strUserName,
                        strProtocolUID});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/DissociateUserFromProtoco" +
            "l", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DissociateUserFromProtocol(string strUserName, string strProtocolUID) {
            this.Invoke("DissociateUserFromProtocol", new object[] {
                        strUserName,
                        strProtocolUID});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/UpdateMRUProtocolByUser", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateMRUProtocolByUser(string strUserName, string strProtocolUID) {
            this.Invoke("UpdateMRUProtocolByUser", new object[] {
                        strUserName,
                        strProtocolUID});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/GetHPVisualizationServiceV" +
            "ersion", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Major")]
        public int GetHPVisualizationServiceVersion(out int Minor, out int Build, out int Revision) {
            object[] results = this.Invoke("GetHPVisualizationServiceVersion", new object[0]);
            Minor = ((int)(results[1]));
            Build = ((int)(results[2]));
            Revision = ((int)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/InsertProtocols", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void InsertProtocols(string strProtocolListXML) {
            this.Invoke("InsertProtocols", new object[] {
                        strProtocolListXML});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/hangingprotocols/GetAliasTable", RequestNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", ResponseNamespace="http://visualization-services.example/visualizationservices/hangingprotocols", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAliasTable() {
            object[] results = this.Invoke("GetAliasTable", new object[0]);
            return ((string)(results[0]));
        }
    }
}
