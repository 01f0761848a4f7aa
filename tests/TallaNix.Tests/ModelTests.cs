/*
 * The tests build ServerModel objects straight from XML text written to temporary files, without
 * the window, then check the loaded objects or serialize again and read back the ALARM elements
 * with LINQ to XML. Model work runs with the static AppInfrastructure.InModelLoading flag set, and
 * a finally clears it so a throwing call cannot leave it set for other tests. PointModifiedRules
 * alone uses TestApp, because it also checks the infrastructure flag and the window title.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SSH.Eula.Util;
using TallaNix.Data;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>The loader's and serializer's rules, the maps and the points' modified rules.</summary>
    public class ModelTests
    {
        /// <summary>
        /// Goes through a temporary file because ServerModel.Load takes a path.
        /// </summary>
        static ServerModel Load(string xml)
        {
            var model = new ServerModel();
            AppInfrastructure.InModelLoading = true;
            try
            {
                model.Load(TestApp.WriteFile(xml));
            }
            finally
            {
                AppInfrastructure.InModelLoading = false;
            }
            return model;
        }

        static ServerModel LoadAlarms(string alarms)
        {
            // Wraps the given ALARM elements in a single point at address #TT:1:1:1.
            return Load("<InterfaceSSHConfig><ANALOG ch='1' rtu='1' pt='1'>" + alarms + "</ANALOG></InterfaceSSHConfig>");
        }

        /// <summary>
        /// Serializes to a temporary file and returns every ALARM element in document order.
        /// </summary>
        static XElement[] SavedAlarms(ServerModel model)
        {
            string path = TestApp.WriteFile("");
            model.Serialize(path);
            return XDocument.Load(path).Descendants("ALARM").ToArray();
        }

        [Fact]
        public void OperandTypesMapToAttributesBothWays()
        {
            var model = LoadAlarms(
                "<ALARM id='1' cval='12.5' />" +
                "<ALARM id='2' cval='EXPRESSION' a.2EExpr='x+1' />" +
                "<ALARM id='3' indr='1' mzonal='1' cval='#TT:1:1:2' a.2EExpr='ignored' />" +
                "<ALARM id='4' mzonal='1' cval='Expr' a.2EExpr='z1;z2' />" +
                "<ALARM id='5' />");
            var alarms = model.TitCollection[0].AlarmCollection;
            // id 1's numeric cval gives Value. cval EXPRESSION gives Expression, with its text
            // from a.2EExpr. indr=1 gives TitAdr, which wins over mzonal=1 and ignores a.2EExpr.
            // mzonal alone gives Zonal, with the zone list from a.2EExpr. No attributes give Value
            // with null text.
            Assert.Equal(new[] { AlarmFireOperandType.Value, AlarmFireOperandType.Expression, AlarmFireOperandType.TitAdr, AlarmFireOperandType.Zonal, AlarmFireOperandType.Value },
                alarms.Select(a => a.FireOperandType).ToArray());
            Assert.Equal(new[] { "12.5", "x+1", "#TT:1:1:2", "z1;z2", null }, alarms.Select(a => a.FireOperandText));

            var saved = SavedAlarms(model);
            Func<XElement, string> row = x => string.Join("|", (string)x.Attribute("indr"), (string)x.Attribute("mzonal"), (string)x.Attribute("cval"), (string)x.Attribute("a.2EExpr"));
            // Read as indr|mzonal|cval|a.2EExpr: both flags are written as 0 or 1; expression and
            // zonal cval both become Expr with the text in a.2EExpr; an address stays in cval;
            // null text leaves cval and a.2EExpr empty or absent.
            Assert.Equal(new[] { "0|0|12.5|", "0|0|Expr|x+1", "1|0|#TT:1:1:2|", "0|1|Expr|z1;z2", "0|0||" }, saved.Select(row));
        }

        [Fact]
        public void SaveAndReloadGiveTheSameModel()
        {
            var model = Load(TestApp.Sample);
            string first = TestApp.WriteFile("");
            model.Serialize(first);
            string second = TestApp.WriteFile("");
            Load(File.ReadAllText(first)).Serialize(second);
            // Save, load, save must give identical text, so a second round trip changes nothing.
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));

            string template = TestApp.WriteFile("");
            model.SerializeAsTemplate(template);
            // For the sample, template output matches a normal save.
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(template));

            var root = XDocument.Load(first).Root;
            Assert.Equal("InterfaceSSHConfig", root.Name.LocalName);
            Assert.Equal("1", (string)root.Element("OPTIONS").Attribute("delunused"));
            var alarm = root.Elements("ANALOG").First().Elements("ALARM").First();
            // inuse is a digit, imp a number and the maps hex, while the first parameter's name
            // and value go to a.2EP1 and param1.
            Assert.Equal(new[] { "1", "3", "7F", "0F0000000000", "FFFFFFFFFFFF", "k", "1.5" },
                new[] { "inuse", "imp", "weekmap", "yearmap", "daymap", "a.2EP1", "param1" }.Select(a => (string)alarm.Attribute(a)));
            // An unset second parameter writes no attributes at all rather than empty ones.
            Assert.Null(alarm.Attribute("a.2EP2"));
            Assert.Null(alarm.Attribute("param2"));
        }

        [Fact]
        public void MissingAttributesAndSelfClosingElements()
        {
            // The test expects the first ANALOG, which has neither address nor name, to give no
            // point. Missing ch, rtu and pt read as 0, an ALARM without id is dropped, and a
            // two-byte yearmap is not kept.
            var model = Load("<Root><ANALOG><ALARM id='9' /></ANALOG><ANALOG ch='1' rtu='2' pt='3' /><ANALOG name='B'><ALARM /><ALARM id='2' yearmap='0102' /></ANALOG></Root>");
            Assert.Equal(2, model.TitCollection.Count);
            Assert.Equal("#TT:1:2:3", model.TitCollection[0].AdrPresentation);
            Assert.Equal(0, model.TitCollection[0].AlarmCount);
            Tit b = model.TitCollection[1];
            Assert.Equal("#TT:0:0:0", b.AdrPresentation);
            TitAlarm alarm = Assert.Single(b.AlarmCollection);
            Assert.Null(alarm.Yearmap);
            Assert.Null(alarm.P1Value);
            // A null yearmap is saved as twelve zero digits.
            Assert.Equal("000000000000", (string)SavedAlarms(model)[0].Attribute("yearmap"));
        }

        [Fact]
        public void BadFileGivesGeneralException()
        {
            // A root with no points in it is expected to be rejected as a bad file.
            Assert.Contains("Некорректный файл", Assert.Throws<GeneralException>(() => Load("<InterfaceSSHConfig />")).Message);
            // A missing path gives its own message, different from the one for a malformed file.
            Assert.Contains("Не найден файл", Assert.Throws<GeneralException>(() => new ServerModel().Load("/nonexistent/x.xml")).Message);
        }

        [Fact]
        public void ScheduleBitsFillTheSixByteMaps()
        {
            var alarm = new TitAlarm(null);
            AppInfrastructure.InModelLoading = true;
            try
            {
                var compact = new BitArray(36);
                compact.Set(3, true);
                compact.Set(35, true);
                // Compact bits are decades, six per map byte: bit i goes to byte i/6, at bit i%6
                // when i%6 < 3 and at i%6+1 otherwise. Bit 3 lands on byte 0 bit 4 (0x10), and bit
                // 35 lands on byte 5 bit 6 (0x40).
                alarm.WriteYearmapFromCompact(compact);
                // A 35-bit array, one short of 36, is expected to leave the map as the first write
                // set it.
                alarm.WriteYearmapFromCompact(new BitArray(35, true));
                // Eight bytes go in and only the first six are kept.
                alarm.WriteDaymap(new BitArray(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            }
            finally
            {
                AppInfrastructure.InModelLoading = false;
            }
            Assert.Equal(new byte[] { 0x10, 0, 0, 0, 0, 0x40 }, alarm.Yearmap);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, alarm.Daymap);
            // Back to compact: bits 3 and 35 become byte 0 bit 3 (0x08) and byte 4 bit 3 (35 =
            // 4*8+3).
            Assert.Equal(new byte[] { 0x08, 0, 0, 0, 0x08 }, alarm.YearmapToCompact());
            // Six bytes of 0x77 hold 36 decade bits, packed into five bytes whose last has only
            // its low four bits set (0x0F).
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x0F }, TitAlarm.YearmapToCompact(new byte[] { 0x77, 0x77, 0x77, 0x77, 0x77, 0x77 }));
            Assert.Null(TitAlarm.YearmapToCompact(null));
        }

        [Fact]
        public void PointModifiedRules()
        {
            using (var app = new TestApp())
            {
                Tit tit = app.Tit(0);
                Assert.False(tit.IsModified);
                Assert.False(app.Infr.IsModified);

                var changes = new System.Collections.Generic.List<string>();
                tit.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                TitAlarm alarm = tit.AlarmCollection[0];
                // Assigning an unchanged value does not mark the point.
                alarm.Name = alarm.Name;
                Assert.False(tit.IsModified);

                alarm.PeriodInSec = 11;
                Assert.True(tit.IsModified);
                Assert.True(app.Infr.IsModified);
                Assert.EndsWith("*", app.Form.Text);

                tit.AddAlarm(tit.GetAlarmMaxId() + 1);
                tit.RemoveAlarm(alarm, true);
                // IsModified is raised once, on the first change only, while add and remove each
                // raise AlarmCount.
                Assert.Equal(new[] { "IsModified", "AlarmCount", "AlarmCount" }, changes);
                // Point 0 held ids 1 and 4; the add takes 5 and removing id 1 leaves 4 and 5.
                Assert.Equal(new[] { 4, 5 }, tit.AlarmCollection.Select(a => a.Id));

                tit.IsModified = false;
                // Clearing the point's flag leaves the infrastructure flag set, and a point with
                // no setpoints reports a maximum id of 0.
                Assert.True(app.Infr.IsModified);
                Assert.Equal(0, new Tit().GetAlarmMaxId());
            }
        }
    }
}
