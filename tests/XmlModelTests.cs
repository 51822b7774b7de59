/*
 * Tests the XML models for rooms and scenarios. Each model is read from a file, edited, written
 * back through Serializator and read again, and its data is checked through lookup helpers.
 * RoundTrip runs that write, load, edit, save and reload cycle on a temporary file, so the
 * assertions see what was actually written. Other tests cover display and equipment-controller
 * parameter lookups, the default objects the models create, and MetaInfoXml parameter editing,
 * equality and IsSame.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavezo.Core;
using Xunit;

namespace Quavezo.Tests
{
    public class XmlModelTests
    {
        /// <summary>
        /// The controller declares "port" twice and display 2 has no size parameter, which gives
        /// the room test a duplicate case and a missing-parameter case.
        /// </summary>
        private const string Rooms =
            "<rooms><room id=\"Hall\" name=\"Conference Hall\" repo=\"http://127.0.0.1:8081/C/content\">" +
            "<equipment-controller type=\"crestron\"><parameter name=\"ip-address\">127.0.0.1</parameter>" +
            "<parameter name=\"port\">9998</parameter><parameter name=\"port\">9999</parameter></equipment-controller>" +
            "<display id=\"1\" type=\"active-display\"><parameter name=\"title\">Main</parameter><parameter name=\"size\">3840x2160</parameter>" +
            "<subregion id=\"a\" left=\"0\"><area width=\"960\" /></subregion>" +
            "<controller-inputs><controller-input Id=\"c1\" MatrixOutputId=\"o1\" MatrixId=\"m1\" /></controller-inputs></display>" +
            "<display id=\"2\" type=\"active-display\"><parameter name=\"title\">Side</parameter></display>" +
            "<matrix-input id=\"i1\" name=\"Camera\" matrixid=\"m1\" /></room></rooms>";

        /// <summary>
        /// Scene s1 has no seconds attribute and s2 does, so the scenario test sees both the value
        /// read when the attribute is absent and an explicit one.
        /// </summary>
        private const string Scenario =
            "<scenario><name>Morning</name><url>http://127.0.0.1:8080/quavezo/</url><room id=\"Hall\" />" +
            "<scene id=\"s1\"><display-data id=\"1\" enabled=\"true\"><layout id=\"l1\"><elem left=\"0.5\" top=\"0\" width=\"0.5\" height=\"1\" /></layout>" +
            "<sources><source id=\"v1\"><meta-info type=\"video\" /></source></sources></display-data>" +
            "<scene-parameters><parameter name=\"transition\">fade</parameter></scene-parameters>" +
            "<equipment-list><equipment id=\"3\" name=\"Projector\" type=\"pjlink\" working=\"true\"><state>on</state></equipment></equipment-list></scene>" +
            "<scene id=\"s2\" seconds=\"5\" /><scene-link default=\"true\" from=\"s1\" to=\"s2\" /></scenario>";

        private static T RoundTrip<T>(string xml, System.Action<T> change)
        {
            // The file name depends only on T, so two runs with the same type share one file. It
            // is deleted in the finally block even if loading or saving throws.
            var file = Path.Combine(Path.GetTempPath(), "quavezo-test-" + typeof(T).Name + ".xml");
            try
            {
                File.WriteAllText(file, xml);
                var model = Serializator.FromFile<T>(file);
                change(model);
                Serializator.ToXmlFile(file, model, true);
                return Serializator.FromFile<T>(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Room_file_reads_and_writes_back()
        {
            var rooms = RoundTrip<RoomsXml>(Rooms, model =>
            {
                var display = model.GetRoomById("Hall").GetDisplayById("1");
                display.SetParamValue("title", "Left");
                // "title" already exists and is replaced, while the lens port is new and appended.
                // That is why display 1 ends up with three parameters.
                display.SetParamValue(DisplayXml.QUAVEZO_LENS_PORT, "5902");
            });

            var room = rooms.GetRoomById("Hall");
            Assert.Null(rooms.GetRoomById("Lobby"));
            Assert.Null(room.GetDisplayById("3"));
            Assert.Equal("Camera", room.MatrixInputs.Single().Name);

            var display1 = room.GetDisplayById("1");
            Assert.Equal("Left", display1.GetTitle());
            Assert.Equal("3840x2160", display1.GetSize());
            Assert.Equal("5902", display1.GetQuavezoLensPort());
            // A parameter the display does not have reads as an empty string here.
            Assert.Equal("", display1.GetDesignerSize());
            Assert.Equal(3, display1.Parameters.Count);
            Assert.Equal("Side", room.GetDisplayById("2").GetTitle());
            Assert.Equal("m1", display1.ControllerInputs.ControllerInputs.Single().MatrixId);

            var subregion = display1.Subregions.Single();
            // Subregion attributes and child elements are kept as raw XML in document order, so
            // "id" still comes before "left" after the write-back.
            Assert.Equal(new[] { "id", "left" }, subregion.Attributes.Select(a => a.Name));
            Assert.Equal("960", subregion.Elements.Single().GetAttribute("width"));

            var controller = room.EquipmentController;
            Assert.Equal("127.0.0.1", controller.GetIpAddress());
            // With "port" given as 9998 and then 9999, the later value wins.
            Assert.Equal("9999", controller.GetPort());
            // Unlike the display getters, this getter throws KeyNotFoundException when its
            // parameter is absent.
            Assert.Throws<KeyNotFoundException>(() => controller.GetUseExternalHardwareSource());
        }

        [Fact]
        public void Display_parameters_without_a_list_are_dropped()
        {
            var display = new DisplayXml();
            display.SetParamValue("title", "Main");

            // A new DisplayXml has no Parameters list and SetParamValue does not create one, so
            // the value is lost and GetTitle returns "".
            Assert.Null(display.Parameters);
            Assert.Equal("", display.GetTitle());

            var defaults = DisplayXml.CreateDefault();
            Assert.Equal("16:9", defaults.GetParamValue("cube-acpect"));
            Assert.Equal("5901", defaults.GetQuavezoLensPort());
        }

        [Fact]
        public void Defaults_match_each_other()
        {
            var room = RoomXml.CreateDefault();
            var roomList = RoomListXml.CreateDefault();

            // The default room's Id must name an entry in the default room list, whose name is
            // expected to be "Conference Hall".
            Assert.Equal("Conference Hall", roomList.GetRoomById(room.Id).Name);
            Assert.Null(roomList.GetRoomById(null));
            Assert.Equal("8087", room.GetDisplayById("1").GetControlServerPort());
            Assert.Equal("9998", room.EquipmentController.GetPort());
        }

        [Fact]
        public void Equipment_controller_map_is_kept_until_the_list_is_replaced()
        {
            var controller = EquipmentControllerXml.CreateDefault();
            Assert.Equal("9998", controller.GetPort());

            // Changing an entry in place leaves GetPort unchanged, because the lookup is only
            // rebuilt when a new Parameters list is assigned.
            controller.Parameters[1].Value = "1";
            Assert.Equal("9998", controller.GetPort());

            controller.Parameters = new List<ParameterXml> { new ParameterXml { Name = "port", Value = "2" } };
            Assert.Equal("2", controller.GetPort());
        }

        [Fact]
        public void Meta_info_parameters_and_equality()
        {
            var meta = new MetaInfoXml { Type = "video", ContentUrl = "file:///a.mp4", ContentSize = 10, DisplayName = "a.mp4" };
            meta.AddParameter("loop", "true");
            meta.AddParameter("volume", "5");
            // "volume" is replaced and "mute" is added, so the list holds loop, volume and mute:
            // three entries.
            meta.ReplaceOrAddParameter("volume", "7");
            meta.ReplaceOrAddParameter("mute", "false");

            Assert.Equal("7", meta.GetParameterValue("volume"));
            Assert.Null(meta.GetParameterValue("speed"));
            Assert.Equal(3, meta.Parameters.Count);
            Assert.False(meta.IsScenario());

            var same = new MetaInfoXml { Type = "video", ContentUrl = "file:///a.mp4", ContentSize = 10, DisplayName = "a.mp4" };
            same.AddParameter("mute", "false");
            same.AddParameter("volume", "7");
            same.AddParameter("loop", "true");
            // The same parameters added in another order still compare equal and give matching
            // hash codes, so equality does not depend on parameter order.
            Assert.Equal(meta, same);
            Assert.Equal(meta.GetHashCode(), same.GetHashCode());

            same.ContentSize = 11;
            same.Parameters[0].Value = "true";
            Assert.NotEqual(meta, same);
            // Equals now fails, but IsSame still holds after ContentSize and a parameter value
            // differ.
            Assert.True(meta.IsSame(same));

            same.DisplayName = "b.zip";
            Assert.False(meta.IsSame(same));
            // A ".zip" display name breaks IsSame and makes IsScenario true, while "a.mp4" gave
            // false.
            Assert.True(same.IsScenario());
            same.DisplayName = "a.mp4";
            same.Parameters = null;
            // A null Parameters list or a null argument makes IsSame return false without
            // throwing.
            Assert.False(meta.IsSame(same));
            Assert.False(meta.IsSame(null));
        }

        [Fact]
        public void Scenario_file_reads_and_writes_back()
        {
            var scenario = RoundTrip<ScenarioXml>(Scenario, model => model.Scenes[1].Seconds = 8);

            Assert.Equal("Morning", scenario.Name);
            Assert.Equal("Hall", scenario.Room.Id);

            var scene = scenario.Scenes[0];
            // s1 had no seconds attribute, so 20 is the value read for it. s2's 5 was changed to 8
            // in RoundTrip and written back.
            Assert.Equal(20, scene.Seconds);
            Assert.Equal(8, scenario.Scenes[1].Seconds);
            Assert.Equal("fade", scene.SceneParameters.GetParameterValue("transition"));
            Assert.Null(scene.SceneParameters.GetParameterValue("duration"));
            Assert.Equal("on", scene.EquipmentList.EquipmentList.Single().State);
            Assert.Equal("pjlink", scene.EquipmentList.EquipmentList.Single().Type);

            var displayData = scene.DisplayDatas.Single();
            Assert.True(displayData.Enabled);
            Assert.Equal(0.5f, displayData.Layout.Elements.Single().Left);
            Assert.Equal("v1", displayData.Sources.Elements.Single().GetAttribute("id"));
            // Sources keep their children as raw XML, so the meta-info element is reached through
            // FirstChild.
            Assert.Equal("meta-info", displayData.Sources.Elements.Single().FirstChild.Name);

            var link = scenario.SceneLinks.Single();
            // The default="true" attribute on scene-link is read as IsDefault.
            Assert.True(link.IsDefault);
            Assert.Equal("s1", link.From);
            Assert.Equal("s2", link.To);
        }
    }
}
