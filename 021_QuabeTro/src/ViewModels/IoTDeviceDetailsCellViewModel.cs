/*
 * Holds the data for one device-details cell: a heading, an image, and the device's detail entries
 * copied into an observable collection. It also keeps a subject that callers supply for publishing
 * device value changes. The constructor sets all of these once.
 */
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using QuabeTro.Models;
using Xamarin.Forms;

namespace QuabeTro.ViewModels
{
    public class IoTDeviceDetailsCellViewModel : BaseViewModel
    {
        private string heading;
        /// <summary>
        /// The change notification fires only when the new heading differs from the stored one.
        /// </summary>
        public string Heading { get { return heading; } set { this.RaiseAndSetIfChanged(ref heading, value); } }
        public Subject<DeviceValueChangedEventArgs> DeviceValueChangedSubject { get; }
        internal bool populated = false;
        public ObservableCollection<DeviceDetail> DeviceDetails { get; set; }
        public ImageSource DeviceImage { get; private set; }


        public IoTDeviceDetailsCellViewModel(List<DeviceDetail> deviceDetails, string heading, Subject<DeviceValueChangedEventArgs> subject, string deviceImageUri = null) : base("IoTdeviceDetails")
        {
            Splat.LogHost.Log(this).Debug("DeviceDetailCellViewModel Constructor " + heading);
            // The get-only property is still unassigned here, so the passed subject is stored
            // whenever this runs, even if it is null.
            if (DeviceValueChangedSubject == null)
            {
                DeviceValueChangedSubject = subject;
            }
            if(deviceImageUri != null)
            {
                // A non-null string must be an absolute URI, or the Uri constructor throws; a null
                // string selects the bundled default image.
                DeviceImage = ImageSource.FromUri(new Uri(deviceImageUri));
            }
            else
            {
                DeviceImage = ImageSource.FromFile("default_image.png");
            }
            Heading = heading;
            // The list is copied into a new collection, and a null list makes this constructor
            // throw.
            DeviceDetails = new ObservableCollection<DeviceDetail>(deviceDetails);

        }


    }
}
