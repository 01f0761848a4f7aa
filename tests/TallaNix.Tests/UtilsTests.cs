/*
 * Tests the public helpers: packing and parsing of tag ids, splitting a value around its last
 * number, string, byte and XML-name conversions, TitAdr text and ordering, a settings round trip,
 * small UI helpers and DPI scaling. The settings test runs inside a TestApp, so the machine's own
 * settings files are put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using System.Text;
using System.Xml;
using TallaNix.Data;
using Xunit;

namespace TallaNix.Tests
{
    /// <summary>The public helpers the program's parts offer, and the settings file.</summary>
    public class UtilsTests
    {
        [Fact]
        public void TagIdsPackChannelRtuAndPoint()
        {
            // Channel 1, rtu 2 and point 3 pack into 0x01020003, with channel and rtu in the two
            // high bytes; the string form is trimmed of spaces first.
            Assert.Equal(0x01020003u, Utils.ToTagId(1, 2, 3));
            Assert.Equal(0x01020003u, Utils.ToTagId(" 1:2:3 "));
            Assert.Equal("1:2:3", Utils.FormatTagId(0x01020003u));
            // An rtu of 0, a channel of 256 (too large for one byte) and a string with only two
            // parts all give 0.
            Assert.Equal(0u, Utils.ToTagId(1, 0, 3));
            Assert.Equal(0u, Utils.ToTagId(256, 1, 1));
            Assert.Equal(0u, Utils.ToTagId("1:2"));
            int channel, rtu, point;
            // Parse returns false for rtu 0 but still fills the unpacked parts.
            Assert.False(Utils.Parse(0x01000003u, out channel, out rtu, out point));
            Assert.Equal(new[] { 1, 0, 3 }, new[] { channel, rtu, point });
        }

        [Fact]
        public void IncrementFormatsSplitTheLastNumber()
        {
            int start;
            string pre, post;
            // "Pump12a" splits around its last digit run into the prefix "Pump", the start 12 and
            // the suffix "a".
            Assert.True(Utils.TryGetIncrementFormat("Pump12a", out start, out pre, out post));
            Assert.Equal("Pump|12|a", pre + "|" + start + "|" + post);
            Assert.False(Utils.TryGetIncrementFormat("Pump", out start, out pre, out post));

            decimal d;
            object sample = "T 1,5 kg";
            // A comma decimal in the text is read as 1.5.
            Assert.True(sample.TryGetIncrementFormat(out d, out pre, out post));
            Assert.Equal("T |1.5| kg", pre + "|" + d + "|" + post);
            object number = 7;
            // A plain number gives its value and a null prefix; null input gives false.
            Assert.True(number.TryGetIncrementFormat(out d, out pre, out post));
            Assert.Equal(7m, d);
            Assert.Null(pre);
            Assert.False(((object)null).TryGetIncrementFormat(out d, out pre, out post));
        }

        [Fact]
        public void SmallHelpers()
        {
            Assert.Equal("123", Utils.RemoveNonDigits("a1-2 3"));
            Assert.Null(Utils.RemoveNonDigits(null));
            // Only the last byte is nonzero, so the test shows the whole stream comes back, its
            // end included.
            var bytes = new byte[10000];
            bytes[9999] = 7;
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
                Assert.Equal(bytes, reader.ReadAllBytes());
            // "$" is written as ".24", and FromXmlName turns it back.
            Assert.Equal("a.24b", Utils.ToXmlName("a$b"));
            Assert.Equal("a$b", Utils.FromXmlName("a.24b"));
            var doc = new XmlDocument();
            doc.LoadXml("<x a='p$q' e='' />");
            Assert.Equal("p.24q", Utils.ReadAttributeToXmlName(doc.DocumentElement, "a", "d"));
            // An empty attribute value falls back to the default "d".
            Assert.Equal("d", Utils.ReadAttributeToXmlName(doc.DocumentElement, "e", "d"));
            // Null and an empty array count as equal.
            Assert.True(Utils.Equals(null, new byte[0]));
            Assert.False(Utils.Equals(new byte[] { 1 }, new byte[] { 2 }));
            Assert.Equal("#TT:2:1:25", new TitAdr(2, 1, 25).ToString());
            Assert.Equal("", TitAdr.Null.ToString());
            // Ordering compares channel first, so (1,9,9) sorts before (2,0,0).
            Assert.True(new TitAdr(1, 9, 9).CompareTo(new TitAdr(2, 0, 0)) < 0);
        }

        [Fact]
        public void SettingsAreWrittenAndReadBackWithoutThePassword()
        {
            using (var app = new TestApp(load: false))
            {
                var infr = app.Infr;
                infr.TmsLocation = "srv";
                infr.TmsName = "TMS2";
                infr.CfsUserName = "ivan";
                infr.CfsUserPass = "secret";
                infr.IoDirPath = "/tmp/io";
                // WriteSettings creates both files, and the password text must not appear in the
                // settings file.
                IoUtils.WriteSettings();
                Assert.DoesNotContain("secret", File.ReadAllText(infr.SettingsFilePath, Encoding.UTF8));
                Assert.True(File.Exists(Path.Combine(infr.CommonDirPath, infr.SetpointGridSettingsFileName)));

                // A fresh infrastructure reads the file back; every value returns except the
                // password, which stays null.
                var read = new AppInfrastructure();
                read.Initialize();
                Assert.Equal(new[] { "srv", "TMS2", "ivan", "/tmp/io", null }, new[] { read.TmsLocation, read.TmsName, read.CfsUserName, read.IoDirPath, read.CfsUserPass });
            }
        }

        [Fact]
        public void UiHelpers()
        {
            var host = new Panel();
            var first = new Label();
            host.SetContent(first);
            host.SetContent(new Label());
            // SetContent replaces the previous child rather than adding beside it, and docks the
            // new one to fill.
            Assert.NotSame(first, Assert.Single(host.Controls.Cast<Control>()));
            Assert.Equal(DockStyle.Fill, host.Controls[0].Dock);
            int ran = 0;
            ControlFns.Invoke(host, (Action<int>)(x => ran += x), 2);
            Assert.Equal(2, ran);

            Assert.Equal(12, UiUtils.PrepareCellValue(UnboundColumnType.Integer, "12"));
            Assert.Equal(1.5, UiUtils.PrepareCellValue(UnboundColumnType.Decimal, "1.5"));
            // For a Boolean column the text "1" becomes true.
            Assert.Equal(true, UiUtils.PrepareCellValue(UnboundColumnType.Boolean, "1"));
            Assert.Null(UiUtils.PrepareCellValue(UnboundColumnType.String, null));

            var menu = new ContextMenuStrip();
            UiUtils.PopulateMenu(menu.Items);
            Assert.Equal(new[] { "Группа 1", "Группа 2", "Узел 21", "Узел 22" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());

            using (var form = new Form())
            {
                var edit = new LookUpEdit();
                form.Controls.Add(edit);
                form.Show();
                UiUtils.PopulateControl(edit, new List<KeyValuePair<AlarmAlgType, string>> { new KeyValuePair<AlarmAlgType, string>(AlarmAlgType.Avg, "Среднее"), new KeyValuePair<AlarmAlgType, string>(AlarmAlgType.FilterI, "Фильтр") }, false);
                edit.EditValue = AlarmAlgType.FilterI;
                // After populating, the editor shows the text paired with the key set as
                // EditValue.
                Assert.Equal("Фильтр", edit.Text);
            }
        }

        [Fact]
        public void ScaledSizeIsAuthoredFor120Dpi()
        {
            var infr = new AppInfrastructure { DpiX = 96 };
            // Sizes scale by DpiX/120: 1020 * 96 / 120 = 816 and 100 * 144 / 120 = 120.
            Assert.Equal(816, infr.ToScaledSize(1020));
            infr.DpiX = 144;
            Assert.Equal(120, infr.ToScaledSize(100));
            infr.DpiX = 121;
            // 100 * 121 / 120 is about 100.83, and the result is 100, so the fraction is dropped
            // rather than rounded.
            Assert.Equal(100, infr.ToScaledSize(100));
        }
    }
}
