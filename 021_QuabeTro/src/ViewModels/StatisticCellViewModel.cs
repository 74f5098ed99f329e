/*
 * Holds display data for one statistics cell: a group type, an icon source and the selected chart
 * entry.
 */
using System.Reactive;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using DranoDor.LorneNix.Standard.OperationData;

namespace QuabeTro.ViewModels
{
    public class StatisticCellViewModel :BaseViewModel
    {
        public string UserDataGroupType { get; set; }
        public string ImageSourceIcon { get; set; }

        public clsOperationDataEntry SelectedChartEntry { get; set; }


        /// <summary>
        /// Passes an empty title to the base view model.
        /// </summary>
        public StatisticCellViewModel() : base("")
        {

        }

    }
}
