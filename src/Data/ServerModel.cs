/*
 * Holds the list of Tit records for one server configuration and saves and loads it as XML. Saving
 * goes from Serialize to the nested Serializer, which writes a root element, an OPTIONS element
 * and one ANALOG element per Tit with one ALARM child per alarm. It writes into a temporary file
 * and then moves that file over the target. Loading goes from Load to the nested Loader, which
 * reads the root's child elements, builds a Tit for each ANALOG element that has attributes and
 * adds alarms with isUserAction false, so loading does not mark anything as modified. The reader
 * and writer use the same attribute names, so a saved file loads back into the same Tit and alarm
 * settings.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using SSH.Eula.Util;
using SSH.Eula.Util.Xml;

namespace TallaNix.Data
{
    /// <summary>
    /// Owns the Tit list that the serializer reads and the loader fills; the two nested helpers are
    /// the only code here that touches the file format.
    /// </summary>
    public class ServerModel
    {
        #region Model Serialization

        /// <summary>
        /// Disposing it only suppresses finalization, so the using blocks in Serialize and
        /// SerializeAsTemplate just limit its lifetime.
        /// </summary>
        public class Serializer : IDisposable
        {
            private readonly AppInfrastructure _infr;
            private readonly ServerModel _model;
            private readonly bool _isTemplate;

            public Serializer(ServerModel model, bool isTemplate)
            {
                _infr = AppInfrastructure.Instance;
                _model = model;
                _isTemplate = isTemplate;
            }

            /// <summary>
            /// The target file is changed only after SerializeCore has written the whole document
            /// to the temporary path. If writing throws, the exception leaves this method before
            /// any move, so the existing target stays as it was.
            /// </summary>
            internal void Serialize(string filePath)
            {
                Utils.ConsoleWriteLine("Serialize beg", true);

                // For a target of "servers.xml" the document is first written to "servers.xml.tmp"
                // in the same folder.
                string tmpFilePath = filePath + ".tmp";
                if (SerializeCore(tmpFilePath))
                {
                    // File.Replace needs an existing destination, so the first save into a new
                    // path uses Move instead; the null backup argument means no backup copy is
                    // kept.
                    if (System.IO.File.Exists(filePath))
                        System.IO.File.Replace(tmpFilePath, filePath, null);
                    else
                        System.IO.File.Move(tmpFilePath, filePath);
                }
                Utils.ConsoleWriteLine("Serialize end", true);
            }

            private bool SerializeCore(string filePath)
            {
                // Each nesting level is indented by one space.
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = " ",
                };
                // XmlWriter.Create creates the file at the path, or overwrites it if it exists.
                XmlWriter writer = XmlWriter.Create(filePath, xmlWriterSettings);
                try
                {
                    writer.WriteStartElement("InterfaceSSHConfig");
                    // Declares the prefix "g" on the root element; the elements below are written
                    // without any prefix.
                    writer.WriteAttributeString("xmlns", "g", null, "urn:1");

                    // OPTIONS is written as an empty element that carries only the delunused
                    // attribute.
                    writer.WriteStartElement("OPTIONS");
                    writer.WriteAttributeString("delunused", "1");
                    writer.WriteEndElement();

                    // ANALOG elements come out in TitCollection order, which is also the order the
                    // loader adds them back.
                    foreach (Tit tit in _model.TitCollection)
                        SerializeTitBranch(writer, tit);

                    writer.WriteEndElement();
                }
                finally
                {
                    // Close in finally flushes the output and releases the file even when writing
                    // fails; the exception still propagates to Serialize.
                    writer.Close();
                }
                return true;
            }

            /// <summary>
            /// Writes the three address parts as culture-independent integers plus the object name;
            /// for the address 2:1:25 this gives ch="2" rtu="1" pt="25".
            /// </summary>
            private void SerializeTitBranch(XmlWriter writer, Tit tit)
            {
                writer.WriteStartElement("ANALOG");
                writer.WriteAttributeString("ch", tit.Adr.Part1.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("rtu", tit.Adr.Part2.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("pt", tit.Adr.Part3.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("name", tit.ObjectName);

                // The count check matters because a Tit's AlarmCollection stays null until its
                // first alarm is added, and AlarmCount returns 0 in that case.
                if (tit.AlarmCount > 0)
                {
                    foreach (TitAlarm alarm in tit.AlarmCollection)
                        SerializeAlarmBranch(writer, alarm);
                }

                writer.WriteEndElement();
            }

            /// <summary>
            /// Splits FireOperandType into the indr, mzonal, cval and a.2EExpr attributes.
            /// ReadAttributes(XmlReader, TitAlarm) turns these back into one operand type.
            /// </summary>
            private void SerializeAlarmBranch(XmlWriter writer, TitAlarm alarm)
            {
                writer.WriteStartElement("ALARM");

                int indr = 0;// if FireOperandType == TitAdr, else 0   # indR (1-относительный адресс, 0-Cyclon_Code)
                int mzonal = 0;
                string fireValue = null;
                string exprValue = null;

                // Worked mapping: Value "5" writes indr=0 mzonal=0 cval="5"; Expression "X" writes
                // cval="Expr" a.2EExpr="X"; TitAdr "A" writes indr=1 cval="A"; Zonal "Z" writes
                // mzonal=1 cval="Expr" a.2EExpr="Z".
                switch (alarm.FireOperandType)
                {
                    case AlarmFireOperandType.Value:
                        indr = 0;
                        fireValue = alarm.FireOperandText;
                        exprValue = fireValue;
                        break;

                    case AlarmFireOperandType.Expression:
                        indr = 0;
                        fireValue = "Expr";
                        exprValue = alarm.FireOperandText;
                        break;

                    // indr=1 is the only marker the loader checks to restore the TitAdr type, and
                    // it checks it before anything else.
                    case AlarmFireOperandType.TitAdr:
                        indr = 1;
                        fireValue = alarm.FireOperandText;
                        exprValue = fireValue;
                        break;

                    // Zonal writes the same cval as Expression, so only mzonal=1 tells the two
                    // apart; the loader tests mzonal before it looks at the "Expr" prefix.
                    case AlarmFireOperandType.Zonal:
                        mzonal = 1;
                        indr = 0;
                        fireValue = "Expr";
                        exprValue = alarm.FireOperandText;
                        break;
                }
 
                // The attribute order is not significant, because the loader collects every
                // attribute before it decides the operand type.
                writer.WriteAttributeString("id", alarm.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("inuse", alarm.InUse ? "1" : "0");

                // The enum values are stored as their integer codes, and the loader casts those
                // integers back to the same enum types.
                writer.WriteAttributeString("imp", ((int)alarm.Importance).ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("filt", ((int)alarm.AlgType).ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("per", alarm.PeriodInSec.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("grp", alarm.GrpId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("a.2EName", alarm.Name);
                writer.WriteAttributeString("mzonal", mzonal.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("indr", indr.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("sign", ((int)alarm.FireOperationType).ToString(System.Globalization.CultureInfo.InvariantCulture));
                // A null operand text is written as an empty cval attribute rather than being left
                // out.
                writer.WriteAttributeString("cval", fireValue ?? "");

                // Only the two operand types whose cval is "Expr" carry the actual text in
                // a.2EExpr; the other two keep their text in cval.
                if (alarm.FireOperandType == AlarmFireOperandType.Expression)
                {
                    writer.WriteAttributeString("a.2EExpr", exprValue ?? "");
                }
                if (alarm.FireOperandType == AlarmFireOperandType.Zonal)
                {
                    writer.WriteAttributeString("a.2EExpr", exprValue ?? "");
                }

                // X2 gives two uppercase hexadecimal digits, for example 0x05 becomes "05" and
                // 0x7F becomes "7F".
                writer.WriteAttributeString("weekmap", alarm.Weekmap.ToString("X2"));
                // An alarm whose year or day map was never written still gets an attribute, of
                // twelve zero digits.
                writer.WriteAttributeString("yearmap", alarm.YearmapAsString);
                writer.WriteAttributeString("daymap", alarm.DaymapAsString);

                // Parameter names that are null or empty are left out, so on reload they stay null
                // instead of becoming empty strings.
                WriteAttributeStringIf(writer, "a.2EP1", alarm.P1Name);
                WriteAttributeStringIf(writer, "a.2EP2", alarm.P2Name);

                // Parameter values are written only when set, with invariant formatting, so 1.5 is
                // written as "1.5" whatever the current culture.
                if (alarm.P1Value != null) writer.WriteAttributeString("param1", alarm.P1Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (alarm.P2Value != null) writer.WriteAttributeString("param2", alarm.P2Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));

                writer.WriteEndElement();
            }

            /// <summary>
            /// Writes the attribute only when the value is neither null nor empty.
            /// </summary>
            private void WriteAttributeStringIf(XmlWriter writer, string attr, string value)
            {
                if (string.IsNullOrEmpty(value))
                    return;
                writer.WriteAttributeString(attr, value);
            }

            #region IDisposable

            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion

        #region Model Deserialization

        /// <summary>
        /// Fills the owning model from an XML file in the format that Serializer writes; element
        /// names it does not recognise are skipped.
        /// </summary>
        private class Loader : IDisposable
        {
            private readonly AppInfrastructure _infr;
            private readonly ServerModel _model;
            /// <summary>
            /// Kept only so that error messages can name the file.
            /// </summary>
            private string _filePath;

            /// <summary>
            /// These hold the name-table instances of "ANALOG" and "ALARM", so element names can be
            /// matched by reference instead of by string comparison.
            /// </summary>
            private object _analogAtom;
            private object _alarmAtom;

            public Loader(ServerModel model)
            {
                _infr = AppInfrastructure.Instance;
                _model = model;
            }

            /// <summary>
            /// Throws GeneralException with the path when the file does not exist; parse errors
            /// from XmlReader pass through unchanged.
            /// </summary>
            public void Load(string filePath)
            {
                if (!File.Exists(filePath))
                    throw new GeneralException("Не найден файл: " + filePath);

                _filePath = filePath;

                using (FileStream stream = File.OpenRead(filePath))
                {
                    // The reader atomizes element names through this table, so reader.Name returns
                    // the same string instances that Add returned here, which lets the ==
                    // comparisons on object work.
                    System.Xml.NameTable nameTable = new System.Xml.NameTable();
                    _analogAtom = nameTable.Add("ANALOG");
                    _alarmAtom = nameTable.Add("ALARM");

                    XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
                    {
                        NameTable = nameTable,
                    };
                    using (XmlReader reader = XmlReader.Create(stream, xmlReaderSettings))
                    {
                        LoadCore(reader);
                    }
                    stream.Close();
                }
            }

            /// <summary>
            /// Needs a non-empty root element, otherwise it throws GeneralException. It then
            /// handles only the root's direct children and stops at the root's end element.
            /// </summary>
            private void LoadCore(XmlReader reader)
            {
                if (!reader.Read())
                    throw new GeneralException("Некорректный файл " + _filePath);

                // IsStartElement first moves past the XML declaration, comments and whitespace, so
                // a declaration before the root is accepted.
                if (!reader.IsStartElement())
                    throw new GeneralException("Некорректный файл " + _filePath);

                // A self-closing root has no children and no end element, so it is rejected
                // instead of reaching the loop.
                if (reader.IsEmptyElement)
                    throw new GeneralException("Некорректный файл " + _filePath);

                int depth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Deeper elements are ignored, for example ALARM children of an ANALOG
                        // that was skipped for having no attributes sit at depth+2.
                        if (reader.Depth != depth + 1)
                            continue;

                        object name = reader.Name;

                        // This is a reference comparison between atomized strings; any other root
                        // child, such as OPTIONS, falls through and is ignored.
                        if (name == _analogAtom)
                        {
                            ReadAnalogElement(reader);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                        return;
                }
            }

            #region New Ssh.config

            /// <summary>
            /// An ANALOG element without attributes is dropped. Its ALARM children are then passed
            /// over by the depth check in LoadCore.
            /// </summary>
            private void ReadAnalogElement(XmlReader reader)
            {
                Tit tit = new Tit();
                if (!ReadAttributes(reader, tit))
                    return;
                // The Tit is added before its alarms are read, so even a failing read later on
                // leaves it in the collection.
                _model.TitCollection.Add(tit);

                // A self-closing ANALOG has no end element; without this return the loop below
                // would consume the following sibling elements as children.
                if (reader.IsEmptyElement)
                    return;

                int depth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Depth != depth + 1)
                            continue;

                        object name = reader.Name;

                        // ALARM elements are handled one level below this ANALOG; any other child
                        // elements are ignored.
                        if (name == _alarmAtom)
                        {
                            ReadAlarmElement(reader, tit);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                        return;
                }
            }

            /// <summary>
            /// Alarms are added with isUserAction false, so the Tit is not marked modified and
            /// AlarmCount raises no change event. Alarms without attributes are dropped.
            /// </summary>
            private void ReadAlarmElement(XmlReader reader, Tit tit)
            {
                TitAlarm alarm = new TitAlarm(tit);
                if (!ReadAttributes(reader, alarm))
                    return;
                tit.AddAlarmCore(alarm, false);
            }

            /// <summary>
            /// Attributes are copied into a local TitAdr and assigned at the end, because Adr is a
            /// struct returned by a property and its parts cannot be set through tit.Adr directly.
            /// A missing ch, rtu or pt leaves that part at 0.
            /// </summary>
            private static bool ReadAttributes(XmlReader reader, Tit tit)
            {
                if (!reader.HasAttributes)
                    return false;

                TitAdr adr = new TitAdr();
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.Name)
                    {
                        case "ch":
                            adr.Part1 = XmlFns.ToInt(reader.Value, 0);
                            break;
                        case "rtu":
                            adr.Part2 = XmlFns.ToInt(reader.Value, 0);
                            break;
                        case "pt":
                            adr.Part3 = XmlFns.ToInt(reader.Value, 0);
                            break;
                        case "name":
                            tit.ObjectName = reader.Value;
                            break;
                    }
                }
                tit.Adr = adr;

                // Returns the reader from the last attribute to the element node, so that the
                // callers' IsEmptyElement and Depth checks refer to the element again.
                reader.MoveToElement();
                
                return true;
            }

            /// <summary>
            /// Unknown attributes are ignored. indr, mzonal, cval and a.2EExpr are only collected
            /// inside the loop and are resolved afterwards, so their order in the file does not
            /// matter.
            /// </summary>
            private static bool ReadAttributes(XmlReader reader, TitAlarm alarm)
            {
                if (!reader.HasAttributes)
                    return false;

                int indr = 0;
                int mzonal = 0;
                string cval = null;
                string fireExpr = null;
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.Name)
                    {
                        case "a.2EName":
                            alarm.Name = reader.Value;
                            break;

                        case "id":
                            alarm.Id = XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "inuse":
                            alarm.InUse = XmlFns.DigitToBool(reader.Value, false);
                            break;

                        case "imp":
                            alarm.Importance = (AlarmImportance)XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "filt":
                            alarm.AlgType = (AlarmAlgType)XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "per":
                            alarm.PeriodInSec = XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "grp":
                            alarm.GrpId = XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "sign":
                            alarm.FireOperationType = (AlarmFireOperationType)XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "indr":
                            indr = XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "mzonal":
                            mzonal = XmlFns.ToInt(reader.Value, 0);
                            break;

                        case "cval":
                            cval = reader.Value;
                            break;

                        case "a.2EExpr":
                            fireExpr = reader.Value;
                            break;

                        case "weekmap":
                            // weekmap holds one hexadecimal byte, the form the serializer writes
                            // with the X2 format.
                            alarm.Weekmap = CommonUtils.Base16StringToByte(reader.Value);
                            break;

                        case "yearmap":
                            // WriteYearmap and WriteDaymap ignore input shorter than six bytes, so
                            // a short map string leaves the map unset.
                            alarm.WriteYearmap(CommonUtils.Base16StringToBytes(reader.Value));
                            break;

                        case "daymap":
                            alarm.WriteDaymap(CommonUtils.Base16StringToBytes(reader.Value));
                            break;

                        case "a.2EP1":
                            alarm.P1Name = reader.Value;
                            break;

                        case "a.2EP2":
                            alarm.P2Name = reader.Value;
                            break;

                        case "param1":
                            alarm.P1Value = XmlFns.ParseSingleEx(reader.Value);
                            break;

                        case "param2":
                            alarm.P2Value = XmlFns.ParseSingleEx(reader.Value);
                            break;
                    }
                }

                // Precedence is indr, then mzonal, then the cval prefix. For example indr="0"
                // mzonal="1" cval="Expr" a.2EExpr="Z" gives Zonal with text "Z", and cval="5"
                // alone gives Value "5".
                if (indr == 1)
                {
                    alarm.FireOperandType = AlarmFireOperandType.TitAdr;
                    alarm.FireOperandText = cval;
                }
                else if (mzonal == 1)
                {
                    alarm.FireOperandType = AlarmFireOperandType.Zonal;
                    alarm.FireOperandText = fireExpr;
                }
                else
                {
                    // The prefix check ignores case, so cval="expr" also gives Expression. The
                    // text then comes from a.2EExpr, which stays null if that attribute is absent.
                    if (cval != null && cval.StartsWith("Expr", StringComparison.OrdinalIgnoreCase))
                    {
                        alarm.FireOperandType = AlarmFireOperandType.Expression;
                        alarm.FireOperandText = fireExpr;
                    }
                    else
                    {
                        alarm.FireOperandType = AlarmFireOperandType.Value;
                        alarm.FireOperandText = cval;
                    }
                }

                // Returns the reader to the ALARM element for the same reason as in the Tit
                // overload.
                reader.MoveToElement();
                return true;
            }

            #endregion

            #region IDisposable

            /// <summary>
            /// Only suppresses finalization; the loader holds no resources of its own, and the file
            /// stream is closed inside Load.
            /// </summary>
            public void Dispose()
            {
                GC.SuppressFinalize(this);
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// BindingList raises ListChanged when items are added or removed, so anything bound to
        /// TitCollection sees both loaded and added Tit records.
        /// </summary>
        private readonly BindingList<Tit> _titCollection = new BindingList<Tit>();

        /// <summary>
        /// Serialize and SerializeAsTemplate differ only in the isTemplate flag they pass; both
        /// write through Serializer.Serialize.
        /// </summary>
        public void Serialize(string filePath)
        {
            using (Serializer serializer = new Serializer(this, false))
                serializer.Serialize(filePath);
        }

        public void SerializeAsTemplate(string filePath)
        {
            using (Serializer serializer = new Serializer(this, true))
                serializer.Serialize(filePath);
        }

        public BindingList<Tit> TitCollection
        {
            get { return _titCollection; }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Load adds to TitCollection without clearing it first, so loading into a model that
        /// already has records appends to them.
        /// </summary>
        public void Load(string filePath)
        {
            using (Loader loader = new Loader(this))
                loader.Load(filePath);
            CompleteAfterLoad();
        }

        private void CompleteAfterLoad()
        {
        }
    }
}
