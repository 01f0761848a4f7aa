/*
 * Represents one Tit: its address, object name, bookmark number and a list of alarms that is
 * created only when the first alarm is added. Changes made by users through AddAlarm or
 * RemoveAlarm set IsModified and raise an AlarmCount change. The loader uses AddAlarmCore with
 * isUserAction false so that nothing is marked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SSH.Eula.Util;


namespace TallaNix.Data
{
    public class Tit : ModelData
    {
        private BindingList<TitAlarm> _alarmCollection;

        private bool _isModified = false;
        private int? _bookmarkNum;

        /// <summary>
        /// While the model is loading, the value is only stored. Otherwise a real change raises a
        /// notification, and setting it to true also marks the whole application as modified.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (AppInfrastructure.InModelLoading)
                {
                    _isModified = value;
                    return;
                }
                if (_isModified == value)
                    return;

                _isModified = value;
                NotifyPropertyChanged(Utils.IsModifiedChangedEventArgs);

                if (_isModified)
                    AppInfrastructure.Instance.SetModified();
            }
        }

        public int? BookmarkNum
        {
            get { return _bookmarkNum; }
            set
            {
                if (_bookmarkNum == value)
                    return;

                _bookmarkNum = value;
                NotifyPropertyChanged("BookmarkNum");
            }
        }

        public TitAdr Adr
        {
            get;
            set;
        }

        public string AdrPresentation
        {
            get { return Adr.ToString(); }
        }

        public string ObjectName
        {
            get;
            set;
        }

        public BindingList<TitAlarm> AlarmCollection
        {
            get { return _alarmCollection; }
        }

        public int AlarmCount
        {
            get { return _alarmCollection != null ? _alarmCollection.Count : 0;  }
        }

        /// <summary>
        /// The list is created on first use; only user actions set IsModified and raise the
        /// AlarmCount change.
        /// </summary>
        public void AddAlarmCore(TitAlarm alarm, bool isUserAction)
        {
            if (_alarmCollection == null)
                _alarmCollection = new BindingList<TitAlarm>();
            _alarmCollection.Add(alarm);

            if (!isUserAction)
                return;

            IsModified = true;
            NotifyPropertyChanged(Utils.AlarmCountChangedEventArgs);
        }

        public TitAlarm AddAlarm(int id)
        {
            TitAlarm alarm = new TitAlarm(this) { Id = id };
            AddAlarmCore(alarm, true);
            return alarm;
        }

        public void RemoveAlarm(TitAlarm alarm, bool isUserAction)
        {
            if (_alarmCollection == null)
                return;

            _alarmCollection.Remove(alarm);

            if (!isUserAction)
                return;

            IsModified = true;
            NotifyPropertyChanged(Utils.AlarmCountChangedEventArgs);
        }

        public int GetAlarmMaxId()
        {
            // The extra 0 gives 0 for an empty list and makes 0 the floor, so ids {3, 7} give 7
            // and ids {-2} give 0.
            return _alarmCollection != null ? _alarmCollection.Select(alarm => alarm.Id).Concat(new int[] {0}).Max() : 0;
        }
    }
}
