/*
 * Binds a chart list row to its user data group name, its statistic icon source and its selected
 * operation data entry.
 */
using DranoDor.LorneNix.Standard.OperationData;

namespace QuabeTro.Models
{
    public class ChartListItem
    {
        public string UserDataGroupType { get; set; }
        public string ImageSourceStatisticIcon { get; set; }
        public clsOperationDataEntry SelectedChartEntry { get; set; }

        public ChartListItem()
        {
        }
    }
}
