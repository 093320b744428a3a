using System.Web.Services.Protocols;
using System.Xml;

namespace BeldeLor
{
    /// <summary>
    /// BeldeLor SoapException
    /// </summary>
    public class MESoapException : SoapException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="code">the soap fault code</param>
        /// <param name="actor">the soap fault actor</param>
        /// <param name="detail">the soap fault detail node</param>
        public MESoapException(string message, XmlQualifiedName code, string actor, XmlNode detail)
            : base(message, code, actor, detail) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="code">the soap fault code</param>
        /// <param name="actor">the soap fault actor</param>
        /// <param name="detail">the soap fault detail node</param>
        /// <param name="exception">the inner exception</param>
        public MESoapException(string message, XmlQualifiedName code, string actor, XmlNode detail, System.Exception exception)
            : base(message, code, actor, detail, exception) { }

        /// <summary>
        /// returns the soap exception detailed node for BeldeLor
        /// </summary>
        /// <param name="errorMessage">the error message</param>
        /// <param name="errorNumber">the error number (e.g. HTTP Status Code)</param>
        /// <returns>the detail node</returns>
        public static XmlNode CreateDetail(string errorMessage, int errorNumber)
        {
            XmlDocument errorDoc = new XmlDocument();

            // The wrapper must be named by SoapException.DetailElementName (a "detail" element in
            // no namespace) so ASP.NET can serialize it as the fault's detail element.
            XmlNode soapFaultNode = errorDoc.CreateNode(XmlNodeType.Element,
                SoapException.DetailElementName.Name,
                SoapException.DetailElementName.Namespace);

            // The child elements are created with no namespace, so clients must match
            // "errorNumber" and "errorDetail" without a prefix.
            XmlNode errorNumberNode = errorDoc.CreateNode(XmlNodeType.Element,
                "errorNumber", null);
            // ToString uses the current culture, so a negative number carries that culture's minus
            // sign.
            errorNumberNode.InnerText = errorNumber.ToString();

            XmlNode errorDetailNode = errorDoc.CreateNode(XmlNodeType.Element,
                "errorDetail", null);
            errorDetailNode.InnerText = errorMessage;

            // Children are appended in this order, so the error number always comes before the
            // error detail in the fault.
            soapFaultNode.AppendChild(errorNumberNode);
            soapFaultNode.AppendChild(errorDetailNode);

            // The node still belongs to errorDoc but is never attached to it.
            return soapFaultNode;
        }
    }
}
