/*
 * Grouped settings section with a header key, a refresh flag and an image whose change refreshes
 * the whole bound list.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using MvvmHelpers;
using ReactiveUI.SourceGenerators;
using Xamarin.Forms;
using NLog;

namespace QuabeTro.Models
{
    /// <summary>
    /// DeviceSpecificationType and DeviceSpecification are type parameters here, not the types of
    /// those names.
    /// </summary>
    public class DeviceSettingsGrouping<DeviceSpecificationType, DeviceSpecification> : Grouping<DeviceSpecificationType, DeviceSpecification>
    {
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private ImageSource _ImageItem;

        public DeviceSettingsGrouping(DeviceSpecificationType key, IEnumerable<DeviceSpecification> items)
            : base(key, items)
        {
        }

        public DeviceSettingsGrouping(DeviceSpecificationType key, IEnumerable<DeviceSpecification> items, bool refreshable = false) : base(key,items)
        {
            this.IsRefreshable = refreshable;
        }

        public ImageSource ImageItem
        {
            get { return _ImageItem; }
            // Besides ImageItem, raises Count, the Item[] indexer and a Reset collection change,
            // so bound list views redraw the section even though its items are unchanged.
            set
            {
                _ImageItem = value;
                base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageItem)));
                base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

        }
 
        public bool IsRefreshable {
            get;
            set;
        }
    }
}
