/*
 * Integration tests of the hanging-protocol service, run through the remoting client and, for the
 * alias table, through an HPAccessLayer built directly. A shared fixture saves three protocols
 * under a modality unique to the run, with 0, 1 and 2 priors. Each filter test narrows a CMOVE to
 * that modality, so only those three protocols can match. The remaining tests send XML or UIDs the
 * service cannot accept and expect a false result with a message that names the offending node or
 * type.
 */
using System;
using System.IO;
using System.Xml.Schema;
using BeldeLor.VisualizationServices.CAL.HangingProtocols;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients;
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    /// <summary>
    /// Three protocols of their own modality, with 0, 1 and 2 priors, saved through the service now.
    /// </summary>
    public class ThreeProtocolsFixture
    {
        /// <summary>
        /// A fresh modality per run keeps protocols saved by earlier runs out of every
        /// modality-filtered search in this class.
        /// </summary>
        public readonly string Modality = Service.Unique("CR");

        /// <summary>
        /// xUnit builds this fixture once and shares it with all tests in the class, so the three
        /// protocols are saved before the first test runs. No UID is sent, so each save adds new
        /// rows under the new modality.
        /// </summary>
        public ThreeProtocolsFixture()
        {
            string strEx;
            // The error text is the assertion message, so a refused save shows the service's
            // reason.
            Assert.True(Service.HP().SaveProtocols(ProtocolXml.List(ProtocolXml.Protocol(null, "Alpha", "admin", Modality, 0),
                ProtocolXml.Protocol(null, "Beta", "admin", Modality, 1),
                ProtocolXml.Protocol(null, "Gamma", "admin", Modality, 2)), out strEx), strEx);
        }
    }

    /// <summary>
    /// The branches of 009's HPAccessLayer: how a CMOVE's filter becomes criteria, and the client
    /// faults for XML or UIDs the service cannot take.
    /// </summary>
    public class HPAccessLayerTests : IClassFixture<ThreeProtocolsFixture>
    {
        private readonly ThreeProtocolsFixture _protocols;

        public HPAccessLayerTests(ThreeProtocolsFixture protocols)
        {
            _protocols = protocols;
        }

        /// <summary>
        /// Puts the modality element ahead of the given filter and sends an empty current user with
        /// associatedOnly false. The result holds the fixture's protocols that also pass the
        /// filter, in the order the service lists them.
        /// </summary>
        private string[] Find(string filter)
        {
            return ProtocolXml.Names(ProtocolXml.Find(Service.HP(),
                ProtocolXml.CMove("", false, "<Modality>" + _protocols.Modality + "</Modality>" + filter))).ToArray();
        }

        /// <summary>
        /// Beta, Gamma and Alpha have 1, 2 and 0 priors, so for example NOT_EQUAL 1 leaves Alpha
        /// and Gamma. A bare element with no Operator is expected to act as an equality test, and a
        /// BETWEEN with a single value as well.
        /// </summary>
        [Theory]
        [InlineData("<NumberOfPriors Operator=\"EQUAL\">1</NumberOfPriors>", "Beta")]
        [InlineData("<NumberOfPriors Operator=\"NOT_EQUAL\">1</NumberOfPriors>", "Alpha,Gamma")]
        [InlineData("<NumberOfPriors Operator=\"LESS_THAN\">1</NumberOfPriors>", "Alpha")]
        [InlineData("<NumberOfPriors Operator=\"GREATER_THAN\">1</NumberOfPriors>", "Gamma")]
        [InlineData("<NumberOfPriors Operator=\"LESS_OR_EQUAL\">1</NumberOfPriors>", "Alpha,Beta")]
        [InlineData("<NumberOfPriors Operator=\"GREATER_OR_EQUAL\">1</NumberOfPriors>", "Beta,Gamma")]
        [InlineData("<Name Operator=\"CONTAINS\">amm</Name>", "Gamma")]
        [InlineData("<NumberOfPriors>2</NumberOfPriors>", "Gamma")]
        [InlineData("<NumberOfPriors Operator=\"BETWEEN\">2</NumberOfPriors>", "Gamma")]
        public void FilterOperatorsSelectTheProtocols(string filter, string names)
        {
            // The comparison is between ordered arrays, so the service must also return the names
            // in this order.
            Assert.Equal(names.Split(','), Find(filter));
        }

        [Fact]
        public void CreationDateRangeIsComparedInUtc()
        {
            // The protocols were created within the last minutes; the bounds are written with UTC
            // offsets far from UTC, so only a conversion to UTC compares them rightly.
            DateTime now = DateTime.UtcNow;
            // Writes the time as UTC shifted by the offset. At 12:00Z this gives 17:30:00+05:00,
            // which is 11:30Z.
            string from = now.AddMinutes(-30).AddHours(5).ToString("yyyy-MM-ddTHH:mm:ss") + "+05:00";
            // At 12:00Z this gives 07:30:00-05:00, which is 12:30Z. Read without its offset, it
            // would fall before the lower bound.
            string soon = now.AddMinutes(30).AddHours(-5).ToString("yyyy-MM-ddTHH:mm:ss") + "-05:00";

            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" },
                Find("<CreationDateAndTimeFrom Operator=\"GREATER_OR_EQUAL\">" + from + "</CreationDateAndTimeFrom>"
                    + "<CreationDateAndTimeTo Operator=\"LESS_OR_EQUAL\">" + soon + "</CreationDateAndTimeTo>"));
            // A lower bound of now plus 30 minutes is later than every creation time, so nothing
            // matches.
            Assert.Empty(Find("<CreationDateAndTimeFrom Operator=\"GREATER_OR_EQUAL\">" + soon + "</CreationDateAndTimeFrom>"));
        }

        /// <summary>
        /// The four cases are an unclosed ApplicationFilter, a non-boolean AssociatedProtocolsOnly,
        /// a Protocol with no Description and a Layout element inside DefinitionSequence.
        /// </summary>
        [Theory]
        [InlineData("GetProtocolsByCriteria", "<CMOVE xmlns=\"urn:schemas-beldelor-com:hanging-protocol\"><ApplicationFilter></CMOVE>", "ApplicationFilter")]
        [InlineData("GetProtocolsByCriteria", "<CMOVE xmlns=\"urn:schemas-beldelor-com:hanging-protocol\"><ApplicationFilter><AssociatedProtocolsOnly>maybe</AssociatedProtocolsOnly></ApplicationFilter></CMOVE>", "AssociatedProtocolsOnly")]
        [InlineData("SaveProtocols", "<ProtocolList xmlns=\"urn:schemas-beldelor-com:hanging-protocol\"><Protocol Name=\"A\" Level=\"USER\" CreatedBy=\"admin\" /></ProtocolList>", "Description")]
        [InlineData("InsertProtocols", "<ProtocolList xmlns=\"urn:schemas-beldelor-com:hanging-protocol\"><Protocol Name=\"A\" Description=\"A\" Level=\"USER\" CreatedBy=\"admin\"><DefinitionSequence><Layout /></DefinitionSequence></Protocol></ProtocolList>", "Layout")]
        public void BadXmlIsAClientFault(string method, string xml, string named)
        {
            string strList, strEx;
            // Any method name other than the first two falls through to InsertProtocols.
            bool ok = method == "GetProtocolsByCriteria" ? Service.HP().GetProtocolsByCriteria(xml, out strList, out strEx)
                : method == "SaveProtocols" ? Service.HP().SaveProtocols(xml, out strEx)
                : Service.HP().InsertProtocols(xml, out strEx);

            Assert.False(ok);
            // A refused call is expected to report under the client's method name, and the message
            // must then name the node at fault.
            Assert.StartsWith("HPRemoteClient::" + method + " --> ", strEx);
            Assert.Contains(named, strEx);
        }

        [Fact]
        public void AnAliasTableThatBreaksItsSchemaIsRefused()
        {
            // The schemas come from the Schema folder next to the test binaries. The alias table
            // is written to a fresh temporary file.
            string schemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema"), table = Path.GetTempFileName(), strAliasTable;
            File.WriteAllText(table, "<AliasTable xmlns=\"" + Service.HPNamespace + "\"><Rule Attribute=\"Modality\"><Alias>CT</Alias></Rule></AliasTable>");
            // The layer is built without the service, so GetAliasTable validates the table file
            // against HP-AliasTable.xsd directly.
            HPAccessLayer layer = new HPAccessLayer(log4net.LogManager.GetLogger(typeof(HPAccessLayerTests)), Path.Combine(schemas, "HP-CMOVE.xsd"),
                Path.Combine(schemas, "HP-ProtocolList.xsd"), Path.Combine(schemas, "HP-AliasTable.xsd"), table, "");

            // The table does not match the schema, so reading it must throw instead of returning
            // text.
            Assert.Throws<XmlSchemaValidationException>(() => layer.GetAliasTable(out strAliasTable));
            File.Delete(table);
        }

        [Fact]
        public void BadUIDIsAClientFault()
        {
            HPRemoteClient hp = Service.HP();
            string strEx;

            // "HP-1" does not parse as a Guid. Each of the four UID-taking calls must return false
            // with a message that mentions Guid, without reaching the data.
            Assert.False(hp.DeleteProtocolByUID("HP-1", out strEx));
            Assert.Contains("Guid", strEx);
            Assert.False(hp.AssociateUserWithProtocol("admin", "HP-1", out strEx));
            Assert.Contains("Guid", strEx);
            Assert.False(hp.DissociateUserFromProtocol("admin", "HP-1", out strEx));
            Assert.Contains("Guid", strEx);
            Assert.False(hp.UpdateMRUProtocolByUser("admin", "HP-1", out strEx));
            Assert.Contains("Guid", strEx);
        }
    }
}
