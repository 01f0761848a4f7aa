/*
 * Holds the settings of one alarm owned by a Tit. Each property setter marks the owning Tit as
 * modified when its value changes, unless the model is loading, in which case it only stores the
 * value. The year and day maps are six-byte arrays. They are created on first write, filled only
 * through the Write methods and read back as hexadecimal strings by the serializer. The yearmap
 * can also be converted to and from a 36-bit compact form, in which the fourth bit of each 4-bit
 * group is left out.
 */
using System;
using System.Collections;
using SSH.Eula.Util;

namespace TallaNix.Data
{
    /// <summary>
    /// Every alarm must have a Tit, because the setters and FixPropertyChanged dereference it
    /// outside loading.
    /// </summary>
    public class TitAlarm
    {
        /// <summary>
        /// Six bytes give 48 bits, that is 12 groups of 4 bits, and the compact form uses 3 bits of
        /// each group.
        /// </summary>
        public const int YearmapSize = 6; // 4 by 12 bits
        public const int DaymapSize = 6;  // 48 bits, 1 per 30-minute period per day

        /// <summary>
        /// Set once in the constructor; it is the Tit whose IsModified flag all changes to this
        /// alarm set.
        /// </summary>
        readonly Tit _tit;

        #region Fields

        private bool _inUse;

        private int _id;  // id

        private string _name;  // a.NAME

        private AlarmImportance _importance; // imp

        // l_params
        private int _periodInSec; // per
        private AlarmAlgType _algType; // filt
        private int _grpId; // grp

        private string _p1Name;  // a.2EP1
        private string _p2Name;  // a.2EP2
        private float? _p1Value; // param1
        private float? _p2Value; // param2


        // sign
        private AlarmFireOperationType _fireOperationType;

        // "Операнд сравнения"
        private AlarmFireOperandType _fireOperandType; // = indr + mzonal
        private string _fireOperandText; // <Value> or a.2EExpr

        // weekdays B,Sa,Su: *(Weekmap & Checkmask(i))
        private byte _weekmap; // weekmap // 7 bits
        private byte[] _yearmap; // yearmap // 48 1/12 bits
        private byte[] _daymap; // daymap // 48 bits

        #endregion

        #region Properties

        public Tit Tit
        {
            get { return _tit; }
        }

        /// <summary>
        /// This setter shows the pattern all scalar setters follow: during loading the value is
        /// just stored; otherwise an equal value is ignored and a different one is stored and marks
        /// the Tit as modified.
        /// </summary>
        public bool InUse
        {
            get { return _inUse; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _inUse = value;
                    return;
                }
                if (_inUse == value)
                    return;
                _inUse = value;
                _tit.IsModified = true;
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _id = value;
                    return;
                }
                if (_id == value)
                    return;
                _id = value;
                _tit.IsModified = true;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _name = value;
                    return;
                }
                if (_name == value)
                    return;
                _name = value;
                _tit.IsModified = true;
            }
        }

        public AlarmImportance Importance
        {
            get { return _importance; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _importance = value;
                    return;
                }
                if (_importance == value)
                    return;
                _importance = value;
                _tit.IsModified = true;
            }
        }

        public int PeriodInSec
        {
            get { return _periodInSec; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _periodInSec = value;
                    return;
                }
                if (_periodInSec == value)
                    return;
                _periodInSec = value;
                _tit.IsModified = true;
            }
        }

        public AlarmAlgType AlgType // filt = AlgType
        {
            get { return _algType; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _algType = value;
                    return;
                }
                if (_algType == value)
                    return;
                _algType = value;
                _tit.IsModified = true;
            }
        }

        public int GrpId // grp
        {
            get { return _grpId; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _grpId = value;
                    return;
                }
                if (_grpId == value)
                    return;
                _grpId = value;
                _tit.IsModified = true;
            }
        }

        public string P1Name // a.P1
        {
            get { return _p1Name; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _p1Name = value;
                    return;
                }
                if (_p1Name == value)
                    return;
                _p1Name = value;
                _tit.IsModified = true;
            }
        }

        public string P2Name // a.P2
        {
            get { return _p2Name; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _p2Name = value;
                    return;
                }
                if (_p2Name == value)
                    return;
                _p2Name = value;
                _tit.IsModified = true;
            }
        }

        public float? P1Value // param1
        {
            get { return _p1Value; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _p1Value = value;
                    return;
                }
                if (_p1Value == value)
                    return;
                _p1Value = value;
                _tit.IsModified = true;
            }
        }

        public float? P2Value // param2
        {
            get { return _p2Value; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _p2Value = value;
                    return;
                }
                if (_p2Value == value)
                    return;
                _p2Value = value;
                _tit.IsModified = true;
            }
        }

        public AlarmFireOperationType FireOperationType // sign
        {
            get { return _fireOperationType; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _fireOperationType = value;
                    return;
                }
                if (_fireOperationType == value)
                    return;
                _fireOperationType = value;
                _tit.IsModified = true;
            }
        }

        public AlarmFireOperandType FireOperandType // operand // = indr + cval + mzonal
        {
            get { return _fireOperandType; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _fireOperandType = value;
                    return;
                }
                if (_fireOperandType == value)
                    return;
                _fireOperandType = value;
                _tit.IsModified = true;
            }
        }

        /// <summary>
        /// Outside loading, ValidateFireOperandText runs before the value is stored, so a
        /// validation that throws would leave the old text and the Tit's flag unchanged.
        /// </summary>
        public string FireOperandText
        {
            get { return _fireOperandText; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _fireOperandText = value;
                    return;
                }
                if (_fireOperandText == value)
                    return;
                ValidateFireOperandText(value);
                _fireOperandText = value;
                _tit.IsModified = true;
            }
        }

        public byte Weekmap
        {
            get { return _weekmap; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _weekmap = value;
                    return;
                }
                if (_weekmap == value)
                    return;
                _weekmap = value;
                _tit.IsModified = true;
            }
        }

        /// <summary>
        /// The private setters leave the Write methods as the only way in, and those always copy
        /// into an array that this alarm owns.
        /// </summary>
        public byte[] Yearmap
        {
            get { return _yearmap; }
            private set { _yearmap = value; }
        }

        public byte[] Daymap
        {
            get { return _daymap; }
            private set { _daymap = value; }
        }

        #endregion

        public TitAlarm(Tit tit)
        {
            _tit = tit;
        }


        /// <summary>
        /// Outside loading it marks the owning Tit as modified, without comparing old and new
        /// values.
        /// </summary>
        private void FixPropertyChanged(string propName)
        {
            if (AppInfrastructure.InModelLoading)
                return;
            _tit.IsModified = true;
        }

        #region Property YearmapAsString & DaymapAsString

        /// <summary>
        /// Null maps are shown as twelve zero digits, which matches the length of six bytes in
        /// hexadecimal.
        /// </summary>
        public string YearmapAsString
        {
            get
            {
                return Yearmap != null ? CommonUtils.ToBase16String(Yearmap, false) : "000000000000";
            }
        }

        public string DaymapAsString
        {
            get
            {
                return Daymap != null ? CommonUtils.ToBase16String(Daymap, false) : "000000000000";
            }
        }

        #endregion
 
        #region Reader & Writers of Yearmap & Daymap

        /// <summary>
        /// Allocates the six-byte array the first time it is written and returns the same array
        /// after that.
        /// </summary>
        private byte[] EnsureYearmap()
        {
            return Yearmap ?? (Yearmap = new byte[TitAlarm.YearmapSize]);
        }

        /// <summary>
        /// Input shorter than six bytes is ignored. From longer input only the first six bytes are
        /// copied, so later changes to the caller's array do not reach this alarm. Every accepted
        /// write marks the Tit as modified, even when the bytes are the same.
        /// </summary>
        public void WriteYearmap(byte[] bytes)
        {
            if (bytes == null || bytes.Length < YearmapSize)
                return;

            Array.Copy(bytes, EnsureYearmap(), YearmapSize);
            FixPropertyChanged("Yearmap");
        }

        /// <param name="compactArray">36 bits</param>
        public void WriteYearmapFromCompact(BitArray compactArray)
        {
            // Spreads the first 36 compact bits over the 48-bit map, leaving out every fourth
            // position; input with fewer than 36 bits is ignored.
            if (compactArray == null || compactArray.Length < 36)
                return;

            // All 48 bits start as false, so positions 3, 7, 11 and so on up to 47 are cleared in
            // the stored map; the last compact bit, 35, lands on position 35 + 11 = 46.
            BitArray tmpBitArray = new BitArray(48, false);
            for (int i = 0; i < 36; i++)
            {
                int i1 = i + (i / 3); // 0>0, 1>1, 2>2, (3>4)>3, 4>5, 5>6, (7>8)>4, 8>9, 9>10, (11>12)>5 и т.д.

                tmpBitArray.Set(i1, compactArray.Get(i));
            }

            // BitArray.CopyTo places bit k in byte k / 8 at bit k % 8, so 48 bits fill all six
            // bytes of the yearmap.
            tmpBitArray.CopyTo(EnsureYearmap(), 0);
            FixPropertyChanged("Yearmap");
        }

        private byte[] EnsureDaymap()
        {
            return Daymap ?? (Daymap = new byte[TitAlarm.DaymapSize]);
        }

        public void WriteDaymap(byte[] bytes)
        {
            if (bytes == null || bytes.Length < DaymapSize)
                return;

            Array.Copy(bytes, EnsureDaymap(), DaymapSize);
            FixPropertyChanged("Daymap");
        }

        public void WriteDaymap(BitArray bitArray)
        {
            if (bitArray == null || bitArray.Length < 48)
                return;
            // Input needs at least 48 bits; null or shorter input leaves the map unchanged, and
            // from longer input only the first 48 bits are taken. Bit 13 is stored in byte 1 at
            // bit 5.
            var bytes = new byte[(bitArray.Length + 7) / 8];
            bitArray.CopyTo(bytes, 0);
            WriteDaymap(bytes);
        }

        #endregion

        public byte[] YearmapToCompact()
        {
            return YearmapToCompact(Yearmap);
        }

        /// <summary>
        /// The inverse of WriteYearmapFromCompact: it keeps positions 0, 1, 2, 4, 5, 6, 8 and so
        /// on, and drops every fourth bit. The input must hold at least 47 bits, that is six bytes,
        /// because the highest position read is 46.
        /// </summary>
        public static byte[] YearmapToCompact(byte[] origbytes)
        {
            if (origbytes == null)
                return null;

            BitArray bitmapArray = new BitArray(36, false);
            BitArray origbits = new BitArray(origbytes);
            for (int i = 0; i < 36; i++)
            {
                int i1 = i + (i / 3);

                bitmapArray.Set(i, origbits.Get(i1));
            }

            // 36 bits need five bytes; the top four bits of the last byte stay zero.
            byte[] bytes = new byte[5];
            bitmapArray.CopyTo(bytes, 0);

            return bytes;
        }

        /// <summary>
        /// Copies the settings through the public setters, so each value that differs marks the Tit
        /// as modified. Id, Name and InUse are not copied. Null maps in the sample leave this
        /// alarm's maps as they are.
        /// </summary>
        public void CopyDataFrom(TitAlarm sample)
        {
            AlgType = sample.AlgType;
            Importance = sample.Importance;
            PeriodInSec = sample.PeriodInSec;
            AlgType = sample.AlgType;
            GrpId = sample.GrpId;
            P1Name = sample.P1Name;
            P2Name = sample.P2Name;
            P1Value = sample.P1Value;
            P2Value = sample.P2Value;

            FireOperationType = sample.FireOperationType;
            FireOperandType = sample.FireOperandType;
            FireOperandText = sample.FireOperandText;

            Weekmap = sample.Weekmap;
            WriteYearmap(sample.Yearmap);
            WriteDaymap(sample.Daymap);
        }

        private static void ValidateFireOperandText(string text)
        {
        }
    }
}
