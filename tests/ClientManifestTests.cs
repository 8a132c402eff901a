/*
 * Tests how ClientManifest reads the Toolbar section of a client manifest into ClientData keyed by
 * name, and how it writes that dictionary back. Parse wraps application elements in the
 * ClientManifest/Applications/Toolbar path that PopulateClientDataStructure requires. It also
 * returns the parsed root through the out parameter, so UpdateDataStream can rewrite that same
 * tree. AssertMail is the one description of the GoodApp entry, reused after a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class ClientManifestTests
    {
        /// <summary>
        /// A fully populated application: ComponentType holds two codes, and there is one CustomDll
        /// child; both Hash attributes are empty.
        /// </summary>
        private const string GoodApp =
            "<Application Name=\"Mail\" Path=\"mail\" Version=\"1.2.3.4\" XAP=\"mail.xap\" Locale=\"en-us\" " +
            "Dist=\"d1\" Brand=\"b1\" Enabled=\"1\" UiRank=\"3\" LanguageAgnostic=\"0\" PlatformLowVersion=\"1.0\" " +
            "PlatformHighVersion=\"2.5\" Quota=\"512\" ComponentType=\"T,FR\" Hash=\"\">" +
            "<CustomDll Name=\"ext\" Path=\"mail\\ext.dll\" Hash=\"\" /></Application>";

        private static Dictionary<string, ClientData> Parse(string toolbarContent, out XElement root)
        {
            string xml = "<ClientManifest><Applications><Toolbar>" + toolbarContent + "</Toolbar></Applications></ClientManifest>";
            return ClientManifest.PopulateClientDataStructure(new MemoryStream(Encoding.UTF8.GetBytes(xml)), out root);
        }

        private static void AssertMail(Dictionary<string, ClientData> dict)
        {
            ClientData mail = Assert.Single(dict.Values);
            Assert.Equal("Mail", mail.Name);
            Assert.Equal("mail", mail.Path);
            Assert.Equal(new Version(1, 2, 3, 4), mail.Version);
            Assert.Equal("mail.xap", mail.XAP);
            Assert.Equal("en-us", mail.Locale);
            Assert.Equal("d1", mail.Dist);
            Assert.Equal("b1", mail.Brand);
            Assert.True(mail.Enabled);
            Assert.Equal(3, mail.UiRank);
            Assert.False(mail.LanguageAgnostic);
            Assert.Equal(new Version(1, 0), mail.PlatformLowVersion);
            Assert.Equal(new Version(2, 5), mail.PlatformHighVersion);
            Assert.Equal(512, mail.Quota);
            Assert.Equal(new[] { ControlType.Task, ControlType.FirstRun }, mail.ControlTypes);
            CustomDll dll = Assert.Single(mail.CustomDLL);
            Assert.Equal("ext", dll.Name);
            Assert.Equal("mail\\ext.dll", dll.Path);
        }

        [Fact]
        public void PopulateReadsEveryAttribute()
        {
            XElement root;
            AssertMail(Parse(GoodApp, out root));
        }

        [Fact]
        public void PopulateRejectsDuplicateName()
        {
            XElement root;
            // The same Name with a different XAP still fails, so duplicates are detected by name
            // alone.
            Assert.Throws<XmlException>(() => Parse(GoodApp + GoodApp.Replace("mail.xap", "other.xap"), out root));
        }

        [Fact]
        public void PopulateRejectsMissingToolbar()
        {
            string xml = "<ClientManifest><Applications><Other /></Applications></ClientManifest>";
            XElement root;
            // Without a Toolbar element under Applications the manifest is rejected, not read as
            // empty.
            Assert.Throws<XmlException>(() => ClientManifest.PopulateClientDataStructure(new MemoryStream(Encoding.UTF8.GetBytes(xml)), out root));
        }

        /// <summary>
        /// Each row swaps one valid attribute for a bad one: a non-numeric UiRank fails number
        /// parsing, an empty Brand counts as missing, and an unknown component code fails
        /// ParseControl.
        /// </summary>
        [Theory]
        [InlineData("UiRank=\"3\"", "UiRank=\"x\"", typeof(FormatException))]
        [InlineData("Brand=\"b1\"", "Brand=\"\"", typeof(ArgumentNullException))]
        [InlineData("ComponentType=\"T,FR\"", "ComponentType=\"T,Q\"", typeof(InvalidOperationException))]
        public void PopulateRejectsBadAttribute(string good, string bad, Type expected)
        {
            XElement root;
            Assert.Throws(expected, () => Parse(GoodApp.Replace(good, bad), out root));
        }

        [Fact]
        public void UpdateDataStreamWritesWhatPopulateReads()
        {
            XElement root;
            Dictionary<string, ClientData> dict = Parse(GoodApp, out root);
            XElement toolbar = root.Element("Applications").Element("Toolbar");
            // A stray text node is added so the test shows that UpdateDataStream replaces the
            // Toolbar's whole content, leaving a single node.
            toolbar.Add(new XText("note"));
            ClientManifest.UpdateDataStream(root, dict);
            Assert.Single(toolbar.Nodes());
            XElement reread;
            // Re-parsing the serialized root must give the same entry, so every attribute
            // AssertMail checks has to be written back.
            AssertMail(ClientManifest.PopulateClientDataStructure(new MemoryStream(Encoding.UTF8.GetBytes(root.ToString())), out reread));
        }
    }
}
