/*
 * Builds a slider bound two-way to holding register 2 of a device's data store. Its range comes
 * from the speed control mode found in register 4, or from the parameter's own RangeMin and
 * RangeMax when the device has no register 4. The constructor sets the range, then binds the
 * value, then subscribes to ValueChanged, which sets the range again on each change. The touch
 * events are raised only through the public On methods.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Helper;
using QuabeTro.Models;

namespace QuabeTro.Controls
{
    public class ExtendedSlider : Slider
    {
        #region private variables
        private int _speedControlMode;
        #endregion

        #region properties
        public IBelteMex CurrentDevice { get; set; }
        public DeviceParameterItem ParameterItem { get; private set; }
        #endregion

        #region constructors
        public ExtendedSlider(IBelteMex currentDevice, DeviceParameterItem deviceParameterItem)
        {
            CurrentDevice = currentDevice;
            BindingContext = currentDevice;

            ParameterItem = deviceParameterItem;

            // The mode is read once, here, and kept for every later ValueChanged call. Mode 1
            // takes its limits from registers 7 and 8; any mode other than 1, 2 or 3 leaves the
            // slider's range unchanged.
            if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(4))
            {
                _speedControlMode = Tools.getBitRangeValue(CurrentDevice.DataStore.HoldingRegisters[4], 0, 3);

                if (_speedControlMode == 1)
                {
                    int _minSpeed = CurrentDevice.DataStore.HoldingRegisters[7];
                    int _maxSpeed = CurrentDevice.DataStore.HoldingRegisters[8];

                    Maximum = Convert.ToDouble(_maxSpeed);
                    Minimum = Convert.ToDouble(_minSpeed);
                }
                else if (_speedControlMode == 2)
                {
                    Minimum = 0;
                    Maximum = 32737;
                }
                else if (_speedControlMode == 3)
                {
                    Minimum = 0;
                    Maximum = 100;
                }
            }
            else
            {
                // Used only when the device has no register 4; both strings are parsed with
                // invariant culture, so a value like "0.5" parses the same on every device locale.
                Minimum = Double.Parse(deviceParameterItem.RangeMin, CultureInfo.InvariantCulture);
                Maximum = Double.Parse(deviceParameterItem.RangeMax, CultureInfo.InvariantCulture);
            }

            Margin = new Thickness(5, 0, 5, 0);

            // Runs after the range is set, so the first value taken from the register is applied
            // against the final limits.
            addValueBinding();
            ValueChanged += ExtendedSlider_ValueChanged;
        }
        #endregion

        #region methods
        /// <summary>
        /// Reapplies the range on each value change, so in mode 1 the limits follow any later
        /// change to registers 7 and 8.
        /// </summary>
        private void ExtendedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (CurrentDevice.DataStore.HoldingRegisters.ContainsKey(4))
            {
                if (_speedControlMode == 1)
                {
                    int _minSpeed = CurrentDevice.DataStore.HoldingRegisters[7];
                    int _maxSpeed = CurrentDevice.DataStore.HoldingRegisters[8];
                    // The order of the two assignments depends on the current Maximum: when the
                    // new minimum is at or above it, Maximum is raised first, so Minimum never
                    // ends up above Maximum between the two steps.
                    if (_minSpeed >= Maximum)
                    {
                        Maximum = Convert.ToDouble(_maxSpeed);
                        Minimum = Convert.ToDouble(_minSpeed);
                    }
                    else
                    {
                        Minimum = Convert.ToDouble(_minSpeed);
                        Maximum = Convert.ToDouble(_maxSpeed);
                    }
                }
                else if (_speedControlMode == 2)
                {
                    Minimum = 0;
                    Maximum = 32737;
                }
                else if (_speedControlMode == 3)
                {
                    Minimum = 0;
                    Maximum = 100;
                }
            }
            else
            {
                Minimum = Double.Parse(ParameterItem.RangeMin, CultureInfo.InvariantCulture);
                Maximum = Double.Parse(ParameterItem.RangeMax, CultureInfo.InvariantCulture);
            }
        }

        public void addValueBinding()
        {
            // Source is the BindingContext at call time, which the constructor has set to the
            // device, so the path resolves against that device's data store.
            Binding _valueBinding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = BindingContext,
                Path = "DataStore.HoldingRegisters[2]",
            };

            SetBinding(Slider.ValueProperty, _valueBinding);
        }
        #endregion

        #region events
        /// <summary>
        /// Raised only when the matching public On method is called; nothing in this class calls
        /// them.
        /// </summary>
        public event EventHandler TouchDown;
        public event EventHandler TouchUpInside;
        public event EventHandler TouchUpOutside;

        public void OnValueChanged(EventArgs args)
        {

        }

        public void OnTouchDown(EventArgs e)
        {
            TouchDown?.Invoke(this, e);
        }

        public void OnTouchUpInside(EventArgs e)
        {
            TouchUpInside?.Invoke(this, e);
        }

        public void OnTouchUpOutside(EventArgs e)
        {
            TouchUpOutside?.Invoke(this, e);
        }
        #endregion
    }
}
