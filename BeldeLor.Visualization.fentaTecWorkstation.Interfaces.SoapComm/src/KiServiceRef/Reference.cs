namespace BeldeLor.Visualization.fentaTecWorkstation.Interfaces.SoapComm.KiServiceRef {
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
    [System.Web.Services.WebServiceBindingAttribute(Name="KeyImagesSoap", Namespace="http://visualization-services.example/visualizationservices/keyimages")]
    public partial class KeyImages : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public KeyImages() {
            this.Url = "http://localhost/VisualizationServices/KeyImages.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/keyimages/GetKeyImagesByStudyUID", RequestNamespace="http://visualization-services.example/visualizationservices/keyimages", ResponseNamespace="http://visualization-services.example/visualizationservices/keyimages", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GetKeyImagesByStudyUID(string strStudyUID, out string strKeyImages) {
            object[] results = this.Invoke("GetKeyImagesByStudyUID", new object[] {
                        strStudyUID});
            strKeyImages = ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/keyimages/SaveKeyImages", RequestNamespace="http://visualization-services.example/visualizationservices/keyimages", ResponseNamespace="http://visualization-services.example/visualizationservices/keyimages", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SaveKeyImages(string strKeyImages) {
            this.Invoke("SaveKeyImages", new object[] {
                        strKeyImages});
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/keyimages/GetKIVisualizationServiceVersion", RequestNamespace="http://visualization-services.example/visualizationservices/keyimages", ResponseNamespace="http://visualization-services.example/visualizationservices/keyimages", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Major")]
        public int GetKIVisualizationServiceVersion(out int Minor, out int Build, out int Revision) {
            object[] results = this.Invoke("GetKIVisualizationServiceVersion", new object[0]);
            Minor = ((int)(results[1]));
            Build = ((int)(results[2]));
            Revision = ((int)(results[3]));
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://visualization-services.example/visualizationservices/keyimages/GetKeyImagesByStudyOwnerID", RequestNamespace="http://visualization-services.example/visualizationservices/keyimages", ResponseNamespace="http://visualization-services.example/visualizationservices/keyimages", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void GetKeyImagesByStudyOwnerID(string strStudyUID, string strSeriesUserID, string strFromDate, string strToDate, out string strKeyImages) {
            object[] results = this.Invoke("GetKeyImagesByStudyOwnerID", new object[] {
                        strStudyUID,
                        strSeriesUserID,
                        strFromDate,
                        strToDate});
            strKeyImages = ((string)(results[0]));
        }
    }
}
