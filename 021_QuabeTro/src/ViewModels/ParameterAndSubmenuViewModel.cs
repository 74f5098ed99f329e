/*
 * Backs one row of a device menu that shows either a Modbus parameter or a submenu entry, turning
 * raw register values into display text. Setting DeviceService hooks the device's data store
 * change event. After that, each change reads the parameter's holding or input register, passes it
 * through RegisterItemConverter with the current language's culture, and stores the text in
 * RegisterItemValue. Editable, EditableWithHigherAccessLevel and DisableColor work out the edit
 * state from the register type, AlwaysEditable and a comparison of the parameter's AccessLevel
 * with CurrentAccessLevel. The change handler reads Parameter without a null check, so Parameter
 * should be set before DeviceService is assigned.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using QuabeTro.Helper;
using QuabeTro.Services;
using System.ComponentModel;
using ReactiveUI.SourceGenerators;
using QuabeTro.Models;
using Plugin.Connectivity;
using QuabeTro.LanguageResources;
using Acr.UserDialogs;
using DranoDor.Communication;
using DranoDor.Exceptions;
using DranoDor.IoT.Models;
using DranoDor.ModBusBLE;
using DranoDor.ModbusWiFi;
using DranoDor.LorneNix.Standard;
using DranoDor.ModbusBase;
using Xamarin.Forms;
using QuabeTro.ViewModels;
using Xamarin.Essentials;
using DranoDor.IoT.API;
using QuabeTro;
using LiteDB;
using System.Globalization;
using DranoDor.DeviceMenu;
using DranoDor.DeviceMenu.Models;
using QuabeTro.Converters;
using DranoDor.MBDeviceSimulator;
using NLog;

namespace QuabeTro.ViewModels
{
    public partial class ParameterAndSubmenuViewModel : BaseViewModel
    {
        private IDeviceService _deviceService;

        public ParameterAndSubmenuViewModel(IScheduler mainThreadScheduler = null, IScheduler taskPoolScheduler = null, IScreen hostScreen = null)
            : base("Parameter", mainThreadScheduler, taskPoolScheduler, hostScreen)
        {
            // Until the first matching store change arrives, the row shows the localized no-data
            // text.
            RegisterItemValue = AppResources.NoData;
        }


        /// <summary>
        /// Runs on every data store change. The sender is read as TalnoDex, and the value refreshes
        /// only when the parameter's address is present in the matching register map; otherwise the
        /// previous text stays.
        /// </summary>
        void DataStore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The holding and input maps are keyed by register address cast to ushort, which is
            // why every lookup below casts RegisterAddress.
            var obj = sender as TalnoDex;
            var converter = new RegisterItemConverter();

            // Any register type other than holding registers is looked up in the input map.
            if (Parameter.ModbusRegisterItem.RegisterType == REGISTER_TYPE.HOLDING_REGISTERS)
            {
                if (obj.HoldingRegisters.ContainsKey((ushort)Parameter.ModbusRegisterItem.RegisterAddress))
                {
                    // For the parameter at address 2, the unit depends on bit range 0 to 3 of
                    // register 4 as returned by Tools.getBitRangeValue, and only when register 4
                    // is present. Values 1 and 2 pick " 1/min" or " Hz" by the product code
                    // prefix, 3 picks " %", and any other value leaves Unit as it was.
                    if (Parameter.ModbusRegisterItem.RegisterAddress == 2 && obj.HoldingRegisters.ContainsKey(4))
                    {
                        string productCode = _deviceService.GetDevice().ProductCode;
                        if (Tools.getBitRangeValue(obj.HoldingRegisters[4], 0, 3) == 1)
                        {
                            Parameter.Unit = (productCode.StartsWith("01")) ? " 1/min" : " Hz";                           
                        }
                        else if (Tools.getBitRangeValue(obj.HoldingRegisters[4], 0, 3) == 2)
                        {
                            Parameter.Unit = (productCode.StartsWith("01")) ? " 1/min" : " Hz";                            
                        }
                        else if (Tools.getBitRangeValue(obj.HoldingRegisters[4], 0, 3) == 3)
                        {
                            Parameter.Unit = " %";
                        }

                    }
                
      
                    // The unit is set before conversion, and the converter receives the whole
                    // Parameter, so the new unit is already in place when it runs.
                    int holdingRegister = obj.HoldingRegisters[(ushort)Parameter.ModbusRegisterItem.RegisterAddress];

                    // A CultureInfo is built from the current language setting on every change, so
                    // a language switch shows up on the next register update.
                    object ret = converter.Convert(holdingRegister, null, Parameter, new CultureInfo(GlobalSettings.Instance.CurrentLanguage));
                    RegisterItemValue = (string)ret;
                }
            }
            else
            {
                if (obj.InputRegisters.ContainsKey((ushort)Parameter.ModbusRegisterItem.RegisterAddress))
                {
                    int inputRegister = obj.InputRegisters[(ushort)Parameter.ModbusRegisterItem.RegisterAddress];

                    object ret = converter.Convert(inputRegister, null, Parameter, new CultureInfo(GlobalSettings.Instance.CurrentLanguage));

                    
                    RegisterItemValue = (string)ret;
                }
            }
        }


        /// <summary>
        /// Unit and AccessLevel read straight through to Parameter and raise no change
        /// notifications of their own.
        /// </summary>
        public string Unit
        {
            get
            {
                return Parameter.Unit;
            }
        }

        public int AccessLevel
        {
            get
            {
                return Parameter.AccessLevel;
            }
        }


        public int PositionIndex { get; set; }

        [Reactive]
        public partial bool RegisterItemValueIsVisible { get; set; }

        [Reactive]
        public partial bool HasThreshold { get; set; }

        [Reactive]
        public partial bool AlwaysEditable { get; set; }
        /// <summary>
        /// AlwaysEditable wins for any register type. Otherwise only holding registers can be
        /// edited, and only when the parameter's access level is at most CurrentAccessLevel. A row
        /// with no parameter but a submenu is always editable. Example: AccessLevel 2 with
        /// CurrentAccessLevel 1 gives false here and true in EditableWithHigherAccessLevel.
        /// </summary>
        public bool Editable 
        {
            get
            {

                if (Parameter != null)
                {
                    if (AlwaysEditable)
                    {
                        return true;
                    }

                    if (Parameter.ModbusRegisterItem.RegisterType != REGISTER_TYPE.HOLDING_REGISTERS)
                    {
                        return false;
                    }

                    return Parameter?.AccessLevel <= CurrentAccessLevel;
                }

                if (Submenu != null)
                {
                    return true;
                }

                return false;
                
            }
        }

        /// <summary>
        /// True only for holding-register parameters that are not AlwaysEditable and whose access
        /// level is above CurrentAccessLevel, meaning rows that a higher access level would unlock.
        /// Submenu rows always give false.
        /// </summary>
        public bool EditableWithHigherAccessLevel
        {
            get
            {

                if (Parameter != null)
                {
                    if (AlwaysEditable)
                    {
                        return false;
                    }

                    if (Parameter.ModbusRegisterItem.RegisterType != REGISTER_TYPE.HOLDING_REGISTERS)
                    {
                        return false;
                    }

                    return Parameter?.AccessLevel > CurrentAccessLevel;
                }

                return false;

            }
        }

        /// <summary>
        /// Rows that are not holding registers get a light gray background and holding registers
        /// stay white, matching the rule in Editable that only holding registers can be edited.
        /// </summary>
        public Color DisableColor 
        {
            get
            {
                if(Parameter.ModbusRegisterItem.RegisterType != REGISTER_TYPE.HOLDING_REGISTERS)
                {
                    return Color.LightGray;
                }

                return Color.White;
            
            }
        }

        [Reactive]
        public partial int CurrentAccessLevel { get; set; }
        /// <summary>
        /// Assigning subscribes DataStore_PropertyChanged to the data store of whatever device
        /// GetDevice returns at that moment.
        /// </summary>
        public IDeviceService DeviceService
        {
            get { return _deviceService; }
            set 
            { 
                _deviceService = value;

                _deviceService.GetDevice().DataStore.PropertyChanged += DataStore_PropertyChanged;
                this.RaiseAndSetIfChanged(ref _deviceService, value);
            }
        }



        [Reactive]
        public partial string Name { get; set; }

        [Reactive]
        public partial string ListItemTemplate { get; set; }

        [Reactive]
        public partial bool IsParameter { get; set; }

        [Reactive]
        public partial bool ShowOnDashboardTabPage { get; set; }

        [Reactive]
        public partial bool ShowOnAnalysisTabPage { get; set; }

        [Reactive]
        public partial bool ShowOnParameterTabPage { get; set; }

        [Reactive]
        public partial DeviceMenuItem Submenu { get; set; }


        [Reactive]
        public partial DeviceParameterItem Parameter { get; set; }

        [Reactive]
        public partial Type Type { get; set; }


        [Reactive]
        public partial string RegisterItemValue { get; set; }
        /// <summary>
        /// One NLog logger shared by all instances of this view model.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
