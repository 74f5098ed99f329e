/*
 * Grouped list section keyed by a header value, with a refresh flag and an image that notifies
 * bindings when it is replaced.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MvvmHelpers;
using Xamarin.Forms;
using NLog;

namespace QuabeTro.Models
{
    /// <summary>
    /// DeviceType and BaseViewModel are type parameters here and shadow any types of those names.
    /// </summary>
    public class DeviceGrouping<DeviceType, BaseViewModel> : Grouping<DeviceType, BaseViewModel>
    {
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private ImageSource _ImageItem;

        public DeviceGrouping(DeviceType key, IEnumerable<BaseViewModel> items)
            : base(key, items)
        {
        }

        /// <summary>
        /// A call with only key and items binds to the two-argument constructor, so IsRefreshable
        /// is set only through this one.
        /// </summary>
        public DeviceGrouping(DeviceType key, IEnumerable<BaseViewModel> items, bool refreshable = false) : base(key,items)
        {
            this.IsRefreshable = refreshable;
        }

        public ImageSource ImageItem
        {
            get { return _ImageItem; }
            set
            {
                _ImageItem = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ImageItem)));
            }

        }
 
        public bool IsRefreshable {
            get;
            set;
        }
    }
}
