/*
 * Builds the XML the workstation sends and reads the lists it gets back, then uses both to run
 * protocol life cycles against the live remoting service. ProtocolXml puts protocols, lists and
 * CMOVE requests together as plain strings. It sends a CMOVE through HPRemoteClient, parses the
 * reply and pulls values out with XPath under the "hp" prefix. The two tests save, insert, find,
 * update and delete protocols, then associate, dissociate and record use of protocols for a user.
 * Every modality and user name is made unique to the run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BeldeLor.Visualization.fentaTecWorkstation.Interfaces.Remoting.Clients;
using Xunit;

namespace BeldeLor.Tests.Remoting
{
    /// <summary>
    /// Protocol lists and CMOVE requests as the workstation sends them, and the lists it gets back.
    /// </summary>
    public static class ProtocolXml
    {
        /// <summary>
        /// Adds one TimeBasedImageSet per prior, numbered back from -1, so priors 2 gives
        /// RelativeTime "-1" and "-2". It always adds a second, empty ImageSet. A null uid leaves
        /// out the UID attribute, and moreAttributes is pasted verbatim before the closing bracket.
        /// </summary>
        public static string Protocol(string uid, string name, string createdBy, string modality, int priors, string moreAttributes = "")
        {
            string timeBased = "";
            for (int i = 0; i < priors; i++)
                timeBased += "<TimeBasedImageSet RelativeTime=\"-" + (i + 1) + "\" />";
            // The description is the name plus " layout". A later test checks that an update
            // changes it.
            return "<Protocol " + (uid == null ? "" : "UID=\"" + uid + "\" ") + "Name=\"" + name + "\" Description=\"" + name
                + " layout\" Level=\"USER\" CreatedBy=\"" + createdBy + "\" " + moreAttributes + ">"
                + "<DefinitionSequence><Definition Modality=\"" + modality + "\" BodyPartExamined=\"CHEST\" /></DefinitionSequence>"
                + "<ImageSetsSequence><ImageSet><TimeBasedImageSetsSequence>" + timeBased + "</TimeBasedImageSetsSequence></ImageSet>"
                + "<ImageSet /></ImageSetsSequence></Protocol>";
        }

        /// <summary>
        /// The protocols are joined in the given order under a root in the hanging-protocol
        /// namespace, with nothing between them.
        /// </summary>
        public static string List(params string[] protocols)
        {
            return "<ProtocolList xmlns=\"" + Service.HPNamespace + "\">" + string.Join("", protocols) + "</ProtocolList>";
        }

        /// <summary>
        /// The flag is written as lowercase true or false. The filter is inserted as raw XML, so
        /// callers pass whole elements.
        /// </summary>
        public static string CMove(string currentUser, bool associatedOnly, string protocolFilter)
        {
            return "<CMOVE xmlns=\"" + Service.HPNamespace + "\"><ApplicationFilter><CurrentUser>" + currentUser
                + "</CurrentUser><AssociatedProtocolsOnly>" + (associatedOnly ? "true" : "false")
                + "</AssociatedProtocolsOnly></ApplicationFilter><ProtocolFilter>" + protocolFilter + "</ProtocolFilter></CMOVE>";
        }

        /// <summary>
        /// A refused query fails the test here with the service's error text, so callers always get
        /// a parsed list.
        /// </summary>
        public static XmlDocument Find(HPRemoteClient hp, string cmove)
        {
            string strList, strEx;
            Assert.True(hp.GetProtocolsByCriteria(cmove, out strList, out strEx), strEx);
            XmlDocument list = new XmlDocument();
            list.LoadXml(strList);
            return list;
        }

        /// <summary>
        /// XPath names must carry the hp prefix because the list's elements sit in that namespace.
        /// Attributes give their Value. Elements have a null Value and give their InnerText.
        /// </summary>
        public static List<string> Values(XmlDocument list, string xpath)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(list.NameTable);
            nsm.AddNamespace("hp", Service.HPNamespace);
            List<string> values = new List<string>();
            foreach (XmlNode node in list.SelectNodes(xpath, nsm))
                values.Add(node.Value ?? node.InnerText);
            return values;
        }

        public static List<string> Names(XmlDocument list)
        {
            return Values(list, "/hp:ProtocolList/hp:Protocol/@Name");
        }

        public static List<string> Associated(XmlDocument list)
        {
            // Returns the UIDs listed under AssociatedList. These are separate from the Protocol
            // elements themselves.
            return Values(list, "/hp:ProtocolList/hp:AssociatedList/hp:ProtocolUID");
        }
    }

    public class HangingProtocolsTests
    {
        [Fact]
        public void SavedAndInsertedProtocolsAreFoundByCMoveAndDeletedByUID()
        {
            HPRemoteClient hp = Service.HP();
            string strEx, modality = Service.Unique("CT"), creator = Service.Unique("hp");
            // A, C and D get UIDs chosen by the test, while B is saved without one.
            string uidA = Guid.NewGuid().ToString(), uidC = Guid.NewGuid().ToString(), uidD = Guid.NewGuid().ToString();
            // associatedOnly is false, so every protocol of the modality is returned, whoever it
            // is associated with.
            string cmove = ProtocolXml.CMove(creator, false, "<Modality>" + modality + "</Modality>");

            Assert.True(hp.SaveProtocols(ProtocolXml.List(ProtocolXml.Protocol(uidA, "A", creator, modality, 0),
                ProtocolXml.Protocol(null, "B", creator, modality, 1)), out strEx), strEx);
            // A client's creation date is dropped by an insert.
            Assert.True(hp.InsertProtocols(ProtocolXml.List(
                ProtocolXml.Protocol(uidC, "C", creator, modality, 0, "CreationDateAndTime=\"2001-01-01T00:00:00Z\""),
                ProtocolXml.Protocol(uidD, "D", creator, modality, 2)), out strEx), strEx);

            // A, B, C and D all come back, each with a UID. B is included even though it was sent
            // without one.
            XmlDocument found = ProtocolXml.Find(hp, cmove);
            Assert.Equal(new[] { "A", "B", "C", "D" }, ProtocolXml.Names(found));
            Assert.Equal(4, ProtocolXml.Values(found, "/hp:ProtocolList/hp:Protocol/@UID").Count);
            Assert.DoesNotContain("2001-01-01T00:00:00Z", ProtocolXml.Values(found, "/hp:ProtocolList/hp:Protocol/@CreationDateAndTime"));
            // The list is expected to contain exactly one AssociatedList element, even with no
            // associations for this user.
            Assert.Single(found.GetElementsByTagName("AssociatedList"));

            // The list found is saved back with a changed description: an update, no new protocol.
            ((XmlElement)found.GetElementsByTagName("Protocol")[0]).SetAttribute("Description", "A changed");
            // The list is saved back in the form the service returned it, UIDs included. That is
            // why the expected result is the same four names, not eight.
            Assert.True(hp.SaveProtocols(found.OuterXml, out strEx), strEx);
            found = ProtocolXml.Find(hp, cmove);
            Assert.Equal(new[] { "A", "B", "C", "D" }, ProtocolXml.Names(found));
            Assert.Equal("A changed", ProtocolXml.Values(found, "/hp:ProtocolList/hp:Protocol/@Description")[0]);

            // Deleting by C's UID removes only C. A, B and D stay in order.
            Assert.True(hp.DeleteProtocolByUID(uidC, out strEx), strEx);
            Assert.Equal(new[] { "A", "B", "D" }, ProtocolXml.Names(ProtocolXml.Find(hp, cmove)));
        }

        [Fact]
        public void ProtocolsAreAssociatedDissociatedAndUsedPerUser()
        {
            HPRemoteClient hp = Service.HP();
            string strEx, strAliasTable, modality = Service.Unique("MR"), user = Service.Unique("usr");
            string uidX = Guid.NewGuid().ToString(), uidY = Guid.NewGuid().ToString();
            // associatedOnly is true, so only protocols associated with this user match.
            string cmove = ProtocolXml.CMove(user, true, "<Modality>" + modality + "</Modality>");
            Assert.True(hp.InsertProtocols(ProtocolXml.List(ProtocolXml.Protocol(uidX, "X", "admin", modality, 0),
                ProtocolXml.Protocol(uidY, "Y", "admin", modality, 0)), out strEx), strEx);
            // X and Y exist, but neither is associated with the user yet, so the filtered search
            // is empty.
            Assert.Empty(ProtocolXml.Names(ProtocolXml.Find(hp, cmove)));

            Assert.True(hp.AssociateUserWithProtocol(user, uidX, out strEx), strEx);
            Assert.True(hp.AssociateUserWithProtocol(user, uidY, out strEx), strEx);
            XmlDocument found = ProtocolXml.Find(hp, cmove);
            Assert.Equal(new[] { "X", "Y" }, ProtocolXml.Names(found));
            // Each association is expected to appear both as a protocol and as a UID under
            // AssociatedList.
            Assert.Equal(2, ProtocolXml.Associated(found).Count);
            Assert.Contains(uidX, ProtocolXml.Associated(found));
            Assert.Contains(uidY, ProtocolXml.Associated(found));

            Assert.True(hp.DissociateUserFromProtocol(user, uidX, out strEx), strEx);
            found = ProtocolXml.Find(hp, cmove);
            Assert.Equal(new[] { "Y" }, ProtocolXml.Names(found));
            // Dissociating X removes it from both the protocol names and the associated UIDs.
            Assert.Equal(new[] { uidY }, ProtocolXml.Associated(found));

            // Recording the most recently used protocol is checked only for a successful return.
            Assert.True(hp.UpdateMRUProtocolByUser(user, uidY, out strEx), strEx);

            Assert.True(hp.GetAliasTable(out strAliasTable, out strEx), strEx);
            XmlDocument aliases = new XmlDocument();
            aliases.LoadXml(strAliasTable);
            // The service's alias table is expected to list this alias somewhere. The //hp:Alias
            // path finds it at any depth.
            Assert.Contains("computed tomography", ProtocolXml.Values(aliases, "//hp:Alias"));
        }
    }
}
