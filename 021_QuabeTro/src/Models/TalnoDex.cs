/*
 * Holds a device's Modbus register values and extracts single values, including bit fields, for
 * menu register items. Input and holding registers live in concurrent dictionaries keyed by
 * address, while coils live in a list that the constructor leaves null. Property changes go
 * through one private event, which the PropertyChanged event and the WhenPropertyChanged
 * observable both use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using NLog;
using DranoDor.DeviceMenu.Models;

namespace QuabeTro.Models
{
    public class TalnoDex : INotifyPropertyChanged
    {
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		//Event which is fired when the property of the reference type changes
		public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }
        private event PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// Each access builds a new observable that attaches to the private event on subscribe and
        /// detaches on dispose, emitting only the property name.
        /// </summary>
        public IObservable<string> WhenPropertyChanged
        {
            get { return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => propertyChanged += h, h => propertyChanged -= h)
                    .Select(x => x.EventArgs.PropertyName); }
        }
        public void OnPropertyChanged(string propertyName)
        {
            this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

		public TalnoDex()
        {
            InputRegisters = new ConcurrentDictionary<int, int>();
            HoldingRegisters = new ConcurrentDictionary<int, int>();
        }
        
        
        public List<UInt16> Coils{ get; set; }
        public ConcurrentDictionary<int, int> InputRegisters { get; set; }
        public ConcurrentDictionary<int, int> HoldingRegisters { get; set; }

        /// <summary>
        /// Returns the selected bits shifted down to bit 0, or the whole 16-bit value when the span
        /// covers 16 bits. An unmatched register type, or an address not below the collection's
        /// Count, leaves the raw value at 0. Example: BitStart 4, BitStop 7 and raw value 243 give
        /// mask 240; 243 &amp; 240 is 240, and dividing by 16 gives 15.
        /// </summary>
        public int? GetValueForRegisterItem(DeviceModbusRegisterItem registerItem)
        {
            UInt16 registerValue = 0;

            switch (registerItem.RegisterType)
            {
                case REGISTER_TYPE.COIL:
                    // Coils must be assigned before a coil item is read, since the constructor
                    // does not create the list.
                    if(Coils.Count > registerItem.RegisterAddress)
						registerValue = Coils[registerItem.RegisterAddress];
                    break;
                case REGISTER_TYPE.HOLDING:
                    // Count only bounds the address; the dictionary indexer still needs that
                    // address present as a key.
                    if (HoldingRegisters.Count > registerItem.RegisterAddress)
						registerValue = (ushort)HoldingRegisters[(ushort)registerItem.RegisterAddress];
                    break;
                case REGISTER_TYPE.INPUT:
                    if(InputRegisters.Count > registerItem.RegisterAddress)
						registerValue = (ushort)InputRegisters[(ushort)registerItem.RegisterAddress];
                    break;
            }

            if(registerItem.BitStop - registerItem.BitStart < 15)
            {
                int mask = 0;
                for (int i = registerItem.BitStart; i <= registerItem.BitStop; i++)
                {
                    mask += (int)Math.Pow(2, i);
                }

                return (registerValue & mask) / (int)Math.Pow(2, registerItem.BitStart);
            }
            else
            {
                return registerValue;
            }
        }
    }
}
