/*
 * Checks ClientData's control-type codes and its ordering of parsed clients. ParseControl turns a
 * comma-separated code list into control types, ControlTypeToString and StringToControlType map
 * between codes and types, and Compare sorts ClientData built from a parsed manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using PlatformExtension;
using Xunit;

namespace Tests
{
    public class ClientDataTests
    {
        [Fact]
        public void ParseControlDropsEmptyAndDuplicateItems()
        {
            // Empty items are dropped and a repeated code keeps only its first place, so T,,F,T
            // yields Task then Flyout.
            Assert.Equal(new[] { ControlType.Task, ControlType.Flyout }, ClientData.ParseControl("T,,F,T"));
        }

        [Fact]
        public void ParseControlDoesNotTrimItems()
        {
            // Items are not trimmed, so a leading space makes the code unknown and parsing throws.
            Assert.Throws<InvalidOperationException>(() => ClientData.ParseControl(" F"));
        }

        [Fact]
        public void EveryCodeRoundTripsAndSideBarHasNone()
        {
            var codes = new HashSet<string>();
            foreach (ControlType type in Enum.GetValues(typeof(ControlType)))
            {
                string code = ClientData.ControlTypeToString(type);
                // SideBar has no code. Every other type's code must be unique, since HashSet.Add
                // returns false on a repeat, and must parse back to the same type.
                if (type == ControlType.SideBar)
                {
                    Assert.Null(code);
                    continue;
                }

                Assert.True(codes.Add(code));
                Assert.Equal(type, ClientData.StringToControlType(code));
            }
        }

        [Fact]
        public void CompareOrdersByUiRank()
        {
            string xml = "<ClientManifest><Applications><Toolbar>";
            foreach (string entry in new[] { "A:5", "B:-2", "C:1" })
            {
                string[] parts = entry.Split(':');
                xml += "<Application Name=\"" + parts[0] + "\" Path=\"p\" Version=\"1.0\" XAP=\"x\" Locale=\"l\" Dist=\"d\" Brand=\"b\" " +
                    "Enabled=\"1\" UiRank=\"" + parts[1] + "\" LanguageAgnostic=\"1\" PlatformLowVersion=\"1.0\" " +
                    "PlatformHighVersion=\"2.0\" Quota=\"1\" ComponentType=\"T\" />";
            }

            XElement root;
            var list = new List<ClientData>(ClientManifest.PopulateClientDataStructure(
                new MemoryStream(Encoding.UTF8.GetBytes(xml + "</Toolbar></Applications></ClientManifest>")), out root).Values);
            // Compare sorts by ascending UiRank and accepts negatives: ranks 5, -2 and 1 give B,
            // C, A.
            list.Sort(ClientData.Compare);
            Assert.Equal(new[] { "B", "C", "A" }, list.ConvertAll(c => c.Name));
        }
    }
}
