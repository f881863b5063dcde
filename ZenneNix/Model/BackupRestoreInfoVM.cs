/*
 * Holds status text, two tiers of progress (each a maximum, a current value and a message), folder
 * and template counters, a window title and elapsed-time text as properties that notify on change.
 * A caller assigns values and any bound subscriber is told which property changed. Every setter
 * compares the old and new values, returns without notifying when they match, and otherwise stores
 * the value and calls OnPropertyChanged with its own property name.
 */
using System;
using System.ComponentModel;

namespace ZenneNix.Model
{
    public class BackupRestoreInfoVM : INotifyPropertyChanged
    {
        /// <summary>
        /// The backing fields start at null or zero, and only the setters below write them, so
        /// messages stay null and counters zero until a caller assigns them.
        /// </summary>
        private string _mainMessage;
        private string _subMessage;
        private long _mainProgressMaximum;
        private long _mainProgressValue;
        private string _mainProgressMessage;
        private long _subProgressMaximum;
        private long _subProgressValue;
        private string _subProgressMessage;
        private long _totalFolderCount;
        private long _totalDesigntemplatedFolderCount;
        private long _fixedDesigntemplateCount;
        private long _failedDesigntemplateCount;
        private long _uploadedDesigntemplateCount;
        private string _windowTitle;
        private string _elappseTime;

        public string MainMessage
        {
            get => _mainMessage;
            set
            {
                // Ordinal comparison treats two nulls as equal but null and "" as different, so
                // changing null to "" raises an event, while assigning "Copying" twice raises only
                // one.
                if (string.Equals(_mainMessage, value, StringComparison.Ordinal)) return;
                _mainMessage = value;
                OnPropertyChanged(nameof(MainMessage));
            }
        }
        public string SubMessage
        {
            get => _subMessage;
            set
            {
                if (string.Equals(_subMessage, value, StringComparison.Ordinal)) return;
                _subMessage = value;
                OnPropertyChanged(nameof(SubMessage));
            }
        }
        public long MainProgressMaximum
        {
            get => _mainProgressMaximum;
            set
            {
                // The early return drops repeated reports of the same number, such as 40 sent
                // twice, so subscribers refresh once per real change.
                if (_mainProgressMaximum == value) return;
                _mainProgressMaximum = value;
                OnPropertyChanged(nameof(MainProgressMaximum));
            }
        }
        public long MainProgressValue
        {
            get => _mainProgressValue;
            set
            {
                // The value is stored as given, with no clamping to zero or to
                // MainProgressMaximum, so reporting 120 against a maximum of 100 keeps 120.
                if (_mainProgressValue == value) return;
                _mainProgressValue = value;
                OnPropertyChanged(nameof(MainProgressValue));
            }
        }
        public string MainProgressMessage
        {
            get => _mainProgressMessage;
            set
            {
                if (string.Equals(_mainProgressMessage, value, StringComparison.Ordinal)) return;
                _mainProgressMessage = value;
                OnPropertyChanged(nameof(MainProgressMessage));
            }
        }

        public long SubProgressMaximum
        {
            get => _subProgressMaximum;
            set
            {
                if (_subProgressMaximum == value) return;
                _subProgressMaximum = value;
                OnPropertyChanged(nameof(SubProgressMaximum));
            }
        }
        public long SubProgressValue
        {
            get => _subProgressValue;
            set
            {
                if (_subProgressValue == value) return;
                _subProgressValue = value;
                OnPropertyChanged(nameof(SubProgressValue));
            }
        }
        public string SubProgressMessage
        {
            get => _subProgressMessage;
            set
            {
                if (string.Equals(_subProgressMessage, value, StringComparison.Ordinal)) return;
                _subProgressMessage = value;
                OnPropertyChanged(nameof(SubProgressMessage));
            }
        }
        public long TotalFolderCount
        {
            get => _totalFolderCount;
            set
            {
                // Each counter is independent: setting one neither updates nor checks any other,
                // so the caller sets totals and per-outcome counts separately.
                if (_totalFolderCount == value) return;
                _totalFolderCount = value;
                OnPropertyChanged(nameof(TotalFolderCount));
            }
        }
        public long TotalDesigntemplatedFolderCount
        {
            get => _totalDesigntemplatedFolderCount;
            set
            {
                if (_totalDesigntemplatedFolderCount == value) return;
                _totalDesigntemplatedFolderCount = value;
                OnPropertyChanged(nameof(TotalDesigntemplatedFolderCount));
            }
        }
        public long FixedDesigntemplateCount
        {
            get => _fixedDesigntemplateCount;
            set
            {
                if (_fixedDesigntemplateCount == value) return;
                _fixedDesigntemplateCount = value;
                OnPropertyChanged(nameof(FixedDesigntemplateCount));
            }
        }
        public long FailedDesigntemplateCount
        {
            get => _failedDesigntemplateCount;
            set
            {
                if (_failedDesigntemplateCount == value) return;
                _failedDesigntemplateCount = value;
                OnPropertyChanged(nameof(FailedDesigntemplateCount));
            }
        }
        public long UploadedDesigntemplateCount
        {
            get => _uploadedDesigntemplateCount;
            set
            {
                if (_uploadedDesigntemplateCount == value) return;
                _uploadedDesigntemplateCount = value;
                OnPropertyChanged(nameof(UploadedDesigntemplateCount));
            }
        }
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                if (string.Equals(_windowTitle, value, StringComparison.Ordinal)) return;
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }
        public string ElappseTime
        {
            get { return _elappseTime; }
            set
            {
                // ElappseTime is plain text, so the caller formats the duration, and each new
                // string, such as "00:01" then "00:02", raises one event.
                if (string.Equals(_elappseTime, value, StringComparison.Ordinal)) return;
                _elappseTime = value;
                OnPropertyChanged(nameof(ElappseTime));
            }
        }

        /// <summary>
        /// The field target puts the attribute on the delegate field behind the event, so
        /// serializers that honor NonSerialized leave the subscriber list out.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Being public and virtual, this lets outside code raise a notification for any name and
        /// lets a subclass change how notifications go out.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event field is null, and this check skips the call instead
            // of throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
