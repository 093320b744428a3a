/*
 * Stores two hanging protocols once per test class and checks which of them a criteria query
 * returns for each operator. Every protocol carries a Run criterion holding a fresh GUID, and
 * every query also filters on that Run, so rows from other runs never enter the results. The
 * fixture's constructor saves both protocols and associates the second with a random user. Dispose
 * marks both Deleted and saves again.
 */
using System;
using BeldeLor.VisualizationServices.BLL.HangingProtocols;
using BeldeLor.VisualizationServices.Model;
using BeldeLor.VisualizationServices.Model.HangingProtocols;
using Xunit;

namespace BeldeLor.Tests.Database
{
    /// <summary>
    /// Two protocols tagged with this run's ID; the second is associated with the user.
    /// </summary>
    public class ProtocolsFixture : IDisposable
    {
        public readonly string Run = Guid.NewGuid().ToString("N");
        public readonly string UserName = "user" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly ProtocolCollection Protocols = new ProtocolCollection();

        public ProtocolsFixture()
        {
            Add("CT chest", "CT", "CHEST", "2", "2024-03-01T10:00:00Z");
            Add("MR head", "MR", "HEAD", "10", "2024-06-01T10:00:00Z");
            HangingProtocolsBLL.UpdateProtocols(Protocols);
            // Protocols[1] is the MR head protocol, so it is the only one a query limited to
            // associated protocols can return for this user.
            HangingProtocolsBLL.AssociateUserWithProtocol(UserName, Protocols[1].ID);
        }

        private void Add(string name, string modality, string bodyPart, string priors, string created)
        {
            Protocol protocol = new Protocol();
            // Reusing the protocol's own ID as its SOP instance UID gives each protocol a distinct
            // value.
            protocol.SOPInstanceUID = protocol.ID.ToString();
            protocol.Name = name;
            protocol.Description = name;
            protocol.Level = "User";
            protocol.CreatedBy = "radiologist";
            protocol.XmlData = "<Protocol Name=\"" + name + "\"/>";
            protocol.Criteria.Add(new Criterion("Run", Run, HPCriterionOperatorEnum.Equal));
            protocol.Criteria.Add(new Criterion("Modality", modality, HPCriterionOperatorEnum.Equal));
            protocol.Criteria.Add(new Criterion("BodyPartExamined", bodyPart, HPCriterionOperatorEnum.Equal));
            protocol.Criteria.Add(new Criterion("NumberOfPriors", priors, HPCriterionOperatorEnum.Equal));
            protocol.Criteria.Add(new Criterion("CreationDateAndTime", created, HPCriterionOperatorEnum.Equal));
            Protocols.Add(protocol);
            // UpdateProtocols gets the collection with these states: Added here, and Deleted in
            // Dispose, where the same call removes them.
            protocol.ObjectState = BusinessObjectStateEnum.Added;
        }

        public void Dispose()
        {
            foreach (Protocol protocol in Protocols)
                protocol.ObjectState = BusinessObjectStateEnum.Deleted;
            HangingProtocolsBLL.UpdateProtocols(Protocols);
        }
    }

    public class HangingProtocolsTests : IClassFixture<ProtocolsFixture>
    {
        private readonly ProtocolsFixture _fixture;

        public HangingProtocolsTests(ProtocolsFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Each row adds one criterion and gives the comma-joined names it should select. Contains
        /// HES matches CHEST only. LessOrEqual on the creation time keeps the earlier-created CT
        /// protocol. GreaterOrEqual 3 on priors expects 10 to qualify and 2 not, which a text
        /// comparison would not give. NotEqual PT with associatedOnly leaves the user's MR head. A
        /// criterion that no protocol has yields an empty string.
        /// </summary>
        [Theory]
        [InlineData("Modality", HPCriterionOperatorEnum.Equal, "CT", false, "CT chest")]
        [InlineData("Modality", HPCriterionOperatorEnum.NotEqual, "CT", false, "MR head")]
        [InlineData("BodyPartExamined", HPCriterionOperatorEnum.Contains, "HES", false, "CT chest")]
        [InlineData("CreationDateAndTime", HPCriterionOperatorEnum.LessOrEqual, "2024-04-01T00:00:00Z", false, "CT chest")]
        [InlineData("NumberOfPriors", HPCriterionOperatorEnum.GreaterOrEqual, "3", false, "MR head")]
        [InlineData("Modality", HPCriterionOperatorEnum.NotEqual, "PT", true, "MR head")]
        [InlineData("StationName", HPCriterionOperatorEnum.Equal, "CT01", false, "")]
        public void RulesSelectProtocols(string name, HPCriterionOperatorEnum op, string value, bool associatedOnly, string expected)
        {
            CriterionCollection criteria = new CriterionCollection();
            criteria.Add(new Criterion("Run", _fixture.Run, HPCriterionOperatorEnum.Equal));
            criteria.Add(new Criterion(name, value, op));
            criteria.CurrentUser = _fixture.UserName;
            criteria.AssociatedProtocolsOnly = associatedOnly;

            ProtocolCollection found = HangingProtocolsBLL.GetProtocolsByCriteria(criteria);

            // Names are joined in the order the query returns them, and an empty result compares
            // as the empty string.
            string names = "";
            foreach (Protocol protocol in found)
                names += (names.Length > 0 ? "," : "") + protocol.Name;
            Assert.Equal(expected, names);
        }
    }
}
