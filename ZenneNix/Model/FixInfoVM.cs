/*
 * Holds bindable state for reporting progress: two messages, two independent progress
 * value/maximum pairs, a collection of Content items, several counters and an elapsed-time text.
 * Every setter compares against the stored value first and raises PropertyChanged only on a real
 * change. Strings are compared ordinally and the collection with Equals.
 */
using Newtonsoft.Json;
using SYNCNELClientCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZenneNix.Model
{
	public class FixInfoVM : INotifyPropertyChanged
	{
		#region Fields
		/// <summary>
		/// The shown code writes these fields only through the properties below; a direct write
		/// here would not notify bound views.
		/// </summary>
		string mainMessage;
		string subMessage;
		long mainProgressMaximum;
		long mainProgressValue;
		long subProgressMaximum;
		long subProgressValue;
		ObservableCollection<Content> contents;
		long totalFolderCount;
		long totalDesigntemplatedFolderCount;
		long fixedDesigntemplateCount;
		long failedDesigntemplateCount;
		long uploadedDesigntemplateCount;
		int imagePathErrorCount;
		#endregion
		#region Properties
		public string MainMessage
		{
			get { return mainMessage; }
			set
			{
				if (string.Equals(mainMessage, value, StringComparison.Ordinal))
					return;
				mainMessage = value;
				OnPropertyChanged("MainMessage");
			}
		}
		public string SubMessage
		{
			get { return subMessage; }
			set
			{
				if (string.Equals(subMessage, value, StringComparison.Ordinal))
					return;
				subMessage = value;
				OnPropertyChanged("SubMessage");
			}
		}
		/// <summary>
		/// The setters do not clamp, so a progress value above its maximum is stored as given.
		/// </summary>
		public long MainProgressMaximum
		{
			get { return mainProgressMaximum; }
			set
			{
				if (mainProgressMaximum == value)
					return;
				mainProgressMaximum = value;
				OnPropertyChanged("MainProgressMaximum");
			}
		}

		public long MainProgressValue
		{
			get { return mainProgressValue; }
			set
			{
				if (mainProgressValue == value)
					return;
				mainProgressValue = value;
				OnPropertyChanged("MainProgressValue");
			}
		}

		public long SubProgressMaximum
		{
			get { return subProgressMaximum; }
			set
			{
				if (subProgressMaximum == value)
					return;
				subProgressMaximum = value;
				OnPropertyChanged("SubProgressMaximum");
			}
		}

		public long SubProgressValue
		{
			get { return subProgressValue; }
			set
			{
				if (subProgressValue == value)
					return;
				subProgressValue = value;
				OnPropertyChanged("SubProgressValue");
			}
		}

		public ObservableCollection<Content> Contents
		{
			get { return contents; }
			set
			{
				// ObservableCollection does not override Equals, so assigning the same instance
				// raises nothing; changes to its items are reported by the collection itself.
				if (Equals(contents, value))
					return;
				contents = value;
				OnPropertyChanged("Contents");
			}
		}

		public long TotalFolderCount
		{
			get { return totalFolderCount; }
			set
			{
				if (totalFolderCount == value)
					return;
				totalFolderCount = value;
				OnPropertyChanged("TotalFolderCount");
			}
		}

		public long TotalDesigntemplatedFolderCount
		{
			get { return totalDesigntemplatedFolderCount; }
			set
			{
				if (totalDesigntemplatedFolderCount == value)
					return;
				totalDesigntemplatedFolderCount = value;
				OnPropertyChanged("TotalDesigntemplatedFolderCount");
			}
		}

		public long FixedDesigntemplateCount
		{
			get { return fixedDesigntemplateCount; }
			set
			{
				if (fixedDesigntemplateCount == value)
					return;
				fixedDesigntemplateCount = value;
				OnPropertyChanged("FixedDesigntemplateCount");
			}
		}

		public long FailedDesigntemplateCount
		{
			get { return failedDesigntemplateCount; }
			set
			{
				if (failedDesigntemplateCount == value)
					return;
				failedDesigntemplateCount = value;
				OnPropertyChanged("FailedDesigntemplateCount");
			}
		}

		public long UploadedDesigntemplateCount
		{
			get { return uploadedDesigntemplateCount; }
			set
			{
				if (uploadedDesigntemplateCount == value)
					return;
				uploadedDesigntemplateCount = value;
				OnPropertyChanged("UploadedDesigntemplateCount");
			}
		}

		/// <summary>
		/// The field and the property are spelled differently, and the notification string must
		/// match the property name ElappseTime for bindings to update.
		/// </summary>
		string elappsedTime;

		public string ElappseTime
		{
			get { return elappsedTime; }
			set
			{
				if (string.Equals(elappsedTime, value, StringComparison.Ordinal))
					return;
				elappsedTime = value;
				OnPropertyChanged("ElappseTime");
			}
		}

		public FixInfoVM()
		{
			// Set through the property so a collection exists from the start; no handler can be
			// attached yet, so this notification reaches no one.
			Contents = new ObservableCollection<Content>();
		}
		#endregion
		#region Event Handlers
		/// <summary>
		/// The attribute targets the event's backing delegate field, keeping subscribers out of
		/// serializers that honor NonSerialized.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Virtual so a subclass can intercept every notification; each property passes its own
		/// name as a literal string, which must match exactly.
		/// </summary>
		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a null call.
			var handler = this.PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
		public int ImagePathErrorCount
		{
			get { return imagePathErrorCount; }
			set
			{
				if (imagePathErrorCount == value)
					return;
				imagePathErrorCount = value;
				OnPropertyChanged("ImagePathErrorCount");
			}
		} 

		#endregion
	}
}
